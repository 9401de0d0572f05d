using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using AGATHA_Resources;
using DataAccess.Services;

namespace AGATHA_ResultViews.Analysis
{
    /// <summary>
    /// The view model of an opened result batch: its services, the batch, and the collection of
    /// tabs the viewer shows, with the active one.
    /// </summary>
    public abstract class AnalysisResultVM : DisposableVM
    {
        private ITabVM _activeTab;

        protected AnalysisResultVM(IDialogService dialogService, IConfigurationService configurationService,
            ILoggingService loggingService, ILibraryService libraryService, IWorkflowService workflowService,
            IAnalysisResult analysisResult)
        {
            DialogService = dialogService;
            ConfigurationService = configurationService;
            LoggingService = loggingService;
            LibraryService = libraryService;
            WorkflowService = workflowService;
            AnalysisResult = analysisResult;
            TabCollection = new ObservableCollection<ITabVM>();
        }

        public IDialogService DialogService { get; }

        public IConfigurationService ConfigurationService { get; }

        public ILoggingService LoggingService { get; }

        public ILibraryService LibraryService { get; }

        public IWorkflowService WorkflowService { get; }

        public IAnalysisResult AnalysisResult { get; }

        /// <summary>
        /// The tabs in the order they were added; the view orders them by TabIndex.
        /// </summary>
        public ObservableCollection<ITabVM> TabCollection { get; }

        public ITabVM ActiveTab
        {
            get { return _activeTab; }
            set
            {
                if (_activeTab is TabVM oldTab)
                    oldTab.IsActive = false;
                SetField(ref _activeTab, value);
                if (_activeTab is TabVM newTab)
                    newTab.IsActive = true;
            }
        }

        /// <summary>
        /// Raised with a tab's name when a tab shown in its own window is to be closed.
        /// </summary>
        public event EventHandler<string> PopOutTabClosing;

        public void ActivateTab(ITabVM tab)
        {
            ActiveTab = tab;
        }

        public IEnumerable<ITabVM> GetTabs()
        {
            return TabCollection.ToList();
        }

        protected void ClosePopOutTab(string tabName)
        {
            PopOutTabClosing?.Invoke(this, tabName);
        }

        /// <summary>
        /// Runs once the view model is built and shown: the first tab becomes the active one.
        /// </summary>
        public virtual void Initailize()
        {
            if (ActiveTab == null)
                ActiveTab = TabCollection.OrderBy(t => (t as TabVM)?.TabIndex ?? 0).FirstOrDefault();
        }

        /// <summary>
        /// A tab of the given kind that follows the sample selection may exist only once: a new one
        /// follows the selection when the user says so and no other tab of its kind does. Gives
        /// false when there is nothing to show.
        /// </summary>
        protected bool AskIsSyncingWithSelectedSamples<T>(string tableName, int selectionCount, out bool isSyncing) where T : ITabVM
        {
            isSyncing = false;
            if (selectionCount < 1)
                return false;
            if (TabCollection.OfType<T>().Any(t => t.TabName != null && t.TabName.StartsWith("* ", StringComparison.Ordinal)))
                return true;
            isSyncing = DialogService.ShowMessage("Should the " + tableName + " table follow the sample selection?\n\n" +
                                                  "Yes: it shows the samples selected at any time.\nNo: it keeps the " + selectionCount + " samples selected now.",
                                                  tableName, DialogButtons.YesNo);
            return true;
        }

        /// <summary>
        /// The batch can be closed when every tab agrees; the first refusal gives its message.
        /// </summary>
        public virtual bool CanClose(out string message)
        {
            foreach (TabVM tab in TabCollection.OfType<TabVM>())
            {
                if (!tab.CanClose(out message))
                    return false;
            }
            message = null;
            return true;
        }

        public virtual void OnClose(object sender, CancelEventArgs e)
        {
        }

        protected override void OnDispose()
        {
            foreach (IDisposable tab in TabCollection.OfType<IDisposable>().ToList())
            {
                tab.Dispose();
            }
            TabCollection.Clear();
            base.OnDispose();
        }
    }
}
