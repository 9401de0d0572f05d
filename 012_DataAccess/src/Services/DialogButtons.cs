namespace DataAccess.Services
{
    /// <summary>
    /// Specifies the buttons that are displayed on a message box. These enums map one-to-one to WPF's MessageBoxButton enumeration.
    /// </summary>
    public enum DialogButtons : int
    {
        /// <summary>
        /// The message box displays no buttons.
        /// </summary>
        None = 0,

        /// <summary>
        /// The message box displays an OK button.
        /// </summary>
        OK = 1,

        /// <summary>
        /// The message box displays OK and Cancel buttons.
        /// </summary>
        OKCancel = 2,

        /// <summary>
        /// The message box displays Yes and No buttons.
        /// </summary>
        YesNo = 3,

        /// <summary>
        /// The message box displays Yes, No and Cancel buttons; only Yes answers true.
        /// </summary>
        YesNoCancel = 4,

        /// <summary>
        /// The other spellings of these button sets that the callers use.
        /// </summary>
        Ok = OK,
        Okay = OK,
        OkCancel = OKCancel,
        Ok_Cancel = OKCancel,
        OK_Cancel = OKCancel,
        Yes_No = YesNo,
    }
}
