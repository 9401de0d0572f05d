/*
 * The check for another copy runs before any service is created, so a second start sends its batch
 * name or the bring-to-front broadcast and then shuts down with nothing registered. The first copy
 * fills Bootstrapper.Container, resolves the configuration, dialog and logging services, picks the
 * profile and builds MainViewVM and the window. These are kept in fields for the close and crash
 * handlers. Closing asks MainViewVM.CanClose first, and only a close that goes ahead reaches
 * Closed, which releases the view model, the temp folder and logging in that order.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using AGATHA_Library.DataAccess.Binary;
using AGATHA_Services;
using DataAccess;
using DataAccess.Binary;
using DataAccess.Constants;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;
using Microsoft.Win32.SafeHandles;
using Unity;

namespace AGATHA
{
    /// <summary>
    /// Start of the main program: registers the services and the readers in the container that
    /// Bootstrapper resolves from, reads the command line (StartupArguments) and shows the main
    /// window with MainViewVM's tabs. A start while the program already runs hands its batch name
    /// to the running one through the "AgathaBatchStart" mailslot (MainViewVM.CheckMailSlot), or
    /// else brings the running one to the front, and ends.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// RegisterWindowMessage returns the same message number for the same string in every
        /// process, so the broadcast reaches any window that registered this text.
        /// </summary>
        private const string BRING_TO_FRONT_MESSAGE = "AGATHA_Resources.CustomWindow.BringToFront";

        private IConfigurationService _configurationService;
        private IDialogService _dialogService;
        private ILoggingService _loggingService;
        private MainViewVM _mainViewVM;

        public App()
        {
            // Hooked in the constructor so it is already attached during OnStartup, when
            // _loggingService may still be null, hence the ?. in the handler.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var arguments = StartupArguments.Parse(e.Args);

            var current = Process.GetCurrentProcess();
            // Matching by process name counts any other running process with the same executable
            // name, wherever it was started from.
            if (Process.GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id))
            {
                if (!string.IsNullOrWhiteSpace(arguments.BatchName))
                {
                    SendToMailSlot(MainViewVM.MAIL_SLOT_NAME, arguments.BatchName);
                }
                else
                {
                    // The message is posted to all top-level windows, and PostMessage returns
                    // without waiting for any of them to handle it.
                    PostMessage(HWND_BROADCAST, RegisterWindowMessage(BRING_TO_FRONT_MESSAGE), IntPtr.Zero, IntPtr.Zero);
                }
                // Returning right after Shutdown keeps this process from registering types or
                // showing a window.
                Shutdown();
                return;
            }

            // Registration has to come before every Bootstrapper.Resolve below and before
            // MainViewVM is built.
            RegisterTypes(Bootstrapper.Container);

            _configurationService = Bootstrapper.Resolve<IConfigurationService>();
            _dialogService = Bootstrapper.Resolve<IDialogService>();
            _loggingService = Bootstrapper.Resolve<ILoggingService>();
            _loggingService.Initialize();

            // The profile named on the command line, else the one used last, else "Default".
            string profile = arguments.Profile;
            if (string.IsNullOrWhiteSpace(profile))
                profile = _configurationService.GetGlobalSetting(ConfigurationKeys.LastProfile, null);
            if (string.IsNullOrWhiteSpace(profile))
                profile = "Default";
            // The profile is set on the configuration service before MainViewVM is built with that
            // same service.
            _configurationService.CurrentProfile = profile;

            _mainViewVM = new MainViewVM(_configurationService, _dialogService, _loggingService,
                Bootstrapper.Resolve<ILibraryService>(), Bootstrapper.Resolve<IWorkflowService>(),
                arguments.HiddenTestFeature, arguments.BatchName);

            var window = new MainWindow { DataContext = _mainViewVM };
            window.Closing += MainWindow_Closing;
            window.Closed += MainWindow_Closed;
            MainWindow = window;
            // With OnMainWindowClose the program ends when this window closes, even if other
            // windows are still open.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            string message;
            // Setting e.Cancel keeps the window open, so Closed does not fire and nothing is
            // disposed.
            if (!_mainViewVM.CanClose(out message))
            {
                _dialogService.ShowMessage(message, "Software cannot be closed yet", DialogButtons.OK, false);
                e.Cancel = true;
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The view model is disposed first, the temp folder is cleared next and logging is
            // disposed last.
            _mainViewVM.Dispose();
            _configurationService.CleanUpTempFolder();
            _loggingService.Dispose();
        }

        private void App_DispatcherUnhandledException(object sender,
            System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled stops the dispatcher from rethrowing; the program still ends through
            // Shutdown once the message box is closed.
            e.Handled = true;
            _loggingService?.Error(e.Exception);
            MessageBox.Show("AGATHA has encountered the following problem and needs to be closed.\n\n" + e.Exception.Message,
                "Crashed", MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }

        /// <summary>
        /// The services of the main program, one of each, and the readers that its tabs and the
        /// workflows resolve through Bootstrapper.Resolve, a new one on each resolve.
        /// </summary>
        private static void RegisterTypes(IUnityContainer container)
        {
            container.RegisterSingleton<IConfigurationService, ConfigurationService>();
            container.RegisterSingleton<IDialogService, DialogService>();
            container.RegisterSingleton<ILoggingService, LoggingService>();
            container.RegisterSingleton<ILibraryService, LibraryService>();
            container.RegisterSingleton<IWorkflowService, WorkflowService>();
            container.RegisterSingleton<IDirectoryService, DirectoryService>();
            container.RegisterSingleton<IFileService, FileService>();

            container.RegisterType<IQCResultTextTableReader, QCResultTextTableReader>();
            container.RegisterType<ICNReportTextTableReader, CNReportTextTableReader>();
            container.RegisterType<IIDFilterTableReader, IDFilterTableReader>();
            container.RegisterType<IProbesetIdTextTableReader, ProbesetIdTextTableReader>();
            container.RegisterType<ICelFilesTextTableReader, CelFilesTextTableReader>();
            container.RegisterType<ISampleFilenameTextTableReader, SampleFilenameTextTableReader>();
            container.RegisterType<ISampleFilenameWithAlternativeNameTextTableReader, SampleFilenameWithAlternativeNameTextTableReader>();
            container.RegisterType<ISampleInfoBinaryTableReader, SampleInfoBinaryTableReader>();
            container.RegisterType<IBinaryTableReader, BinaryTableReader>();
        }

        /// <summary>
        /// Writes one message, as Unicode text, to the mailslot \\.\mailslot\name of the running
        /// program.
        /// </summary>
        private static void SendToMailSlot(string name, string message)
        {
            // OPEN_EXISTING only opens a mailslot that already exists, and FILE_SHARE_READ lets
            // the write handle coexist with the owner's read handle. The handle is closed when the
            // using block ends.
            using (var handle = CreateFile(@"\\.\mailslot\" + name, GENERIC_WRITE, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero))
            {
                // GetLastWin32Error gives the real error code only because the CreateFile import
                // sets SetLastError = true.
                if (handle.IsInvalid)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // Encoding.Unicode is UTF-16 little-endian and GetBytes adds no byte order mark,
                // so "Batch1" becomes 12 bytes; the receiver has to decode with the same encoding.
                var bytes = Encoding.Unicode.GetBytes(message);
                // One WriteFile call sends the whole text as a single mailslot message.
                if (!WriteFile(handle, bytes, (uint)bytes.Length, out _, IntPtr.Zero))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint OPEN_EXISTING = 3;
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

        /// <summary>
        /// CharSet.Unicode makes the call bind to the wide-character CreateFileW, so the path is
        /// passed as UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
