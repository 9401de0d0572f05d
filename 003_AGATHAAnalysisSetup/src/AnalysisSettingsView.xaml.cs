/*
 * Keeps the settings items control as wide as its scroll viewer as the viewer loads, resizes, or
 * shows or hides its vertical scroll bar, and limits typed text in value text boxes to digits and
 * control characters. The load, size and scroll handlers all route into one resize method. The
 * scroll handler compares against a remembered visibility flag, so it resizes only when the
 * vertical bar appears or disappears.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;  //  for ScrollBar


namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Interaction logic for AnalysisSettingsView.xaml
    /// </summary>
    public partial class AnalysisSettingsView : UserControl
    {
        /// <summary>
        /// Last seen vertical scroll bar visibility. It starts false, so the first scroll change
        /// that shows a visible bar triggers a resize.
        /// </summary>
        private bool _prevVerticalScrollVisble;

        public AnalysisSettingsView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeSettingsItemsControl(sender as ScrollViewer);
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeSettingsItemsControl(sender as ScrollViewer);
        }

        private void ResizeSettingsItemsControl(ScrollViewer sv)
        {
            try
            {
                //  bail out if no scroll viewer or settings items control is not yet available
                if (sv == null || settingsItemsControl == null)
                {
                    return;
                }


                // The width is floored at 200, so a viewer narrower than that is treated as 200
                // wide before the subtractions below.
                double w = Math.Max(sv.ActualWidth, 200);

                //  surgically prevent NaNs
                if (double.IsNaN(w) || double.IsInfinity(w))
                {
                    return;
                }

                //  account for visible vertical scroll bar (if any)
                if (sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    // Example: a 600 wide viewer with a visible bar 17 wide gives 583 here, and
                    // the control is then set to 572.
                    w -= SystemParameters.VerticalScrollBarWidth;
                }

                // The outer Math.Max stops the width from going negative.
                settingsItemsControl.Width = Math.Max(0, (w - 11));   //  this 11 fudge factor is arbitrary
            }
            catch
            {
            }
        }


        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                ScrollViewer sv = sender as ScrollViewer;
                if (sv != null)
                {
                    Visibility currVert = sv.ComputedVerticalScrollBarVisibility;
                    // Reacting only to a change in visibility avoids resizing on every ordinary
                    // scroll offset change.
                    if (!_prevVerticalScrollVisble && currVert == Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = true;
                        ResizeSettingsItemsControl(sv);
                    }
                    else if (_prevVerticalScrollVisble && currVert != Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = false;
                        ResizeSettingsItemsControl(sv);
                    }
                }
            }
            catch
            {
            }
        }


        private void textBoxValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled discards the input, so a composition with any other
            // character is rejected whole.
            e.Handled = !TextBoxTextAllowed(e.Text);
        }

        private bool TextBoxTextAllowed(string val)
        {
            // TrueForAll returns true for an empty string, so empty text is allowed.
            return Array.TrueForAll<char>(val.ToCharArray(),
                                           delegate(char c)
                                           {
                                               return Char.IsDigit(c) || Char.IsControl(c);
                                           });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
