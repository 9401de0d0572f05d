using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.Analysis;
using DataAccess.Services;

namespace AGATHA_Viewer
{
    /// <summary>
    /// The content of the viewer's window: opens a result batch, builds its view model through the
    /// result factory and shows the view model's tabs. Disposing it writes the batch back (the
    /// view model saves its graph tabs into the batch settings, the batch database is compacted)
    /// and closes the batch.
    /// </summary>
    public partial class Viewer : UserControl, IDisposable
    {
        private readonly IAGATHAAnalysisResultVMFactory _resultFactory;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoggingService _loggingService;
        private readonly object _tabsLock = new object();
        private IAnalysisResult _analysisResult;

        public Viewer(IAGATHAAnalysisResultVMFactory resultFactory, IDialogService dialogService,
            IConfigurationService configurationService, ILoggingService loggingService)
        {
            _resultFactory = resultFactory;
            _dialogService = dialogService;
            _configurationService = configurationService;
            _loggingService = loggingService;
            InitializeComponent();
        }

        /// <summary>
        /// The view model of the opened batch; null until Load has opened one.
        /// </summary>
        public AGATHAAnalysisResultVM Result { get; private set; }

        /// <summary>
        /// Whether the batch lock is removed when the batch is closed; handed to the batch that Load
        /// opens.
        /// </summary>
        public bool RemoveBatchLock { get; set; } = true;

        /// <summary>
        /// Opens the batch folder under the given profile (the current one when blank) and shows its
        /// tabs. Returns the folder opened, or null when the batch cannot be opened (the user is
        /// told why).
        /// </summary>
        public string Load(string path, string profile)
        {
            if (!string.IsNullOrWhiteSpace(profile))
            {
                _configurationService.CurrentProfile = profile;
            }

            try
            {
                _analysisResult = AnalysisResult.Open(path, _dialogService, false);
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex);
                _dialogService.ShowMessage(ex.Message, "Unable to open the batch", DialogButtons.OK, false);
                return null;
            }
            _analysisResult.RemoveBatchLock = RemoveBatchLock;

            Result = _resultFactory.GetInstance(_analysisResult);
            // Tabs are added from background work (TaskHelper.RunAsync) and removed when the batch
            // is written back off the UI thread, so the tab list is shown across threads.
            BindingOperations.EnableCollectionSynchronization(Result.TabCollection, _tabsLock);
            Result.Initailize();
            DataContext = Result;

            return _analysisResult.FilePath;
        }

        private void RemoveTab_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is TabVM tab && Result != null)
            {
                Result.TabCollection.Remove(tab);
                tab.Dispose();
            }
        }

        /// <summary>
        /// Runs off the UI thread when the window closes, behind "Updating Batch files".
        /// </summary>
        public void Dispose()
        {
            if (Result != null)
            {
                Result.Dispose();
                Result = null;
            }

            if (_analysisResult != null)
            {
                _analysisResult.Optimize();
                _analysisResult.Dispose();
                _analysisResult = null;
            }
        }
    }
}
