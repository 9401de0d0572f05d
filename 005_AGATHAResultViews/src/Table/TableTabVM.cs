/*
 * Base view model for table tabs that holds the services derived tabs work with. The protected
 * constructor checks the analysis result and the dialog, configuration, library and logging
 * services with Ensure.NotNull, then stores them together with the optional directory and file
 * services in get-only properties that derived classes read.
 */
using DataAccess.Services;
using Prism.Mvvm;

using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Represents the View Model of a tab containing columns
    /// </summary>
    public abstract class TableTabVM : TabVM
    {
        /// <summary>
        /// Each property is assigned once in the constructor and cannot be replaced afterwards.
        /// </summary>
        protected IAnalysisResult AnalysisResult { get; }
        protected IDialogService DialogService { get; }
        protected IConfigurationService ConfigurationService { get; }
        protected ILibraryService LibraryService { get; }
        protected ILoggingService LoggingService { get; }
        /// <summary>
        /// DirectoryService and FileService default to null and get no check, so derived tabs must
        /// allow for them being absent.
        /// </summary>
        protected IDirectoryService DirectoryService { get; }
        protected IFileService FileService { get; }

        protected TableTabVM(string tabName,
            IAnalysisResult analysisResult,
            IDialogService dialogService,
            IConfigurationService configurationService, 
            ILibraryService libraryService,
            ILoggingService loggingService,
            IDirectoryService directoryService=null,
            IFileService fileService=null) : this(tabName)
        {
            DataAccess.Ensure.NotNull(analysisResult, nameof(analysisResult));
            DataAccess.Ensure.NotNull(dialogService, nameof(dialogService));
            DataAccess.Ensure.NotNull(configurationService, nameof(configurationService));
            DataAccess.Ensure.NotNull(libraryService, nameof(libraryService));
            DataAccess.Ensure.NotNull(loggingService, nameof(loggingService));

            AnalysisResult = analysisResult;
            DialogService = dialogService;
            ConfigurationService = configurationService;
            LoggingService = loggingService;
            LibraryService = libraryService;
            DirectoryService = directoryService;
            FileService = fileService;
        }

	    /// <summary>
	    /// Private, so derived tabs cannot bypass the service checks; it only passes the tab name
	    /// on to TabVM.
	    /// </summary>
	    private TableTabVM(string tabName) : base(tabName)
	    {
	    }
    }
}
