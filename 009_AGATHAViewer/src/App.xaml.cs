/*
 * Boots the result viewer as a Prism application. RegisterTypes fills the container with services
 * and table readers, adding each only if it is not already registered. OnStartup keeps the
 * command-line arguments, and InitializeShell uses them, or a folder dialog, to choose a result
 * folder and places a Viewer in the shell window; the folder is loaded later, when the window
 * raises Loaded. Closing is a two-pass handshake driven by the _closing and _closed flags: the
 * first request is cancelled while the viewer is disposed in the background behind a busy dialog,
 * and the Shutdown that follows raises a second close that is let through. Unhandled dispatcher
 * exceptions are logged, reported to the user and end the application.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AGATHA_ResultViews;
using AGATHA_ResultViews.Analysis;
using AGATHA_ResultViews.Concordance;
using AGATHA_ResultViews.CNPlot.MegaRegion;
using AGATHA_ResultViews.Table.ARR;
using AGATHA_ResultViews.Table.CNDiscoveryLohSegments;
using AGATHA_ResultViews.Table.CNDiscoverySegments;
using AGATHA_ResultViews.Table.CNSegments;
using AGATHA_ResultViews.Table.TempAttribute;
using AGATHA_ResultViews.WholeGenomeView.Lib.Table;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using AGATHA_Services;
using DataAccess;
using DataAccess.Binary;
using DataAccess.Services;
using DataAccess.SQLite;
using DataAccess.TextFile;
using Prism.Ioc;
using Prism.Unity;
using AGATHA_Library.DataAccess.Binary;
using DataAccess.Interfaces;
using System.Linq;

namespace AGATHA_Viewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Viewer shown as the main window's content. It is set back to null once background
        /// disposal finishes, so handlers that run after that skip it.
        /// </summary>
        Viewer _viewer = null;
        ILoggingService _loggingService = null;
        IConfigurationService _configurationService = null;
        IDialogService _dialogService = null;
        /// <summary>
        /// Result folder, taken from the first argument or from the folder dialog; _initialProfile
        /// is filled only when exactly two arguments are given.
        /// </summary>
        string _filePath;
        string _initialProfile;
        /// <summary>
        /// Set by the unhandled-exception handler; when true, closing skips the result's
        /// CanClose/OnClose checks and the background disposal.
        /// </summary>
        bool _crashed = false;
        /// <summary>
        /// Kept so RegisterTypeIfMissing can reach the registry passed to RegisterTypes.
        /// </summary>
        IContainerRegistry _containerRegistry = null;
        /// <summary>
        /// Assigned in OnStartup before base.OnStartup, which runs Prism's initialization through
        /// to InitializeShell, where the array is read.
        /// </summary>
        string[] _startupArgs = null;
        /// <summary>
        /// _closing marks a close request that is still being handled; _closed marks that viewer
        /// disposal has completed, so the next close request is allowed.
        /// </summary>
        bool _closing = false;
        private bool _closed = false;

        private bool _removeBatchLock = true;

        public App()
        {
            // Subscribed in the constructor so exceptions raised during every later startup stage
            // reach the handler.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled stops WPF's default termination, so the dialog can
                // be shown and Shutdown in finally decides the exit.
                _crashed = true;
                e.Handled = true;

                // The logging service is still null if the failure happens before InitializeShell
                // resolves it, hence the null-conditional call.
                _loggingService?.Error(e.Exception);

                // This cancellation message gets no dialog, but returning from inside try still
                // runs finally, so the application shuts down anyway.
                if (e.Exception.Message.Equals("Suitcase convertion cancelled."))
                {
                    return;
                }

                string message = "Axiom Analysis Suite has encountered the following problem and needs to be closed.\n\n" + e.Exception.Message;

                // The dialog service is used once resolved; before that a plain MessageBox reports
                // the crash.
                if (_dialogService != null)
                {
                    _dialogService.ShowMessage(message, "Crashed", DialogButtons.OK, false);
                }
                else
                {
                    MessageBox.Show(message, "Crashed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                _viewer?.Dispose();
            }
            catch (Exception ex)
            {
                // A failure while reporting is logged as fatal, and the inner empty catch swallows
                // logging errors too, so finally can still shut the application down.
                try
                {
                    _loggingService?.Fatal(new Exception("Critical exception occurred while handling unhandled exception", ex));
                }
                catch
                {
                }
            }
            finally
            {
                // Close the program
                App.Current.Shutdown();
            }
        }

        private string GetViewerOpenDirectory()
        {
            // Falls back to the process working directory when no folder has been stored yet.
            var directory = _configurationService.GetGlobalSetting("last.viewer.folder");

            return directory ?? Environment.CurrentDirectory;
        }

        private void SetViewerOpenedDirectory(string openedDirectory)
        {
            // Called with the parent of the chosen result folder, so the next dialog opens beside
            // it rather than inside it.
            _configurationService.SetGlobalSetting("last.viewer.folder", openedDirectory);
        }

        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Window window)
            {
                // Unsubscribes first so the folder is loaded only once, even if Loaded is raised
                // again.
                window.Loaded -= mainWindow_Loaded;

                if (_viewer != null)
                {
                    // Culture is restored before loading. Load returns a path that is appended to
                    // the title, so a folder "C:\Data\Batch1" titled "Batch1" in InitializeShell
                    // becomes "Batch1 - " followed by the returned path; a blank return leaves the
                    // title unchanged.
                    new CultureRestoreService(_dialogService).RestoreStandardCulture();
                    var filePath = _viewer.Load(_filePath, _initialProfile);
                    if (!String.IsNullOrWhiteSpace(filePath))
                    {
                        window.Title = $"{window.Title} - {filePath}";
                    }
                }
            }
        }

        void MainWindow_Closing(object sender, CancelEventArgs e)
        {

            // Runs on every close attempt, including ones that end up cancelled.
            _configurationService.CleanUpTempFolder();

            // Second pass, raised by Shutdown after background disposal: the close is allowed and
            // nothing else runs.
            if (_closed)
            {
                _closing = false;
                e.Cancel = false;
                Console.WriteLine("_Closed");

                return;
            }
            else if (_closing)
            {
                e.Cancel = true;
                Console.WriteLine("_closing");
                return;
            }
            else
            {
                
                _closing = true;
            }

            // While the dialog service reports busy, closing is refused and _closing is cleared so
            // a later request is evaluated again.
            if (_dialogService.IsBusy)
            {
                e.Cancel = true;
                _closing = false;
                Console.WriteLine("isbusy");
                return;
            }

            // When crashed or without a viewer, this block is skipped, e.Cancel stays false and
            // the window closes directly.
            if (!_crashed && _viewer != null)
            {
                if (_viewer.Result != null)
                {
                    // The loaded result can veto closing and supply the reason shown to the user.
                    if (!_viewer.Result.CanClose(out var errorMessage))
                    {
                        _dialogService.ShowMessage(errorMessage, "Software cannot be closed yet", DialogButtons.OK, false);
                        e.Cancel = true;
                        _closing = false;
                        return;
                    }

                    // OnClose gets the same event arguments and may cancel; in that case the flag
                    // is reset and the window stays open.
                    _viewer.Result.OnClose(sender, e);
                    if (e.Cancel)
                    {
                        _closing = false;
                        return;
                    }
                }

                // This pass is always cancelled; the window stays open behind a busy dialog while
                // the viewer is disposed off the UI thread.
                _closing = true;
                e.Cancel = true;     
                _dialogService.IsCancelling = false;
                _dialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
                _dialogService.BeginProcess(true);

                // When disposal completes, the callback clears the viewer, sets _closed, ends the
                // busy dialog and calls Shutdown, which raises Closing again and takes the _closed
                // branch above.
                TaskHelper.RunAsync(_viewer.Dispose, ex =>
                {                               
                    _viewer = null;
                    _closed = true;
                    Console.WriteLine("Closed set true");
                    _dialogService.EndProcess(false);
                    _closing = false;   
                    e.Cancel = false;

                    App.Current?.Shutdown(0);
                });
            }
            _loggingService.Dispose();
        }

        protected override Window CreateShell()
        {
            // The shell is resolved from the container, so its constructor dependencies come from
            // the registrations made in RegisterTypes.
            var customWindow = Container.Resolve<CustomWindow>();
            customWindow.AcceptBringWindowToFrontMessage = false;

            return customWindow;
        }

        protected override void InitializeShell(Window shell)
        {
            base.InitializeShell(shell);

            try
            {
                // Get some instances
                _dialogService = Container.Resolve<IDialogService>();
                // These services must be resolved before the arguments are handled, because the
                // folder dialog and the logging calls below depend on them.
                _configurationService = Container.Resolve<IConfigurationService>();
                _loggingService = Container.Resolve<ILoggingService>();
                _loggingService.Initialize();


                // One argument gives the folder; two give the folder and an initial profile, for
                // example "C:\Data\Batch1 ProfileA"; no arguments or more than two open the folder
                // dialog.
                if (_startupArgs.Length == 1)
                {
                    _filePath = _startupArgs[0];
                }
                else if (_startupArgs.Length == 2)
                {
                    _filePath = _startupArgs[0];
                    _initialProfile = _startupArgs[1];
                }
                else
                {
                    var openDirectory = GetViewerOpenDirectory();
                    // Cancelling the dialog shuts down immediately; only a confirmed choice
                    // updates the stored last folder.
                    if (!_dialogService.ShowSelectFolderDialog("Select Existing Analysis Result Folder", out _filePath, openDirectory))
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                    SetViewerOpenedDirectory(Path.GetDirectoryName(_filePath));
                }

                // Each pushed property is attached only to log entries written inside its using
                // block.
                using (var scope = _loggingService.PushProperty("Batch location", _filePath))
                {
                    _loggingService.Information("Information with batch location");
                }
                using (var scope = _loggingService.PushProperty("Initial profile", _initialProfile))
                {
                    _loggingService.Information("Information with initial profile");
                }

                // A blank path, whether from an empty argument or from the dialog, stops the
                // application before any window setup.
                if (String.IsNullOrWhiteSpace(_filePath))
                {
                    Application.Current.Shutdown();
                    return;
                }

                // The event handlers are attached before the viewer becomes content, so the first
                // Loaded event triggers the load through mainWindow_Loaded.
                Application.Current.MainWindow = shell;
                if (!String.IsNullOrEmpty(_filePath))
                {
                    Application.Current.MainWindow.Title = Path.GetFileName(_filePath);
                }
                Application.Current.MainWindow.WindowState = WindowState.Normal;
                Application.Current.MainWindow.Closing += MainWindow_Closing;
                Application.Current.MainWindow.Loaded += mainWindow_Loaded;

                // The viewer is resolved through Bootstrapper instead of the Prism container.
                _viewer = Bootstrapper.Resolve<Viewer>();
                _removeBatchLock = _viewer.RemoveBatchLock;


                Application.Current.MainWindow.Content = _viewer;

                // Temporary settings are copied into the configuration cache after the viewer is
                // in place.
                CacheTempSettings();
            }
            catch (Exception ex)
            {
                // Any failure during setup is shown as a plain message box, since the dialog
                // service may not exist, and the application then shuts down.
                MessageBox.Show(ex.Message);
                Application.Current.Shutdown();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _startupArgs = e.Args;
            base.OnStartup(e);
        }

        private void CacheTempSettings()
        {
            // A null result leaves the cache untouched; otherwise each key/value pair is passed to
            // SetCachedValue.
            var values = this._configurationService.GetTempSettings();
            if (values != null)
            {
                foreach (var item in values)
                {
                    this._configurationService.SetCachedValue(item.Key, item.Value);
                }
            }
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            _containerRegistry = containerRegistry;
           
            //  Register Library services
            RegisterTypeIfMissing(typeof(IWorkflowService), typeof(WorkflowService), true);
            RegisterTypeIfMissing(typeof(IConfigurationService), typeof(ConfigurationService), true);
            RegisterTypeIfMissing(typeof(ILoggingService), typeof(LoggingService), true);
            RegisterTypeIfMissing(typeof(IDialogService), typeof(DialogService), true);
            RegisterTypeIfMissing(typeof(ILibraryService), typeof(LibraryService), true);
        RegisterTypeIfMissing(typeof(IDirectoryService), typeof(DirectoryService), true);
            RegisterTypeIfMissing(typeof(IFileService), typeof(FileService), true);

            //  Register table reader implementations
            RegisterTypeIfMissing(typeof(IQCResultTextTableReader), typeof(QCResultTextTableReader), false);
            RegisterTypeIfMissing(typeof(IAllGenotypeSnpsHeaderTextTableReader), typeof(AllGenotypeSnpsHeaderTextTableReader), false);
            RegisterTypeIfMissing(typeof(ICNCallsTextTableReader), typeof(CNCallsTextTableReader), false);
            RegisterTypeIfMissing(typeof(ICNDiscoveryTableReader), typeof(CNDiscoveryTableReader), false);

            RegisterTypeIfMissing(typeof(ICNRegionsSummaryTextTableReader), typeof(CNRegionsSummaryTextTableReader), false);
            RegisterTypeIfMissing(typeof(IPlateSummaryTableReader), typeof(PlateSummaryTableReader), false);
            RegisterTypeIfMissing(typeof(ISNPPerformanceTextTableReader), typeof(SNPPerformanceTextTableReader), false);
            RegisterTypeIfMissing(typeof(ICelFilesTextTableReader), typeof(CelFilesTextTableReader), false);
            RegisterTypeIfMissing(typeof(ICelFilesWithAlternativeNameTextTableReader), typeof(CelFilesWithAlternativeNameTextTableReader), false);
            RegisterTypeIfMissing(typeof(ICNRegionReportTextTableReader), typeof(CNRegionReportTextTableReader), false);
            RegisterTypeIfMissing(typeof(IProbesetIdTextTableReader), typeof(ProbesetIdTextTableReader), false);
            RegisterTypeIfMissing(typeof(ISampleFilenameTextTableReader), typeof(SampleFilenameTextTableReader), false);
            RegisterTypeIfMissing(typeof(ISampleFilenameWithAlternativeNameTextTableReader), typeof(SampleFilenameWithAlternativeNameTextTableReader), false);

            RegisterTypeIfMissing(typeof(ICNReportTextTableReader), typeof(CNReportTextTableReader), false);
            RegisterTypeIfMissing(typeof(IPlateQCResultColumnFilterTableReader), typeof(PlateQCResultColumnFilterTableReader), false);
            RegisterTypeIfMissing(typeof(IPlateBarcodeColumnFilterTableReader), typeof(PlateBarcodeColumnFilterTableReader), false);
            RegisterTypeIfMissing(typeof(ICSVTableReader), typeof(CSVTableReader), false);
            RegisterTypeIfMissing(typeof(ICSVTempAttributeFileTableReader), typeof(CSVTempAttributeFileTableReader), false);

            RegisterTypeIfMissing(typeof(ICSVTypeConverterTableReader), typeof(CSVTypeConverterTableReader), false);
            RegisterTypeIfMissing(typeof(IDQCTextTableReader), typeof(DQCTextTableReader), false);
            RegisterTypeIfMissing(typeof(ISampleFilenameTempAttributeFileTableReader), typeof(SampleFilenameTempAttributeFileTableReader), false);
            RegisterTypeIfMissing(typeof(ISampleFilenameTypeConverterTableReader), typeof(SampleFilenameTypeConverterTableReader), false);
            RegisterTypeIfMissing(typeof(ISampleFilenameWithAlternativeNameTypeConverterTableReader), typeof(SampleFilenameWithAlternativeNameTypeConverterTableReader), false);

            RegisterTypeIfMissing(typeof(ISampleInfoBinaryTableReader), typeof(SampleInfoBinaryTableReader), false);
            // This interface is already listed above; the second call has no effect because
            // RegisterTypeIfMissing skips registered types.
            RegisterTypeIfMissing(typeof(IPlateBarcodeColumnFilterTableReader), typeof(PlateBarcodeColumnFilterTableReader), false);
            RegisterTypeIfMissing(typeof(ICombinedTableReader), typeof(CombinedTableReader), false);
            RegisterTypeIfMissing(typeof(IDuplicateColumnFilterReader), typeof(DuplicateColumnFilterReader), false);
            RegisterTypeIfMissing(typeof(IIDFilterTableReader), typeof(IDFilterTableReader), false);

            //  Sqlite
            RegisterTypeIfMissing(typeof(IAnnotationTableReader), typeof(AnnotationTableReader), false);
            RegisterTypeIfMissing(typeof(IIsInListTextTableReader), typeof(IsInListTextTableReader), false);
            RegisterTypeIfMissing(typeof(IInformationTableReader), typeof(InformationTableReader), false);
            RegisterTypeIfMissing(typeof(INAGAAnnotationTableReader), typeof(NAGAAnnotationTableReader), false);

            RegisterTypeIfMissing(typeof(IARRTableReader), typeof(ARRTableReader), false);

            //  Binary
            RegisterTypeIfMissing(typeof(IBinaryTableReader), typeof(BinaryTableReader), false);

            RegisterTypeIfMissing(typeof(ICNRegionCallsHeaderTableReader), typeof(CNRegionCallsHeaderTableReader), false);
            RegisterTypeIfMissing(typeof(IPlateSummaryCNMetricsTableReader), typeof(PlateSummaryCNMetricsTableReader), false);
            RegisterTypeIfMissing(typeof(IPlateSummaryFilteredCRTableReader), typeof(PlateSummaryFilteredCRTableReader), false);
            RegisterTypeIfMissing(typeof(IMergedTableReader), typeof(MergedTableReader), false);
      
            RegisterTypeIfMissing(typeof(ICNSegmentsTableReader), typeof(CNSegmentsTableReader), false);
            RegisterTypeIfMissing(typeof(ICNDiscoverySegmentsTableReader), typeof(CNDiscoverySegmentsTableReader), false);
            RegisterTypeIfMissing(typeof(ICNDiscoveryLohSegmentsTableReader), typeof(CNDiscoveryLohSegmentsTableReader), false);
            RegisterTypeIfMissing(typeof(IHistogramCNGainSegmentsTableReader), typeof(HistogramCNGainSegmentsTableReader), false);
            RegisterTypeIfMissing(typeof(IHistogramCNLossSegmentsTableReader), typeof(HistogramCNLossSegmentsTableReader), false);
            RegisterTypeIfMissing(typeof(IHistogramLOHSegmentsTableReader), typeof(HistogramLOHSegmentsTableReader), false);
            RegisterTypeIfMissing(typeof(IConcordanceTableReader), typeof(ConcordanceTableReader), false);
            RegisterTypeIfMissing(typeof(IConcordanceMatrixReader), typeof(ConcordanceMatrixReader), false);
            RegisterTypeIfMissing(typeof(IMegaRegionCNPlotTableReader), typeof(MegaRegionCNPlotTableReader), false);

            RegisterTypeIfMissing(typeof(ILinkTableReader), typeof(LinkTableReader), false);
            RegisterTypeIfMissing(typeof(ICellHeaderTextTableReader), typeof(CellHeaderTextTableReader), false);

            RegisterTypeIfMissing(typeof(ISNPIdTextTableReader), typeof(SNPIdTextTableReader), false);
            RegisterTypeIfMissing(typeof(IAlternateProbesetIdTypeConverterTableReader), typeof(AlternateProbesetIdTypeConverterTableReader), false);

            RegisterTypeIfMissing(typeof(IAlternateProbesetIdTextTableReader), typeof(AlternateProbesetIdTextTableReader), false);
            RegisterTypeIfMissing(typeof(IBAlleleFrequencyTestTextTableReader), typeof(BAlleleFrequencyTestTextTableReader), false);

            RegisterTypeIfMissing(typeof(IAPT2EngineHandler), typeof(APT2EngineHandler), false);



            RegisterTypeIfMissing(typeof(IIDFilterTableReaderFast), typeof(IDFilterTableReaderFast), false);

            RegisterTypeIfMissing(typeof(ICNRegionsQCTableReader), typeof(CNRegionsQCTableReader), false);

            // The result view-model factory is shared as a singleton, while the inner factory is
            // created anew on each resolution.
            RegisterTypeIfMissing(typeof(IAGATHAAnalysisResultVMFactory), typeof(AGATHAAnalysisResultVMFactory), true);
            RegisterTypeIfMissing(typeof(IAGATHAAnalysisResultVMInnerFactory), typeof(AGATHAAnalysisResultVMInnerFactory), false);
        }

        private void RegisterTypeIfMissing(Type from, Type to, bool registerAsSingleton)
        {
            // An existing registration always wins, so a type registered earlier under the same
            // interface is never replaced.
            if (!_containerRegistry.IsRegistered(from))
            {
                if (registerAsSingleton)
                {
                    _containerRegistry.RegisterSingleton(from, to);
                }
                else
                {
                    _containerRegistry.Register(from, to);
                }
            }
        }
    }
}
