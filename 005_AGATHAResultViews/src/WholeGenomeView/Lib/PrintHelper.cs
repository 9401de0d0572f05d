/*
 * Shows the print dialog and prints an element shrunk to the printable area, then puts back the
 * element's own layout; a failure from the dialog or the printing goes to the dialog service when
 * one is given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView.Lib
{
    /// <summary>
    /// Prints a visual element, scaled down to fit the printable page when it is larger.
    /// </summary>
    public static class PrintHelper
    {
        public static void Print(FrameworkElement visual, IDialogService dialogService, string description)
        {
            if (visual == null)
            {
                return;
            }

            try
            {
                var printDialog = new PrintDialog();
                if (printDialog.ShowDialog() != true)
                {
                    return;
                }

                // The scale is capped at 1 so a small element prints at its own size, and
                // Math.Max(1, ...) keeps a zero-size element from dividing by zero. Example: a
                // 1600x900 element on an 800x1100 area gives min(0.5, 1.22) = 0.5.
                var scale = Math.Min(1, Math.Min(printDialog.PrintableAreaWidth / Math.Max(1, visual.ActualWidth),
                                                 printDialog.PrintableAreaHeight / Math.Max(1, visual.ActualHeight)));
                var oldTransform = visual.LayoutTransform;
                visual.LayoutTransform = new System.Windows.Media.ScaleTransform(scale, scale);
                try
                {
                    visual.UpdateLayout();
                    printDialog.PrintVisual(visual, description);
                }
                finally
                {
                    // Restoring in finally puts the element back as it was on screen, even when
                    // printing throws.
                    visual.LayoutTransform = oldTransform;
                    visual.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
                dialogService?.ShowException(ex);
            }
        }
    }
}
