/*
 * Builds the main window's analysis setup, dashboard and preferences tabs from shared services,
 * and starts a batch workflow either at construction or when a batch name arrives on a mailslot
 * that a timer polls every two seconds. Polled names are handled on the WPF dispatcher thread,
 * where the workflows are reloaded, matched by batch name and started. At startup it may also run
 * a JalbeLix library check on a background task, and the IsCheckingLibFolder flag keeps the
 * preferences update button disabled until the completion callback clears it. Disposal stops the
 * timer before the mailslot server and the tabs are disposed.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using AGATHA_Resources.MailSlot;
using DataAccess.Services;
using AGATHA_AnalysisSetup;
using AGATHA.Dashboard;
using AGATHA.Preferences;
using AGATHA_Services;
using ZenviTro;

#endregion

namespace AGATHA
{
    public class MainViewVM : DisposableVM
    {
        #region Fields

        /// <summary>
        /// A sender must write to this same name for its batch name to reach CheckMailSlot.
        /// </summary>
        public const string MAIL_SLOT_NAME = "AgathaBatchStart";

        private IDialogService _dialogService;
        private IConfigurationService _configurationService;
        private ILibraryService _libraryService;
        private ILoggingService _loggingService;
        private IWorkflowService _workflowService;

        private AnalysisSetupVM analysisSetupTab;
        private PreferencesVM preferencesTab;
        private DashboardVM dashBoardTab;

        #endregion fields

        #region Properties

        public List<TabVM> Tabs { get; private set; }

        private bool _isCheckingLibFolder;
        /// <summary>
        /// The setter disables the preferences update button while the flag is true and enables it
        /// when false, but only if the preferences tab exists and a network is available; otherwise
        /// the button is left as it was.
        /// </summary>
        private bool IsCheckingLibFolder
        {
            get { return _isCheckingLibFolder; }
            set
            {
                _isCheckingLibFolder = value;
                if (preferencesTab != null && NetworkInterface.GetIsNetworkAvailable())
                    preferencesTab.EnableJalbeLixUpdate = !value;
            }
        }

        #endregion properties

        #region Constructor

        public MainViewVM(IConfigurationService configurationService, IDialogService dialogService,
            ILoggingService loggingService, ILibraryService libraryService, IWorkflowService workflowService,
            bool hiddenTestFeature, string batchToStart = null)
        {
            _configurationService = configurationService;
            _dialogService = dialogService;
            _libraryService = libraryService;
            _loggingService = loggingService;
            _workflowService = workflowService;

            analysisSetupTab = new AnalysisSetupVM(_dialogService, _configurationService,
                _loggingService, _libraryService, _workflowService);
            preferencesTab = new PreferencesVM(_configurationService, _dialogService, _libraryService, _loggingService);
            dashBoardTab = new DashboardVM(_configurationService, _workflowService, _dialogService, _libraryService, hiddenTestFeature);

            // The server is created before the timer because the timer's first callback can fire
            // right away and reads _mailSlotServer.
            _mailSlotServer = new MailslotServer(MAIL_SLOT_NAME);
            // A due time of 0 starts polling at once, then every 2000 ms on a thread-pool thread,
            // possibly before this constructor has finished.
            _checkMailSlotTimer = new Timer(CheckMailSlot, 0, 0, 2000);
            // Assigning false runs the setter, which enables the preferences update button when a
            // network is available.
            IsCheckingLibFolder = false;

            Tabs = new List<TabVM>
            {
                analysisSetupTab,
                dashBoardTab,
                preferencesTab,
            };


            // Tabs[1] is the dashboard only because of the list order above, so reordering the
            // list changes which tab these indices activate.
            if (!string.IsNullOrWhiteSpace(batchToStart))
            {
                // The dashboard is activated even when no workflow matches; unlike CheckMailSlot,
                // an unmatched name here is ignored without a message.
                Tabs[1].IsActive = true;
                var wvm = dashBoardTab.Workflows.FirstOrDefault(w => w.BatchName == batchToStart);
                if (wvm != null)
                {
                    workflowService.StartWorkflow(wvm.Workflow);
                }
            }
            else
            {
                Tabs[0].IsActive = true;
            }

            // The remote check runs only when it is enabled in preferences and a network is
            // available.
            if (preferencesTab.EnableJalbeLixCheck && NetworkInterface.GetIsNetworkAvailable()) JalbeLixUpdateCheck();

            // Convert any existing Apt1 Non-CHP custom export data to Apt2 custom export tracking file data.
            ArrayTypeInteragator.Apt1ToApt2Conversion(configurationService, loggingService);
            // Populate the JalbeLix proxy password if the password was specified in its password file
            JalbeLixClient.UpdateJalbeLixProxyPassword(configurationService);
        }

        #endregion constructor

        #region Message Queue
        private Timer _checkMailSlotTimer;
        private MailslotServer _mailSlotServer;

        /// <summary>
        /// One message is read per tick, so with a 2000 ms period several queued names are handled
        /// about two seconds apart. A null result means nothing is waiting. Invoke blocks this
        /// timer thread until the UI work is done.
        /// </summary>
        private void CheckMailSlot(object state)
        {
            string msg = _mailSlotServer.GetNextMessage();
            if (msg != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Workflows are reloaded before the lookup so that batches created after
                    // startup can be matched.
                    dashBoardTab.ReloadWorkflows();

                    var wvm = dashBoardTab.Workflows.FirstOrDefault(w => w.BatchName == msg);
                    if (wvm != null)
                    {
                        _workflowService.StartWorkflow(wvm.Workflow);
                        Tabs[1].IsActive = true;
                    }
                    else
                    {
                        _dialogService.ShowMessage(
                            $"Can't start workflow {msg} created with another profile.");
                    }

                });
            }
        }

        #endregion Message Queue

        #region Private Methods
        /// <summary>
        /// Runs on a background task through TaskHelper.RunAsync, and input is not used. Throwing
        /// when ErrorMsg is set sends the failure to OnGetJalbeLixInfoCompleted as ex instead of a
        /// result.
        /// </summary>
        private ArrayTypeInteragator GetJalbeLixInfo(string input)
        {
            ArrayTypeInteragator ati = new ArrayTypeInteragator(_configurationService,_libraryService,_loggingService)
            {
                Arrays = JalbeLixClient.ApplicationConnectionArrays(_configurationService),
                ShowAllArrays = false
            };
            ati.CheckArrays(null);

            if (!String.IsNullOrEmpty(ati.ErrorMsg))
                throw new Exception(ati.ErrorMsg);
            return ati;
        }

        /// <summary>
        /// Completion callback for GetJalbeLixInfo; ex is non-null when the background work threw.
        /// The finally block always re-enables library changes and clears the checking flag,
        /// including on error or cancel.
        /// </summary>
        private void OnGetJalbeLixInfoCompleted(ArrayTypeInteragator ati, Exception ex)
        {
            try
            {
                if (ex != null)
                {
                    _dialogService.ShowMessage($"Following error occurred:\n\n{ex.Message}");
                    return;
                }
                // Only arrays with a non-empty Comment are listed, one line each as "DisplayName:
                // Comment"; with three arrays where only one has the comment "repair", the list
                // holds a single entry.
                var sList = ati.Arrays.Where(array => !String.IsNullOrEmpty(array.Comment)).ToList()
                    .Select(array => array.DisplayName + ": " + array.Comment).ToList();
                if (sList.Count > 0)
                {
                    string message = "Updates available and / or repairs required for the following Array Types:\n\n" +
                    String.Join("\n", sList);
                    // Choosing Cancel returns without applying updates, but the finally block
                    // still re-enables the controls.
                    if (!_dialogService.ShowMessage(message, "Library Folder Updates", DataAccess.Services.DialogButtons.OKCancel))
                        return;

                    preferencesTab.JalbeLixUpdate(ati.Arrays);
                }
            }
            finally
            {
                preferencesTab.EnableChangeLib = true;
                IsCheckingLibFolder = false;
            }
        }

        /// <summary>
        /// Called only from the constructor. A failed connection check shows advice and disables
        /// the update button without starting any background work, and any exception is logged
        /// rather than shown.
        /// </summary>
        private void JalbeLixUpdateCheck()
        {
            try
            {
                string jalbeLixMessage;
                // On failure jalbeLixMessage may be null, in which case the generic login advice is
                // shown and also kept as the tooltip.
                if (!JalbeLixClient.CheckForConnection(_configurationService, _dialogService,
                    out jalbeLixMessage))
                {
                    _dialogService.ShowMessage(jalbeLixMessage ??
                                               "Make sure you have entered the correct JalbeLix Username\n" +
                                               "and Password, have an active Internet connection, and proper\n" +
                                               "Proxy Server settings.\n\n" +
                                               "If you do not have a JalbeLix account, go to www.zensaro.com and " +
                                               "register for a new account.\n\n" +
                                               "Click OK, then try to login to the JalbeLix Download Center again.");
                    preferencesTab.EnableJalbeLixUpdate = false;
                    preferencesTab.UpdateToolTip = jalbeLixMessage ??
                                                   "Make sure you have entered the correct JalbeLix Username\n" +
                                                   "and Password, have an active Internet connection, and proper\n" +
                                                   "Proxy Server settings.\n\n" +
                                                   "If you do not have a JalbeLix account, go to www.zensaro.com and " +
                                                   "register for a new account.\n\n" +
                                                   "Click OK, then try to login to the JalbeLix Download Center again.";
                    return;
                }
                preferencesTab.UpdateToolTip = "Retrieving information from JalbeLix... and " +
                                               "Verifying library folder contents...";
                // Set before the background run so the update button is disabled until
                // OnGetJalbeLixInfoCompleted clears the flag.
                IsCheckingLibFolder = true;
                // GetJalbeLixInfo receives an empty string, and its result or exception is passed
                // to OnGetJalbeLixInfoCompleted, which clears the flag set above.
                TaskHelper.RunAsync<string, ArrayTypeInteragator>(GetJalbeLixInfo, string.Empty, OnGetJalbeLixInfoCompleted, true);
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex);
            }
        }

        #endregion private methods

        #region Public Methods

        /// <summary>
        /// Asks each tab in list order; the first tab that refuses ends the loop, and its message
        /// is returned. The message is null only when every tab agrees.
        /// </summary>
        public bool CanClose(out string message)
        {
            foreach (TabVM tab in Tabs)
            {
                if (!tab.CanClose(out message))
                    return false;
            }
            message = null;
            return true;
        }

        #endregion public methods

        #region Dispose

        /// <summary>
        /// The timer is disposed first so that no new CheckMailSlot tick starts after the server is
        /// gone. Each field is set to null so a repeated call skips what was already disposed.
        /// </summary>
        protected override void OnDispose()
        {
            if(_checkMailSlotTimer != null)
            {
                _checkMailSlotTimer.Dispose();
                _checkMailSlotTimer = null;
            }
            if(_mailSlotServer != null)
            {
                _mailSlotServer.Dispose();
                _mailSlotServer = null;
            }
            if (analysisSetupTab != null)
            {
                analysisSetupTab.Dispose();
                analysisSetupTab = null;
            }
            if (preferencesTab != null)
            {
                preferencesTab.Dispose();
                preferencesTab = null;
            }
            if (dashBoardTab != null)
            {
                dashBoardTab.Dispose();
                dashBoardTab = null;
            }

            base.OnDispose();
        }

        #endregion dispose
    }
}
