/*
 * Builds analysis result view models. The constructor receives the dialog, configuration, logging,
 * library, directory, file and workflow services and an inner factory once. Each GetInstance call
 * passes those same instances, together with the given analysis result, to a new
 * AGATHAAnalysisResultVM. Nothing changes after construction, so every view model made here shares
 * the same service objects.
 */
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Analysis
{
    public class AGATHAAnalysisResultVMFactory : IAGATHAAnalysisResultVMFactory, IAbstractFactory
    {
        /// <summary>
        /// Service instances kept for the factory's lifetime and handed unchanged to every view
        /// model it creates.
        /// </summary>
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoggingService _loggingService;
        private readonly ILibraryService _libraryService;
        private readonly IDirectoryService _directoryService;
        private readonly IFileService _fileService;
        private readonly IWorkflowService _workflowService;
        private readonly IAGATHAAnalysisResultVMInnerFactory _innerFactory;

        public AGATHAAnalysisResultVMFactory(IDialogService dialogService,
            IConfigurationService configurationService,
            ILoggingService loggingService,
            ILibraryService libraryService,
            IDirectoryService directoryService,
            IFileService fileService,
            IWorkflowService workflowService,
            IAGATHAAnalysisResultVMInnerFactory innerFactory)
        {
            _dialogService = dialogService;
            _configurationService = configurationService;
            _loggingService = loggingService;
            _libraryService = libraryService;
            _directoryService = directoryService;
            _fileService = fileService;
            _workflowService = workflowService;
            _innerFactory = innerFactory;
        }

        /// <summary>
        /// Creates a fresh view model on each call; the analysis result is the only argument that
        /// differs between instances.
        /// </summary>
        public AGATHAAnalysisResultVM GetInstance(IAnalysisResult analysisResult)
        {
            return new AGATHAAnalysisResultVM(_dialogService, _configurationService, _loggingService, _libraryService, analysisResult, _directoryService, _fileService, _workflowService, _innerFactory);
        }
    }
}
