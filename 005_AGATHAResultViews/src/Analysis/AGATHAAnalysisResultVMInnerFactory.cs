/*
 * Builds the view models behind the analysis result tabs and graphs, and wires each one to the
 * same six services received at construction. Most builders also pass in the current analysis
 * result and its parent result view model. Callers must set AnalysisResult and AnalysisResultVM
 * first, because most builders run Validate, which throws when either is null. Some builders take
 * products of earlier calls, such as the sample table tab that feeds the SNP summary and summary
 * views, so callers must create those in dependency order. The external tools and segment copy
 * number reader builders skip validation.
 */
using System;
using AGATHA_ResultViews.ClusterGraph;
using AGATHA_ResultViews.ExternalTools;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.Table.BAlleleFrequency;
using AGATHA_ResultViews.Table.CNRegionQC;
using AGATHA_ResultViews.Table.CNSummary;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_ResultViews.Table.SNPSummary;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Summary;
using AGATHA_Services;
using DataAccess.Services;

namespace AGATHA_ResultViews.Analysis
{
    public class AGATHAAnalysisResultVMInnerFactory : IAGATHAAnalysisResultVMInnerFactory
    {
        /// <summary>
        /// These are held for the factory's lifetime, and the same instances are passed into every
        /// view model it creates, so those view models share them.
        /// </summary>
        IDialogService DialogService { get; }
        IConfigurationService ConfigurationService { get; }
        ILibraryService LibraryService { get; }
        ILoggingService LoggingService { get; }
        IDirectoryService DirectoryService { get; }
        IFileService FileService { get; }

        public AGATHAAnalysisResultVMInnerFactory(
            IDialogService dialogService,
            IConfigurationService configurationService,
            ILibraryService libraryService,
            ILoggingService loggingService,
            IDirectoryService directoryService,
            IFileService fileService)
        {
            DialogService = dialogService;
            ConfigurationService = configurationService;
            LibraryService = libraryService;
            LoggingService = loggingService;
            DirectoryService = directoryService;
            FileService = fileService;
        }

        /// <summary>
        /// Each builder reads these afresh, so reassigning them makes later products use the new
        /// values while earlier ones keep what they were given.
        /// </summary>
        public IAnalysisResult AnalysisResult { get; set; }
        public AnalysisResultVM AnalysisResultVM { get; set; }

        /// <summary>
        /// Guards the builders that need the result context, and the exception names whichever
        /// property is unset.
        /// </summary>
        void Validate()
        {
            if (AnalysisResult == null)
                throw new ArgumentNullException(nameof(AnalysisResult));
            if (AnalysisResultVM == null)
                throw new ArgumentNullException(nameof(AnalysisResultVM));
        }

        /// <summary>
        /// A new service scoped by appTag is created on every call rather than cached.
        /// </summary>
        IExternalToolsService GetExternalToolsService(string appTag)
        {
            var dirService = DirectoryService;
            var fileService = FileService;
            return new ExternalToolsService(dirService, fileService, appTag);
        }

        public IExternalToolsVM GetExternalToolsVM(string appTag)
        {
            var externalToolsService = GetExternalToolsService(appTag);
            // Null is returned when the service's tool list is null or empty, so callers must
            // handle a missing external tools view.
            if (externalToolsService.ExternalTools != null && externalToolsService.ExternalTools.Count > 0)
            {
                return new ExternalToolsVM(DialogService, AnalysisResult, externalToolsService);
            }

            return null;
        }

        public ISampleTableTabVM GetSampleTableTabVM()
        {
            Validate();
            return new SampleTableTabVM(AnalysisResultVM, AnalysisResult, DialogService, ConfigurationService,
                LibraryService, LoggingService, DirectoryService, FileService);
        }

        public CNSummaryTableTabVM GetCNSummaryTableTabVM(ISampleTableVM sampleTableVM)
        {
            Validate();
            return new CNSummaryTableTabVM(AnalysisResultVM, AnalysisResult, DialogService,
                ConfigurationService, LoggingService, DirectoryService, FileService, sampleTableVM);
        }

        public CNRegionQCTableTabVM GetCNRegionQCTableTabVM()
        {
            Validate();
            return new CNRegionQCTableTabVM(AnalysisResultVM, AnalysisResult, DialogService,
                ConfigurationService, LoggingService, DirectoryService, FileService);
        }

        /// <summary>
        /// Takes the caller's existing sample table tab instead of building one, so the SNP summary
        /// works against that same instance.
        /// </summary>
        public SNPSummaryTabVM GetSNPSummaryTabVM(ISampleTableTabVM sampleTableTabVM)
        {
            Validate();
            return new SNPSummaryTabVM(AnalysisResult, DialogService, ConfigurationService,
                LibraryService,
                LoggingService,
                DirectoryService,
                FileService,
                sampleTableTabVM);
        }

        public SummaryVM GetSummaryVM(ISampleTableTabVM sampleTableTabVM, SNPSummaryTabVM snpSummaryTabVM)
        {
            Validate();
            return new SummaryVM(AnalysisResult, DialogService, ConfigurationService, LibraryService, LoggingService, sampleTableTabVM, snpSummaryTabVM);
        }

        public IClusterModelsVM GetClusterModelsVM()
        {
            Validate();
            return new ClusterModelsVM(AnalysisResult, DialogService, ConfigurationService, LibraryService, FileService);
        }

        /// <summary>
        /// The tables and cluster models come from the caller, and isDefault is forwarded unchanged
        /// to the graph view model.
        /// </summary>
        public ClusterGraphVM GetClusterGraphVM(ISNPSummaryTableVM snpSummaryTable, ITableVM sampleTable,
                                                IClusterModelsVM clusterModels, bool isDefault)
        {
            Validate();
            return new ClusterGraphVM(snpSummaryTable, sampleTable, DialogService, ConfigurationService, AnalysisResult, LibraryService, clusterModels, isDefault);
        }

        /// <summary>
        /// Needs no result context, so it neither validates nor uses any service.
        /// </summary>
        public IHdf5SegmentCopyNumberReader GetHdf5SegmentCopyNumberReader()
        {
            return new Hdf5SegmentCopyNumberReader();
        }

        /// <summary>
        /// Among the tab view models this factory builds, only this one is marked removable.
        /// </summary>
        public BAlleleFrequencyTestTableTabVM GetBAlleleFrequencyTestTabVM()
        {
            Validate();
            return new BAlleleFrequencyTestTableTabVM(AnalysisResult, DialogService,
                ConfigurationService, LibraryService)
            {
                CanBeRemoved = true
            };
        }
    }
}
