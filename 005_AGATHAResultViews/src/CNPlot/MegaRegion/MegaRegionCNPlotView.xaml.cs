/*
 * Code-behind for a WPF plot view that shows a MegaRegionControl inside a bordered ScrollViewer
 * and adds zoom, resize and PNG-export behaviour on top of PlotUserControl. The constructor sets
 * the view model as DataContext and, when it is a MegaRegionCNPlotVM, redraws the control whenever
 * the view model raises FilterSampleUpdated. The zoom buttons and size-changed handlers all adjust
 * the control's explicit Width and Height. Shrinking is bounded by the ScrollViewer's scrollable
 * extent and by the control's MinWidth/MinHeight. After shrinking, the scrollbars are re-checked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using DataAccess.Services;

using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Table;
using AGATHA_Library;

using HelixToolkit.Wpf;



namespace AGATHA_ResultViews.CNPlot.MegaRegion
{
    /// <summary>
    /// MegaRegionCNPlotView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MegaRegionCNPlotView : PlotUserControl
    {
        private readonly IDialogService _dialogService;
        private readonly ITableVM _sampleTableVM;

        #region Constructor
        /// <summary>
        /// Chains with all three arguments null, so DataContext is null and the constructor
        /// subscribes to no view-model event.
        /// </summary>
        internal MegaRegionCNPlotView()
            : this(null, null, null)
        {
        }

        public MegaRegionCNPlotView(
            IDialogService dialogService,
            ITableVM sampleTableVM,

            MegaRegionCNPlotVM viewModel)
        : base(dialogService)
        {
            InitializeComponent();

            this._dialogService = dialogService;
            this._sampleTableVM = sampleTableVM;
            this.DataContext = viewModel;

            // The cast yields null for a null or differently typed view model, which skips the
            // event subscription.
            var plotVM = this.DataContext as MegaRegionCNPlotVM;
            if (plotVM != null)
            {
                plotVM.FilterSampleUpdated += FilterSampleUpdated;
            }
        }
        #endregion

        private void FilterSampleUpdated(object sender, EventArgs e)
        {
            // Only forces a re-render of the control; its size is left unchanged.
            this.MegaRegionControl.InvalidateVisual();
        }

        // 이미지 저장 관련 함수들.
        #region Image Functions
        private void SavePngButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands the visual and its ScrollViewer to the base-class PNG export.
            SavePngImage(VisualControl, ScrollViewer);
        }
        #endregion

        private void IncreaseButtonClick(object sender, RoutedEventArgs e)
        {
            // Each click grows the control by 10%, capped at 11520 by 6480; for example, a width
            // of 1000 becomes 1100.
            this.MegaRegionControl.Width = Math.Min(this.MegaRegionControl.ActualWidth * 1.1, 11520);
            this.MegaRegionControl.Height = Math.Min(this.MegaRegionControl.ActualHeight * 1.1, 6480);
        }

        private void DecreaseButtonClick(object sender, RoutedEventArgs e)
        {
            bool horizontalEndZero = false;

            // Each offset is the scrollbar thickness only while that direction can scroll,
            // otherwise 0.
            double verticalOffset = (this.ScrollViewer.ScrollableHeight == 0) ? 0 : SystemParameters.VerticalScrollBarWidth;
            double horizontalOffset = (this.ScrollViewer.ScrollableWidth == 0) ? 0 : SystemParameters.HorizontalScrollBarHeight;

            // The shrink step is 10% of the width but never more than the scrollable overflow; for
            // example, ActualWidth 1000 with ScrollableWidth 50 gives a step of 50.
            double minimumToWidth = Math.Min(this.MegaRegionControl.ActualWidth * 0.1, this.ScrollViewer.ScrollableWidth);
            horizontalEndZero = minimumToWidth >= this.ScrollViewer.ScrollableWidth - verticalOffset;

            double minimumToHeight = Math.Min(this.MegaRegionControl.ActualHeight * 0.1, this.ScrollViewer.ScrollableHeight);

            double newWidth;
            double newHeight;

            // When both steps reach the overflow, less the scrollbar thickness, the control
            // shrinks by exactly that remainder so it just fits the viewport once the scrollbars
            // go away.
            if (minimumToHeight >= this.ScrollViewer.ScrollableHeight - horizontalOffset && horizontalEndZero)
            {
                newWidth = this.MegaRegionControl.ActualWidth - (this.ScrollViewer.ScrollableWidth - verticalOffset);
                newHeight = this.MegaRegionControl.ActualHeight - (this.ScrollViewer.ScrollableHeight - horizontalOffset);
            }
            else
            {
                newWidth = this.MegaRegionControl.ActualWidth - minimumToWidth;
                newHeight = this.MegaRegionControl.ActualHeight - minimumToHeight;
            }

            // The control never drops below its MinWidth and MinHeight.
            this.MegaRegionControl.Width = Math.Max(newWidth, this.MegaRegionControl.MinWidth);
            this.MegaRegionControl.Height = Math.Max(newHeight, this.MegaRegionControl.MinHeight);

            CheckBlockedScrollBars();
        }

        private void ControlBorderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A NaN Width or Height means auto-sizing, so the control is left to size itself.
            if (double.IsNaN(this.MegaRegionControl.Width) || double.IsNaN(this.MegaRegionControl.Height))
            {
                return;
            }

            // Fills the border's inner area, which is the new size minus the left/right or
            // top/bottom border thickness.
            this.MegaRegionControl.Width = e.NewSize.Width - (this.ControlBorder.BorderThickness.Left + this.ControlBorder.BorderThickness.Right);
            this.MegaRegionControl.Height = e.NewSize.Height - (this.ControlBorder.BorderThickness.Top + this.ControlBorder.BorderThickness.Bottom);
        }

        private void PlotUserControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (double.IsNaN(this.MegaRegionControl.Width) || double.IsNaN(this.MegaRegionControl.Height))
            {
                return;
            }

            // A zero previous size means the first layout pass, when there is no earlier size to
            // compare against.
            if (e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0)
            {
                return;
            }

            // Resize를 줄인 경우, 이전 크기/새로운 크기 각각 구해서 줄어든 만큼 canvas에 반영하자.
            var newSize = e.NewSize;

            // Width 값을 늘인 경우는 고려하지 않는다. (stretch)
            double changedWidthAmount = newSize.Width - e.PreviousSize.Width;

            // Height 값을 늘인 경우는 고려하지 않는다. (stretch)
            double changedHeightAmount = newSize.Height - e.PreviousSize.Height;

            if (changedWidthAmount < 0)
            {
                // For example, a width change from 800 to 700 reduces the control by 100, but not
                // below MinWidth.
                this.MegaRegionControl.Width = Math.Max(this.MegaRegionControl.Width + changedWidthAmount, this.MegaRegionControl.MinWidth);
            }

            if (changedHeightAmount < 0)
            {
                this.MegaRegionControl.Height = Math.Max(this.MegaRegionControl.Height + changedHeightAmount, this.MegaRegionControl.MinHeight);
            }

            CheckBlockedScrollBars();
        }

        private void CheckBlockedScrollBars()
        {
            // 이렇게 하니, ScrollableWidth/Height가 막혀 있을 경우, Hidden 처리된 Horizontal/Vertical 들이 제대로 풀리지 않음.
            // 그래서 강제로 리프레시가 필요해보임.
            if (this.ScrollViewer.ScrollableWidth == SystemParameters.VerticalScrollBarWidth
             && this.ScrollViewer.ScrollableHeight == SystemParameters.HorizontalScrollBarHeight)
            {
                // Switching to Hidden and then straight back to Auto within one call makes the
                // ScrollViewer re-evaluate both scrollbars.
                this.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                this.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                this.ScrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                this.ScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
        }
    }
}
