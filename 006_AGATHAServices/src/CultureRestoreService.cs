/*
 * Switches the calling thread to Utils.EnglishCulture when the active number format does not use
 * '.' as the decimal separator and ',' as the group separator. It then tells the user about the
 * change through the injected dialog service. Only the current thread's culture and UI culture
 * change.
 */
using DataAccess;
using DataAccess.Services;
using System;
using System.Globalization;
using System.Threading;

namespace AGATHA_Services
{
    public class CultureRestoreService
    {
        private readonly IDialogService _dialogService;
        private const string _unsupportedCultureSettings = 
            "The Axiom Analysis Suite requires the regional settings to be different than those currently in effect on your computer. These settings include the symbol used as the decimal separator.\r\n\r\n" +
            "The regional settings used for the Axiom Analysis Suite have been changed so that the application can run successfully.\r\nThis will not affect other applications running on your computer.";

        public CultureRestoreService(IDialogService dialogService)
        {
            if (dialogService == null) throw new ArgumentNullException("dialogService");

            _dialogService = dialogService;
        }

        public void RestoreStandardCulture()
        {
            if (!IsStandardEnglishCulture())
            {
                Thread.CurrentThread.CurrentCulture = Utils.EnglishCulture;
                Thread.CurrentThread.CurrentUICulture = Utils.EnglishCulture;
                _dialogService.ShowMessage(_unsupportedCultureSettings);
            }
        }

        private bool IsStandardEnglishCulture()
        {
            // Only the two separators are compared, so any culture that uses them passes. A
            // culture such as de-DE, with ',' and '.', fails and triggers the switch.
            return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "." &&
                NumberFormatInfo.CurrentInfo.NumberGroupSeparator == ",";
        }
    }
}
