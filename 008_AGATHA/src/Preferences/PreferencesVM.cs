namespace AGATHA.Preferences
{
    using AGATHA_Resources;
    using ZenviTro;
    using System;
    using System.Net.NetworkInformation;
    using System.Windows;
    using System.Windows.Input;
    using Service = DataAccess.Services;
    using System.IO;
    using AlternateDataStreams;
    using AGATHA_Resources.Helpers;

    /// <summary>
    /// View model of the preferences tab.
    /// </summary>
    public class PreferencesVM : TabVM
    {
        private readonly Service.IConfigurationService _configurationService;

        private readonly Service.IDialogService _dialogService;

        private readonly Service.ILibraryService _libraryService;

        private readonly Service.ILoggingService _loggingService;

        /// <summary>
        /// This flag is checked at the start of OnJalbeLixUpdate to block a second update, and
        /// cleared in the callbacks.
        /// </summary>
        private bool _updateRunning = false;

        private bool _enableChangeLib = true;

        /// <summary>
        /// Initializes a new instance of the PreferencesVM class.
        /// </summary>
        public PreferencesVM(Service.IConfigurationService configurationService, Service.IDialogService dialogService, Service.ILibraryService libService,
                     Service.ILoggingService logService)
            : base("Preferences")
        {
            _configurationService = configurationService;
            _dialogService = dialogService;
            _libraryService = libService;
            _loggingService = logService;

            // Watch for changes in network connectivity
            NetworkChange.NetworkAvailabilityChanged += NetworkDisconnectHandler;

            // Touch the ProfilePath folder to ensure it has a password field; a stored password is kept
            var profileFile = System.IO.Path.Combine(_configurationService.ProfilePath, _configurationService.CurrentProfile);
            if (!ADSFile.Read(profileFile, "na_pwd", out _))
                ADSFile.Write("", profileFile, "na_pwd");
            
            BrowseCommand = new GenericCommand(OnBrowse, true);
            JalbeLixCommand = new GenericCommand(OnJalbeLixUpdate, true);
            EditProxySettingsCommand = new GenericCommand(
                    new Action(OnProxySettingsEditor), true);
            // The command parameter is the checkbox state; the warning appears only when hiding is
            // switched on.
            HideSNPQCClassificationCommand = new GenericCommand<bool>(ShowHideSNPQCClassificationWarningMessage, null, true);
            DisableRsidWarningCheckedCommand = new GenericCommand<bool>(ShowRsidWarningCheckedMessage, null, true);
            ShowReduceBatchSizeMsgCommand = new GenericCommand<bool>(ShowReduceBatchWarningMessage, null, true);

            // This sets the initial state from the current availability. After that, only the
            // NetworkAvailabilityChanged handler updates it.
            HandleNetworkAvailability(NetworkInterface.GetIsNetworkAvailable());
            EnableJalbeLixUpdate = NetworkInterface.GetIsNetworkAvailable();


            string Check = _configurationService.GetCurrentProfileSetting("LibraryFolderCheck", "jalbelix");
            // This uses the same parsing rule as EnableJalbeLixCheck: empty means enabled, and text
            // that is not a boolean throws.
            EnableJalbeLixCheck = string.IsNullOrEmpty(Check) ? true : bool.Parse(Check);

            // The warning only appears at construction, when the check is on but no network is
            // available.
            if (EnableJalbeLixCheck == true && EnableJalbeLixUpdate == false)
            {
                _loggingService.Information("Library folder check enabled, but network connection is currently down.");
                _dialogService.ShowMessage("Library folder check enabled, but network connection is currently down.", "Library Folder Check...", Service.DialogButtons.Ok, true);
            }

        }


        #region Dispose

        /// <summary>
        /// Performs cleanup of resources in use.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();

            // NetworkChange is a static event. Without this unsubscribe it keeps this view model
            // alive and keeps calling it after disposal.
            NetworkChange.NetworkAvailabilityChanged -= NetworkDisconnectHandler;

        }

        #endregion

        #region Commands

        /// <summary>
        /// Gets the BrowseCommand property.
        /// </summary>
        public ICommand BrowseCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the JalbeLixCommand property.
        /// </summary>
        public ICommand JalbeLixCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the EditProxySettingsCommand property.
        /// </summary>
        public ICommand EditProxySettingsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the HideSNPQCClassificationCommand property.
        /// </summary>
        public ICommand HideSNPQCClassificationCommand
        {
            get;
            private set;
        }

        public ICommand DisableRsidWarningCheckedCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the ShowReduceBatchSizeMsgCommand
        /// </summary>
        public ICommand ShowReduceBatchSizeMsgCommand
        {
            get;
            private set;
        }

        #endregion

        #region Enable Controls

        /// <summary>
        /// ON/OFF controls to run JalbeLix Update form
        /// </summary>

        public bool EnableJalbeLixUpdate
        {
            get
            {
                return _enableJalbeLixUpdate;
            }
            set
            {
                _enableJalbeLixUpdate = value;
                OnPropertyChanged("EnableJalbeLixUpdate");
            }
        }

        private bool _enableJalbeLixUpdate;

        /// <summary>
        /// ON/OFF control for path control that check if the path to Library folder exists
        /// </summary>
        public bool EnableChangeLib
        {
            get
            {
                return _enableChangeLib;
            }
            set
            {
                _enableChangeLib = value;
                base.OnPropertyChanged("EnableChangeLib");
            }
        }

        /// <summary>
        /// Enable/Disable/Reset control for the JalbeLix library folder check
        /// </summary>
        public bool EnableJalbeLixCheck
        {
            get
            {
                string Check = _configurationService.GetCurrentProfileSetting("LibraryFolderCheck", "jalbelix");
                // An empty or missing setting means the check is enabled. Any other text that is
                // not "True" or "False" makes bool.Parse throw a FormatException.
                return string.IsNullOrEmpty(Check) ? true : bool.Parse(Check);

            }
            set
            {
                _configurationService.SetCurrentProfileSetting("LibraryFolderCheck", value.ToString(), "jalbelix");
                OnPropertyChanged("EnableJalbeLixCheck");
            }
        }


        /// <summary>
        /// Hide or Show the SNPQCClassification for each probeset
        /// </summary>
        public bool HideSNPQCClassification
        {
            get
            {
                string Hide = _configurationService.GetTempSetting("HideSNPQCClassification");
                return string.IsNullOrEmpty(Hide) ? false : bool.Parse(Hide);
            }
            set
            {
                // This is stored as a temporary setting, not a profile setting, unlike the other
                // options on this tab.
                _configurationService.SetTempSetting("HideSNPQCClassification", value.ToString());
                OnPropertyChanged("HideSNPQCClassification");
            }
        }

        /// <summary>
        /// Give the warning message when hide SNPQCClassification is checked
        /// </summary>
        private void ShowHideSNPQCClassificationWarningMessage(bool isChecked)
        {
            if (isChecked == true)
            {
                _dialogService.ShowMessage(
                    "You are choosing to hide SNP QC Classifications.\nOnly the best probesets will be exported by default.\nNo SNP QC Classification or recommended probesets will be displayed in the ProbeSet Summary Table in the Viewer.\nDo not use for Human or Polyploid arrays, clinical or GWAS applications and concordance studies.", "Warning",Service.DialogButtons.Ok, false);
            }
        }

        /// <summary>
        /// Hide or show the RSid Warning warning
        /// </summary>
        private bool _disableRsidWarningChecked;
        public bool DisableRsidWarningChecked
        {
            get
            {
                string val = _configurationService.GetCurrentProfileSetting("rsid_warn_enabled", "preferences");
                if (string.IsNullOrEmpty(val))
                {
                    _configurationService.SetCurrentProfileSetting("rsid_warn_enabled", false.ToString(), "preferences");
                }               
                // TryParse fails on empty or unparsable text, so the value reads as false in that
                // case. On the first read the default is stored, but the method still returns
                // false, because val itself stays empty.
                return Boolean.TryParse(val, out _disableRsidWarningChecked) && _disableRsidWarningChecked;
            }
            set
            {
                _configurationService.SetCurrentProfileSetting("rsid_warn_enabled", value.ToString(), "preferences");
                _disableRsidWarningChecked = value;
                OnPropertyChanged("DisableRsidWarningChecked");
            }
        }

        private void ShowRsidWarningCheckedMessage(bool isChecked)
        {
            if (!isChecked)
            {
                // This warning appears when the box is cleared, the opposite of the other two
                // warning commands.
                _dialogService.ShowMessage(
                    "Please verify that the most current annotation file is loaded in your ProbeSet Summary Table when linking out to view the TaqMan® SNP Genotyping Assay", "Warning", Service.DialogButtons.Ok, false);
            }

        }

        /// <summary>
        /// Enable/Disable Reducing Genotyping Batch size
        /// </summary>
        private bool _reduceGenotypingBatchSize;
        public bool ReduceGenotypingBatchSize
        {
            get
            {
                string val = _configurationService.GetCurrentProfileSetting("reduce_gt_batch_size", "preferences");
                if (string.IsNullOrEmpty(val))
                {
                    // Setting val here makes the first read return true, which matches the default
                    // just stored, instead of failing to parse the empty text.
                    val = bool.TrueString;
                    _configurationService.SetCurrentProfileSetting("reduce_gt_batch_size", bool.TrueString, "preferences");
                }
                return Boolean.TryParse(val, out _reduceGenotypingBatchSize) && _reduceGenotypingBatchSize;
            }

            set
            {
                _configurationService.SetCurrentProfileSetting("reduce_gt_batch_size", value.ToString(), "preferences");
                _reduceGenotypingBatchSize = value;
                OnPropertyChanged("ReduceGenotypingBatchSize");
            }
        }

        /// <summary>
        /// Save summary files in A5 filetype or AMER (AA format)   
        /// </summary>
        public bool SaveSummaryInA5Format
        {
            get
            {
                bool reduceBatch;
                string val = _configurationService.GetCurrentProfileSetting("save_summary_in_a5_format", "preferences");
                if (string.IsNullOrEmpty(val))
                {
                    // The default is true, stored on first read; any text that is not a boolean
                    // reads as false.
                    val = bool.TrueString;
                    _configurationService.SetCurrentProfileSetting("save_summary_in_a5_format", bool.TrueString, "preferences");
                }

                return bool.TryParse(val, out reduceBatch) && reduceBatch;
            }
            set
            {
                _configurationService.SetCurrentProfileSetting("save_summary_in_a5_format", value.ToString(), "preferences");
                OnPropertyChanged("SaveSummaryInA5Format");
            }

        }

        /// <summary>
        /// Give the warning message when reduce batch size is checked
        /// </summary>
        private void ShowReduceBatchWarningMessage(bool isChecked)
        {
            // This warns only when the option is switched on, because the batch files are removed
            // only in that case.
            if (isChecked == true)
            {
                _dialogService.ShowMessage(
                    "You are choosing to reduce the size of your batch by removing the AxiomGT1.summary, AxiomGT1.calls and AxiomGT1.confidence files. These files will not be available in the batch folder.\nSome tools may not be able to work without these files.", "Warning", Service.DialogButtons.Ok, false);
            }
        }

        /// <summary>
        /// stores the message to display when the network resolution is changed to connected or disconnected
        /// </summary>
        private string _updateToolTip;
        public string UpdateToolTip
        {
            get
            {
                return _updateToolTip;
            }

            set
            {
                _updateToolTip = value;
                OnPropertyChanged("UpdateToolTip");
            }
        }

        #endregion

        #region Network Connection

        /// <summary>
        /// Method to handles the network connectivity
        /// </summary>
        private void HandleNetworkAvailability(bool available)
        {
            EnableJalbeLixUpdate = available;
            // The same text is used as the tooltip and as the log entry.
            string toolTip = available ? "Network Connected" : "Network disconnected";
            UpdateToolTip = toolTip;
            _loggingService.Information(toolTip);
        }

        /// <summary>
        /// Method to watch if the network connectivity among several points in time
        /// </summary>
        private void NetworkDisconnectHandler(Object sender, NetworkAvailabilityEventArgs e)
        {
            // NetworkChange can raise this event off the UI thread, so the property changes below
            // are raised from that thread.
            HandleNetworkAvailability(e.IsAvailable);
        }

        #endregion

        #region general

        public bool Downloading
        {
            get;
            private set;
        }

        public string LibraryPath
        {
            private set
            {
                // The comparison ignores case, so picking the same folder with different casing
                // does not rerun the conversion or notify other views. The steps run in this
                // order: store the new path, run the conversion on it, raise the property change,
                // then fire the folder-change event, so listeners only hear about the folder after
                // the conversion call has finished.
                if (!_configurationService.LibraryPath.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    _configurationService.LibraryPath = value;

                    // The conversion runs on every real path change, before any view is notified.
                    ZenviTro.ArrayTypeInteragator.Apt1ToApt2Conversion(_configurationService, _loggingService);

                    base.OnPropertyChanged("LibraryPath");
                    // Notify all the views
                    _configurationService.FireLibraryFolderChange();
                }
            }
            get
            {
                return _configurationService.LibraryPath;
            }
        }

        private void OnBrowse()
        {

            string folder;
            if (false == _dialogService.ShowSelectFolderDialog("Select Library Folder",
                out folder, LibraryPath))
            {
                // User cancelled.
                return;
            }

            var directoryInfo = new DirectoryInfo(folder);
            // A drive root such as C:\ has no parent, so this rejects drive roots as the library
            // folder.
            if (directoryInfo.Parent == null)
            {
                _dialogService.ShowMessage("Root paths are not permitted. Please select a different non-root directory.", "Library Directory Selection");
                return;
            }

            try
            {
                // The result is thrown away. This call only serves as an access probe, because
                // enumerating all subfolders throws if any one of them cannot be read. The check
                // walks the whole tree, so a large folder makes it slow.
                Directory.GetDirectories(folder, "*.*", SearchOption.AllDirectories);
            }
            catch (Exception)
            {
                _dialogService.ShowMessage("Library directory selection requires access to all sub-folders of the directory selected. The directory selected has one or more sub-direcotries the current user does not have access permissions.\n\n" + "Please select another direcotry.");
                return;
            }

            // Check write access.
            string message;
            if (false == ResourcesUtils.CheckWriteAccess(folder, out message))
            {
                _dialogService.ShowMessage(message, "Select Library Folder");
                return;
            }

            // Success
            LibraryPath = folder;

        }

        #endregion

        #region Download Files

        private LibraryListVM vm;

        /// <summary>
        /// Used to acitvate update library form. 
        /// </summary>
        /// 
        public void OnJalbeLixUpdate()
        {
            // This variable is used to limit showing multiple files during download because 
            // it takes some time to create a new jalbeLixClient and close it.
            if (_updateRunning) { return;  }
            _updateRunning = true;

            try
            {
                string message;
                if (JalbeLixClient.CheckForConnection(_configurationService, _dialogService,
                    out message) == false)
                {
                    // When the connection check gives no message, a generic help text is shown
                    // instead. The text also becomes the tooltip.
                    UpdateToolTip = string.IsNullOrEmpty(message) == true ? "Make sure you have entered the correct JalbeLix Username\nand Password, have an active Internet connection, and proper\nProxy Server settings.\n\nIf you do not have a JalbeLix account, go to www.zensaro.com and register for a new account.\n\nClick OK, then try to login to the JalbeLix Download Center again." : message;
                    _dialogService.ShowMessage(UpdateToolTip, null);
                }
                // The vm field is shared by the update flow and JalbeLixUpdate, so only one list
                // view model is tracked at a time.
                vm = new LibraryListVM(_configurationService, _dialogService, _loggingService, _libraryService);
                // The busy state starts here and is ended by ResetProgress in the callbacks.
                _dialogService.BeginProcess(true);
                _dialogService.Message = "Retrieving information from JalbeLix...";
                _dialogService.ShowProgress = false;

                TaskHelper.RunAsync(vm.Initialize, PostInitalization);
            }
            catch (Exception e)
            {
                _loggingService.Error(e);
                _updateRunning = false;
                // This goes through PostDownload with the exception, so vm is released and the
                // busy state is reset without firing a folder change.
                PostDownload(e);
            }
  
        }

        private void PostInitalization(Exception ex)
        {
            if (ex != null)
            {
                // There is no vm on this path. PostOnUpdateCheck takes null and only disposes a vm
                // when one is given.
                PostOnUpdateCheck(null, ex);
                return;
            }

            // Create array type interactor
            var arrayTypeInt = new ArrayTypeInteragator(_configurationService, _libraryService, _loggingService)
            {
                Arrays = vm.ArrayTypes
            };
            arrayTypeInt.ProgressUpdated += OnProgressUpdated;
            _dialogService.ShowProgress = true;
            _dialogService.Message = "Verifying library folder contents...";
            arrayTypeInt.ShowAllArrays = true;

            // Progress restarts at zero for the verification step. OnProgressUpdated then sets it
            // directly from the interactor's values.
            _dialogService.Progress = 0;
            // CheckArrays runs in the background on the vm. PostOnUpdateCheck then receives that
            // vm, or the exception.
            TaskHelper.RunAsync((LibraryListVM p) => arrayTypeInt.CheckArrays(p), vm, PostOnUpdateCheck, true);
        }

        //Callback of a6 library format check.
        private void PostOnUpdateCheck(LibraryListVM vm, System.Exception e)
        {
            // Progress is reset before branching, so the busy state always ends, whether the check
            // succeeds or fails.
            ResetProgress();
            _updateRunning = false;
            if (e == null)
            {
                // A null collection is passed here; JalbeLixUpdate instead passes the local library
                // collection.
                vm.Update((JalbeLixArrayCollection)null);
            }
            else
            {
                _loggingService.Information("Error occurred while performing array type check on library folder.");
                _dialogService.ShowMessage("Unable to connect to the JalbeLix Download Center.\n\n" + e.Message);
                Downloading = false;
                if (vm != null)
                {
                    vm.Dispose();
                    vm = null;
                }
                return;
            }

            // Shows the list of arrays available on JalbeLix to be downloaded
            LibraryList jalbeLixView = new LibraryList()
            {
                DataContext = vm
            };

            // If ok show the arrays list available on JalbeLix
            if (_dialogService.ShowDialog("JalbeLix Update", jalbeLixView,
                Service.DialogButtons.OkCancel, 1000, 600, true, true, false))
            {
                // The download only starts when at least one array is checked; otherwise the
                // dialog is closed without work.
                if (vm.AnyCheckedForUpdate())
                {
                    _dialogService.BeginProcess(true);
                    _dialogService.ShowProgress = true;
                    _dialogService.IsCancellable = true;
                    Downloading = true;

                    // PostDownload runs when the download finishes or fails. It disposes vm and
                    // clears the busy state.
                    TaskHelper.RunAsync(vm.DoDownload, PostDownload);
                }
                else
                {
                    Downloading = false;
                }
            }
            else
            {
                Downloading = false;
            }
        }

        private void ResetProgress()
        {
            _dialogService.EndProcess(true);
            _dialogService.ShowProgress = false;
            _dialogService.Message = null;
            _dialogService.IsCancellable = false;
            _dialogService.IsCancelling = false;
        }

        // Call from callback of library download completion.
        private void PostDownload(Exception ex)
        {
            // vm is disposed and cleared first, so a later update always starts with a new
            // LibraryListVM.
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }

            ResetProgress();

            // The conversion and the folder-change event run only after a download without an
            // exception. On failure, other views are not notified.
            if (ex == null)
            {
                ArrayTypeInteragator.Apt1ToApt2Conversion(_configurationService, _loggingService);
                _configurationService.FireLibraryFolderChange();
            }

            // Clearing Downloading here lets CanClose allow the tab to close again.
            Downloading = false;
        }

        /// <summary>
        /// Used to update_libraryfolder from browse window after connecting to jalbeLix v6.0
        /// </summary>
        /// <param name="ac">Array collection of the library folder.</param>
        /// 
        public void JalbeLixUpdate(JalbeLixArrayCollection ac)
        {
            // The field is replaced before the null check, so a null collection still leaves a
            // new, unused vm in place.
            vm = new LibraryListVM(_configurationService, _dialogService, _loggingService, _libraryService);

            // Exits if the UI list of arrays from local library folder is null
            if (ac == null)
            { return; }

            vm.Update(ac);

            // Shows the list of arrays available on JalbeLix to be downloaded
            LibraryList jalbeLixView = new LibraryList()
            {
                DataContext = vm
            };

            // If ok show the arrays list available on JalbeLix
            if (_dialogService.ShowDialog("JalbeLix Update", jalbeLixView,
                Service.DialogButtons.OkCancel, 1000, 600, true, true, false))
            {
                if (vm.AnyCheckedForUpdate())
                {
                    // Cancel is enabled both before and after BeginProcess, so it is set however
                    // BeginProcess treats that flag.
                    _dialogService.IsCancellable = true;
                    Downloading = true;
                    _dialogService.BeginProcess(true);
                    _dialogService.ShowProgress = true;
                    _dialogService.IsCancellable = true;

                    TaskHelper.RunAsync(vm.DoDownload, PostDownload);
                }
                else
                {
                    // When nothing is checked, the busy state is cleared here, because no download
                    // callback will run.
                    ResetProgress();
                    Downloading = false;
                }
            }
        }

        private void OnProgressUpdated(double inc)
        {
            // The value is used as an absolute progress value, not added to the current one.
            _dialogService.Progress = inc;
        }

        #endregion

        #region Proxy settings


        /// <summary>
        /// Used to open Proxy Editor window where user can enter the settings necessary to 
        /// connect to the internet.
        /// </summary>
        private void OnProxySettingsEditor()
        {
            var message = string.Empty;
            ProxySettings proxySettingsStoredVals = new ProxySettings(_configurationService);
            proxySettingsStoredVals.GetStoredProxyInfo(_configurationService, out message);

            // Create and show proxy editor window
            ProxySettingsVM proxySettingsVM = new ProxySettingsVM()
            {
                Address = proxySettingsStoredVals.proxyAddr,
                Port = proxySettingsStoredVals.proxyPort,
                Password = proxySettingsStoredVals.proxyPassword,
                ProxyEnabled = proxySettingsStoredVals.proxyEnabled,
                User = proxySettingsStoredVals.proxyUser
            };

            ProxySettingsView UI = new ProxySettingsView()
            {
                DataContext = proxySettingsVM
            };

            // Clicked Ok on the Proxy Editor window, saves the proxy settings
            // and tries to reconnect to the internet
            if (_dialogService.ShowDialog("Proxy Settings Editor", UI, Service.DialogButtons.OkCancel, 500, 225, true, true, false) == true)
            {
                proxySettingsStoredVals.proxyAddr = proxySettingsVM.Address;
                proxySettingsStoredVals.proxyPassword = proxySettingsVM.Password;
                proxySettingsStoredVals.proxyPort = proxySettingsVM.Port;
                proxySettingsStoredVals.proxyUser = proxySettingsVM.User;
                proxySettingsStoredVals.proxyEnabled = proxySettingsVM.ProxyEnabled;

                // The values are saved from the editor directly; the copies set on
                // proxySettingsStoredVals above only update that object.
                proxySettingsStoredVals.SaveProxySettings(_configurationService, proxySettingsVM.Port, proxySettingsVM.Address, proxySettingsVM.User, proxySettingsVM.Password,
                 proxySettingsVM.ProxyEnabled);

                string messageEditor = string.Empty;
                // The connection result from the new proxy settings drives the same enable state
                // and tooltip as a network change.
                HandleNetworkAvailability(JalbeLixClient.CheckForConnection(_configurationService, _dialogService,
                    out messageEditor));
                // A message is only shown when the connection check produced one.
                if (string.IsNullOrEmpty(messageEditor) == false)
                {
                    _dialogService.ShowMessage(messageEditor);
                }


            }
        }

        #endregion

        /// <summary>
        /// Determines whether the TabVM can close the current tab without a prompt.
        /// </summary>
        /// <param name="message">The message to display in the prompt if the view model
        /// cannot close. if the closure can complete message should be null or empty.</param>
        /// <returns>True if the closure can complete; False if a prompt is required.</returns>
        public override bool CanClose(out string message)
        {
            // Not downloading
            if (Downloading)
            {
                // Closing is refused while Downloading is true, so the user is prompted instead of
                // the transfer being cut off.
                message = "Currently checking for library file updates...";
                return false;
            }

            message = null;
            return true;
        }

        #region UIMethod

        protected override FrameworkElement CreateView()
        {
            return new PreferencesView();
        }

        #endregion

    }
}
