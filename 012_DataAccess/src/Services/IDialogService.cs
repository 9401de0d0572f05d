using System;
using System.Windows;

namespace DataAccess.Services
{
    /// <summary>
    /// Shared dialog and progress state; IsBusy, Progress, Message and the cancel flags each raise
    /// a matching changed event for bound views.
    /// </summary>
    public interface IDialogService
    {
        bool IsBusy { get; }

        /// <summary>
        /// Calls should be paired with EndProcess using the same async flag, or IsBusy may stay
        /// set.
        /// </summary>
        void BeginProcess(bool async = false);

        void EndProcess(bool async = false);

        /// <summary>
        /// Gets or sets whether to show the progress bar.
        /// </summary>
        bool ShowProgress { get; set; }

        /// <summary>
        /// Gets or sets the dialog progress value.
        /// </summary>
        double Progress { get; set; }

        /// <summary>
        /// Gets or sets whether the user cancelling the dialog operation.
        /// </summary>
        bool IsCancelling { get; set; }

        /// <summary>
        /// Gets or sets whether it's allow the process to be stopped.
        /// </summary>
        bool IsCancellable { get; set; }

        /// <summary>
        /// Gets or sets the dialog message.
        /// </summary>
        string Message { get; set; }

        event Action ShowProgressChanged;

        event Action IsBusyChanged;

        event Action ProgressChanged;

        event Action OnDialogShown;

        event Action OnDialogClosed;

        /// <summary>
        /// Raised when the user asks to cancel; the running work has to poll IsCancelling itself,
        /// because nothing here stops it.
        /// </summary>
        event Action IsCancellingChanged;

        event Action IsCancellableChanged;

        event Action MessageChanged;

        /// <summary>
        /// Show an exception dialog
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="title"></param>
        void ShowException(Exception ex, string title = null);
        /// <summary>
        /// Show simple message box
        /// </summary>
        /// <param name="message"></param>
        /// <returns>whether click the OK button</returns>
        bool ShowMessage(string message, string title = null, DialogButtons buttons = DialogButtons.OK, bool topmost = false);


        /// <summary>
        /// Show a dialog contains the given user control
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="dialog">User control in the dialog</param>
        /// <param name="buttons">Buttons in the dialog</param>
        /// <param name="initialWidth">Initial width. Default is NaN which will let the window resize base on content.</param>
        /// <param name="initialHeight">Initial height. Default is NaN which will let the window resize base on content</param>
        /// <returns>whether OK button be clicked</returns>
        bool ShowDialog(string title, FrameworkElement dialog, DialogButtons buttons = DialogButtons.None, double initialWidth = double.NaN, double initialHeight = double.NaN, bool handleEnterKey = true, bool handleEscKey = true, bool topMost = false);

        /// <summary>
        /// Select a file to open
        /// </summary>
        /// <param name="title">title of the dialog</param>
        /// <param name="exts">available file extensions</param>
        /// <param name="fileName">filename selected</param>
        /// <returns>whether select a file and click OK button</returns>
        bool ShowSelectFileDialog(string title, string[] exts, out string fileName, string initialDirectory = null);

        /// <summary>
        /// Select a file to open
        /// </summary>
        /// <param name="title">title of the dialog</param>
        /// <param name="exts">available file extensions</param>
        /// <param name="fileName">filename selected</param>
        /// <returns>whether select a file and click OK button</returns>
        bool ShowSelectFileDialog(string title, string exts, out string fileName, string initialDirectory = null);

        /// <summary>
        /// initialDirectory is passed by ref so the caller can keep the folder the user last
        /// browsed to.
        /// </summary>
        bool ShowSelectFilesDialog(string title, string[] exts, out string[] fileNames, ref string initialDirectory);

        /// <summary>
        /// Select a file to save
        /// </summary>
        /// <param name="title">title of the dialog</param>
        /// <param name="ext">default extension</param>
        /// <param name="fileName">filename save to</param>
        /// <param name="overwritePrompt">whether showing overwrite confirmation dialog</param>
        /// <returns></returns>
        bool ShowSaveFileDialog(string title, string ext, out string fileName, bool overwritePrompt = true);

        /// <summary>
        /// Select a file to save and return the selected initial directory.
        /// </summary>
        /// <param name="title">title of the dialog</param>
        /// <param name="ext">default extension</param>
        /// <param name="fileName">filename save to</param>
        /// <param name="initialDirectory">initial directory that used to open the dialog</param>
        /// <param name="overwritePrompt">whether showing overwrite confirmation dialog</param>
        /// <returns></returns>
        bool ShowSaveFileDialog(string title, string ext, out string fileName, ref string initialDirectory, bool overwritePrompt = true);

        /// <summary>
        /// The filter uses the file dialog filter string format, not a bare extension as in
        /// ShowSaveFileDialog.
        /// </summary>
        bool ShowSaveFileDialogWithFilter(string title, string filter, string initialDir, out string fileName, bool overwritePrompt = true);

        /// <summary>
        /// Returns false when the user cancels; directoryPath is then not a usable selection.
        /// </summary>
        bool ShowSelectFolderDialog(string title, out string directoryPath, string initialDirectory = null);
    }
}
