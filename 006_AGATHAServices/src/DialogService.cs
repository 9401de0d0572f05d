/*
 * Central WPF dialog and busy-state service. A nesting counter tracks busy work and raises
 * IsBusyChanged only at the idle/busy boundaries, while the progress, cancellation and message
 * properties raise their own events only when their value actually changes. Message and custom
 * dialogs go through ShowDialog, which wraps content in a DialogWindow, brackets it with
 * OnDialogShown and OnDialogClosed, and parents it to the window picked by GetOwner. File, save
 * and folder pickers wrap the Win32 common dialogs, turn extension lists into filter strings and
 * also parent to GetOwner.
 */
using DataAccess;
using DataAccess.Services;
using AGATHA_Resources;
using System;
using System.Collections.Generic;
using System.Windows;
using AGATHA_Resources.FolderDialog;

namespace AGATHA_Services
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Nesting depth of BeginProcess calls, and IsBusy is true while it is above 0. For
        /// example, Begin, Begin, End leaves it at 1, still busy, with IsBusyChanged fired once.
        /// </summary>
        private int _isBusyCounter = 0;
        private bool _showProgress = false;
        private double _progress = 0.0;
        private bool _isCancelling;
        private bool _isCancellable;
        private string _message;

        /// <summary>
        /// These are parameterless notifications, so listeners must re-read the matching property
        /// to learn the new value.
        /// </summary>
        public event Action IsBusyChanged;
        public event Action ProgressChanged;
        public event Action ShowProgressChanged;
        public event Action OnDialogShown;
        public event Action OnDialogClosed;
        public event Action IsCancellingChanged;
        public event Action IsCancellableChanged;
        public event Action MessageChanged;

        #region Busy

        public bool IsBusy
        {
            get
            {
                return _isBusyCounter > 0;
            }
        }

        public void BeginProcess(bool async = false)
        {
            _isBusyCounter++;

            // This is only reachable if the increment wraps past int.MaxValue, and it resets to 0
            // rather than keeping a negative depth.
            if (_isBusyCounter < 0)
            {
                _isBusyCounter = 0;
            }

            // Copying the delegate to a local keeps the null check and the call on the same
            // instance even if the last subscriber detaches in between.
            Action isBusyChanged = IsBusyChanged;
            // Fires only on the 0 to 1 transition, so nested calls raise no repeated busy
            // notifications.
            if (_isBusyCounter == 1 && isBusyChanged != null)
            {
                isBusyChanged();
            }

            // For synchronous callers the UI thread is about to be blocked by their work, so
            // pending rendering is flushed first to let a busy indicator appear; async callers
            // skip this.
            if (!async && _isBusyCounter == 1)
            {
                AllowUIToUpdate();
            }
        }

        public void EndProcess(bool async = false)
        {
            _isBusyCounter--;

            // An unmatched EndProcess while already idle clamps back to 0, clears Message and
            // returns without raising IsBusyChanged, since the state never left idle.
            if (_isBusyCounter < 0)
            {
                _isBusyCounter = 0;
                Message = null;
                return;
            }

            Action isBusyChanged = IsBusyChanged;
            // Fires only when the last nested process ends, going from 1 to 0.
            if (_isBusyCounter == 0 && isBusyChanged != null)
            {
                isBusyChanged();
            }

            if (!async && _isBusyCounter == 0)
            {
                AllowUIToUpdate();
            }
        }

        /// <summary>
        /// Pumps the calling thread's dispatcher in a nested frame until a Background-priority
        /// callback runs. Because Background is below render and input priority, queued layout and
        /// rendering work is processed first, and then the callback sleeps 20 ms and ends the frame
        /// so PushFrame returns.
        /// </summary>
        private void AllowUIToUpdate()
        {
            var frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Windows.Threading.DispatcherOperationCallback(
                    delegate (object parameter)
                    {
                        System.Threading.Thread.Sleep(20);
                        frame.Continue = false;
                        return null;
                    }), null);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        #endregion

        /// <summary>
        /// Shows only ex.Message, not the stack trace or inner exceptions, with an OK button and
        /// "Error" as the default title.
        /// </summary>
        public void ShowException(Exception ex, string title = null)
        {
            ShowMessage(ex.Message, string.IsNullOrEmpty(title) ? "Error" : title, DialogButtons.OK);
        }

        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }
            set
            {
                if (_showProgress == value)
                {
                    return;
                }
                // Toggling the progress display in either direction resets Progress to 0 first.
                // That raises ProgressChanged if the old value was not already within 0.0099 of 0,
                // and only then does ShowProgressChanged fire.
                _showProgress = value;
                Progress = 0;
                ShowProgressChanged?.Invoke();
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                // Changes of 0.0099 or less are ignored. From 0.50, setting 0.505 stores nothing,
                // while 0.51 is stored and raises ProgressChanged. Small steps are compared with
                // the stored value, so they accumulate until they cross the threshold.
                if (Math.Abs(_progress - value) <= 0.0099)
                {
                    // Same value
                    return;
                }
                _progress = value;
                ProgressChanged?.Invoke();
            }
        }

        public bool IsCancelling
        {
            get
            {
                return _isCancelling;
            }
            set
            {
                if (_isCancelling == value)
                {
                    return;
                }
                _isCancelling = value;
                IsCancellingChanged?.Invoke();
            }
        }

        public bool IsCancellable
        {
            get
            {
                return _isCancellable;
            }
            set
            {
                if (_isCancellable == value)
                {
                    return;
                }
                _isCancellable = value;
                IsCancellableChanged?.Invoke();
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // String equality is used, so an equal string raises nothing, while null and empty
                // count as different.
                if (_message == value)
                {
                    return;
                }
                _message = value;
                MessageChanged?.Invoke();
            }
        }

        public bool ShowMessage(String message, String title, DataAccess.Services.DialogButtons buttons, bool topmost = false)
        {
            bool isDialogSuccessful = false;

            // Dialogs must be created on the UI thread. From any other thread the call is
            // marshalled with the blocking Dispatcher.Invoke, and the result comes back through
            // the captured local.
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                isDialogSuccessful = false;

                // we are not on the dispatcher thread, route the dialog request to the dispatcher thread
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    isDialogSuccessful = ShowDialog(
                        string.IsNullOrWhiteSpace(title) ? "Message" : title,
                        new MessageDialog(message),
                        buttons,
                        handleEnterKey: true,
                        handleEscKey: true,
                        topMost: topmost);
                }));

                return isDialogSuccessful;
            }

            // A missing or whitespace title falls back to "Message", and Enter and Esc key
            // handling are both enabled.
            return ShowDialog(
                string.IsNullOrWhiteSpace(title) ? "Message" : title,
                new MessageDialog(message),
                buttons,
                handleEnterKey: true,
                handleEscKey: true);
        }

        public bool ShowDialog(String title, System.Windows.FrameworkElement dialog, DataAccess.Services.DialogButtons buttons, double initialWidth = double.NaN, double initialHeight = double.NaN, bool handleEnterKey = true, bool handleEscKey = true, bool topMost = false)
        {
            // OnDialogShown fires before the window is built and OnDialogClosed only after the
            // modal ShowDialog call returns, so listeners bracket the whole modal period.
            OnDialogShown?.Invoke();
            var w = new DialogWindow(this, title, dialog, buttons, initialWidth, initialHeight, true, handleEnterKey, handleEscKey);
            w.Topmost = topMost;

            Window owner = GetOwner();
            // GetOwner can return the new window itself, because a constructed WPF window is
            // already listed in Application.Current.Windows, and WPF does not let a window own
            // itself.
            if (owner != null && w != owner)
            {
                w.Owner = owner;
            }

            var result = w.ShowDialog();
            OnDialogClosed?.Invoke();

            // A null result is treated as false.
            if (!result.HasValue)
            {
                return false;
            }

            return result.Value;
        }

        /// <summary>
        /// Picks a parent in priority order: the first active window not named SplashScreen, then
        /// MainWindow if it is loaded or active, then MainWindow if it is still listed in
        /// Application.Current.Windows. Otherwise it returns null and the dialog opens unparented.
        /// </summary>
        private Window GetOwner()
        {
            if (Application.Current.Windows != null)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.Name != "SplashScreen" && w.IsActive)
                    {
                        return w;
                    }
                }
            }

            if (Application.Current.MainWindow == null)
            {
                return null;
            }

            if (Application.Current.MainWindow.IsLoaded || Application.Current.MainWindow.IsActive)
            {
                return Application.Current.MainWindow;
            }

            foreach (Window w in Application.Current.Windows)
            {
                if (w == Application.Current.MainWindow)
                {
                    return w;
                }
            }

            return null;
        }

        public bool ShowSelectFileDialog(string title, string[] exts, out string fileName, string initialDirectory = null)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = title;
            dlg.Multiselect = false;
            // An initial directory that is blank or does not exist is ignored, leaving the
            // dialog's default starting folder.
            if (!string.IsNullOrWhiteSpace(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
            {
                dlg.InitialDirectory = initialDirectory;
            }

            // Each extension becomes a pattern used as both description and filter, with *
            // prefixed when missing, so {".csv", "*.txt"} gives "*.csv|*.csv|*.txt|*.txt".
            var extSets = new List<string>(exts.Length);
            foreach (string ex in exts)
            {
                string e = ex;
                if (!e.StartsWith("*"))
                {
                    e = "*" + e;
                }
                extSets.Add(string.Join("|", e, e));
            }
            dlg.Filter = string.Join("|", extSets);

            var owner = GetOwner();
            var result = owner == null ? dlg.ShowDialog() : dlg.ShowDialog(owner);

            if (result == true)
            {
                fileName = dlg.FileName;
                return true;
            }
            else
            {
                fileName = null;
                return false;
            }
        }

        public bool ShowSelectFileDialog(string title, string exts, out string fileName, string initialDirectory = null)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = title;
            dlg.Multiselect = false;
            if (!string.IsNullOrWhiteSpace(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
            {
                dlg.InitialDirectory = initialDirectory;
            }

            // The filter is passed through unchanged, so it must already be in description|pattern
            // pairs.
            dlg.Filter = exts;

            var owner = GetOwner();
            var result = owner == null ? dlg.ShowDialog() : dlg.ShowDialog(owner);

            if (result == true)
            {
                fileName = dlg.FileName;
                return true;
            }
            else
            {
                fileName = null;
                return false;
            }
        }

        public bool ShowSelectFilesDialog(string title, string[] exts, out string[] fileNames, ref string initialDirectory)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = title;
            dlg.Multiselect = true;
            if (!string.IsNullOrWhiteSpace(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
            {
                dlg.InitialDirectory = initialDirectory;
            }

            var extSets = new List<string>(exts.Length);
            foreach (string ex in exts)
            {
                string e = ex;
                if (!e.StartsWith("*"))
                {
                    e = "*" + e;
                }
                extSets.Add(string.Join("|", e, e));
            }
            dlg.Filter = string.Join("|", extSets);

            var owner = GetOwner();
            var result = owner == null ? dlg.ShowDialog() : dlg.ShowDialog(owner);

            if (result == true)
            {
                // Writes back the folder of the first selected file so the next call can reopen
                // there; on cancel the ref value is left as it was.
                initialDirectory = System.IO.Path.GetDirectoryName(dlg.FileNames[0]);
                fileNames = dlg.FileNames;
                return true;
            }
            else
            {
                fileNames = null;
                return false;
            }
        }

        public bool ShowSaveFileDialog(string title, string ext, out string fileName, bool overwritePrompt = true)
        {
            // The call starts with no preferred folder, and the folder the user chose is discarded
            // afterwards.
            string initialDir = null;
            return ShowSaveFileDialog(title, ext, out fileName, ref initialDir, overwritePrompt);
        }

        public bool ShowSaveFileDialog(string title, string ext, out string fileName, ref string initialDirectory, bool overwritePrompt = true)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = title;
            // Normalizes "csv" to ".csv", giving DefaultExt ".csv" and the filter "(*.csv)|*.csv".
            if (!ext.StartsWith("."))
            {
                ext = "." + ext;
            }
            dlg.AddExtension = true;
            dlg.DefaultExt = ext;
            dlg.Filter = $"(*{ext})|*{ext}";
            dlg.OverwritePrompt = overwritePrompt;
            if (!string.IsNullOrWhiteSpace(initialDirectory) && System.IO.Directory.Exists(initialDirectory))
            {
                dlg.InitialDirectory = initialDirectory;
            }

            var result = dlg.ShowDialog(GetOwner());
            // A blank file name is treated like a cancel, returning false with a null name.
            if (result == true && !string.IsNullOrWhiteSpace(dlg.FileName))
            {
                fileName = dlg.FileName;
                initialDirectory = System.IO.Path.GetDirectoryName(dlg.FileNames[0]);
                return true;
            }
            else
            {
                fileName = null;
                return false;
            }
        }

        /// <summary>
        /// Like ShowSaveFileDialog, but allows to specify the full filter string and ensures the output file has the specified extension appended if the user's input didn't end with it (unless they DID specify the same extension but in a different capitalization). ShowSaveFileDialog doesn't enforce this.
        /// </summary>
        /// <param name="title">The title of the dialog.</param>
        /// <param name="filter">The file extension filer list. See https://learn.microsoft.com/en-us/dotnet/desktop/wpf/windows/common-dialog/specify-extensions-and-filters-using-savefiledialog for more information on how to specify this.</param>
        /// <param name="initialDir">The initial directory in which the Save As page is set to.</param>
        /// <param name="fileName">The output filename as a string. Null if the dialog fails.</param>
        /// <param name="overwritePrompt">Whether or not the user should be prompted to overwrite if a file of this name already exists.</param>
        /// <returns>True if the user clicked "OK" and had set a valid file name; otherwise, false.</returns>
        public bool ShowSaveFileDialogWithFilter(string title, string filter, string initialDir, out string fileName, bool overwritePrompt = true)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = title,
                AddExtension = true,
                Filter = filter,
                OverwritePrompt = overwritePrompt,
                InitialDirectory = initialDir
            };

            var result = dlg.ShowDialog(GetOwner());
            if (result == true && !string.IsNullOrWhiteSpace(dlg.FileName))
            {
                fileName = dlg.FileName;

                string[] filterEntries = dlg.Filter.Split('|');
                // FilterIndex is 1-based, while each filter entry takes two slots in the split
                // array: display text at 2i and pattern at 2i+1.
                int selectedIndex = dlg.FilterIndex - 1;

                // An odd slot count or an out-of-range index skips the extension check. For
                // example, the filter "CSV|*.csv;*.txt|All|*.*" with FilterIndex 1 picks
                // "*.csv;*.txt", reduces it to ".csv", and turns "report" into "report.csv".
                if (filterEntries.Length > 0 && filterEntries.Length % 2 == 0 && selectedIndex >= 0 && (selectedIndex * 2 + 1) < filterEntries.Length)
                {
                    string patternPart = filterEntries[selectedIndex * 2 + 1].Trim();

                    if (!string.IsNullOrEmpty(patternPart))
                    {
                        patternPart = patternPart.Split(';')[0].Trim(); // Get only first extension in case there are multiple for this filter entry.

                        if (!string.IsNullOrEmpty(patternPart))
                        {
                            if (patternPart.StartsWith("*", StringComparison.OrdinalIgnoreCase))
                            {
                                patternPart = patternPart.Substring(1);
                            }
                            if (!patternPart.StartsWith(".", StringComparison.OrdinalIgnoreCase))
                            {
                                patternPart = ("." + patternPart);
                            }

                            // Wildcard patterns such as "*.*", which becomes ".*", are never
                            // appended, and neither is a bare ".".
                            if (patternPart.Length > 1 && patternPart.IndexOfAny(new[] { '*', '?' }) < 0 && !fileName.EndsWith(patternPart, StringComparison.OrdinalIgnoreCase))
                            {
                                fileName = fileName + patternPart;
                            }
                        }
                    }
                }

                return true;
            }
            else
            {
                fileName = null;
                return false;
            }
        }

        /// <summary>
        /// Unlike the file pickers, the initial folder is applied whenever it is non-empty, without
        /// checking that it exists; FileName carries the chosen folder path.
        /// </summary>
        public bool ShowSelectFolderDialog(string title, out string directoryPath, string initalDirectory = null)
        {
            var folderDlg = new FolderSelectDialog();
            folderDlg.Title = title;
            if (!string.IsNullOrEmpty(initalDirectory))
            {
                folderDlg.InitialDirectory = initalDirectory;
            }

            if (folderDlg.ShowDialog(GetOwner()))
            {
                directoryPath = folderDlg.FileName;
                return true;
            }
            else
            {
                directoryPath = null;
                return false;
            }
        }
    }
}
