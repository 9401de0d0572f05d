/*
 * Hosts the CN discovery segments table in a tab. The constructor creates the nested
 * CNDiscoverySegment.CNDiscoverySegmentsTableVM from the sample table and services and initializes
 * it. CreateView returns the matching view, and OnDispose releases the table before the base
 * cleanup.
 */
using AGATHA_Library;
using System.Windows;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    public class CNDiscoverySegmentsTableTabVM : TabVM
    {

        #region Constructors

        public CNDiscoverySegmentsTableTabVM(
            SampleTableVM sampleTableVM,
            IAnalysisResult analysisResult,
            IDialogService dialogService,
            IConfigurationService configurationService,
            ILibraryService libraryService,
            ILoggingService loggingService)
            : base("CN Discovery Segments Table")
        {
            Table = new CNDiscoverySegment.CNDiscoverySegmentsTableVM(sampleTableVM, analysisResult, dialogService, configurationService, libraryService);
            // Initialized immediately, before any view exists, without raising property changes.
            Table.Initialize(raisePropertyChanged: false);
        }

        #endregion Constructors

        #region Public Properties

        public CNDiscoverySegment.CNDiscoverySegmentsTableVM Table { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        protected override FrameworkElement CreateView()
        {
            return new CNDiscoverySegmentsTableTabView();
        }

        #endregion Protected Methods

        #region Protected Methods

        /// <summary>
        /// Dispose of any VMs here. Do not dispose any models unless they are created directly by this VM.
        /// </summary>
        protected override void OnDispose()
        {
            if (Table != null)
            {
                Table.Dispose();
                // Nulling the reference makes a repeated OnDispose skip the already disposed
                // table.
                Table = null;
            }
            // The base tab is cleaned up only after its owned table.
            base.OnDispose();
        }

        #endregion Protected Methods
    }
}
