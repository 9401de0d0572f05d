/*
 * Keeps the width of thresholdItemsControl matched to the width of its ScrollViewer. The width is
 * recalculated when the viewer loads, when it resizes, and when its vertical scroll bar appears or
 * disappears. All three events feed the same resize routine, and that routine accounts for the
 * scroll bar's width.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Interaction logic for ThresholdSettingsView.xaml
    /// </summary>
    public partial class ThresholdSettingsView : UserControl
    {
        /// <summary>
        /// Holds the last seen vertical scroll bar visibility, so that scroll events trigger a
        /// resize only when that visibility flips.
        /// </summary>
        private bool _prevVerticalScrollVisble = false;

        public ThresholdSettingsView()
        {
            InitializeComponent();
        }

        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeThresholdItemsControl(sender as ScrollViewer);
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeThresholdItemsControl(sender as ScrollViewer);
        }

        private void ResizeThresholdItemsControl(ScrollViewer sv)
        {
            try
            {
                if (sv == null || this.thresholdItemsControl == null)
                {
                    return;
                }

                // Floors the width at 280. For example, an ActualWidth of 100 with no scroll bar
                // gives 280 - 11 = 269.
                double width = Math.Max(sv.ActualWidth, 280);
                if (Double.IsNaN(width) || Double.IsInfinity(width))
                {
                    return;
                }

                if (sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    // Leaves room for a visible scroll bar. With a 500 wide viewer and a 17 wide
                    // bar, the result is 500 - 17 - 11 = 472.
                    width -= SystemParameters.VerticalScrollBarWidth;
                }

                this.thresholdItemsControl.Width = Math.Max(0, width - 11);
            }
            catch
            {
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                if (sender is ScrollViewer sv)
                {
                    Visibility vis = sv.ComputedVerticalScrollBarVisibility;
                    // ScrollChanged also fires on every offset change, so only visibility
                    // transitions are acted on here.
                    if (!_prevVerticalScrollVisble && vis == Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = true;
                        ResizeThresholdItemsControl(sv);
                    }
                    else if (_prevVerticalScrollVisble && vis != Visibility.Visible)
                    {
                        _prevVerticalScrollVisble = false;
                        ResizeThresholdItemsControl(sv);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
