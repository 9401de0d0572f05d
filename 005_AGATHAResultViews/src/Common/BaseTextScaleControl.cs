/*
 * Turns a list of text labels into a numeric axis range for a scale control built on
 * BaseScaleControl. Whenever LabelList is set, the change callback writes RangeProperty. Because
 * the property affects measure, arrange and render, a new list also triggers a fresh layout and
 * redraw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.Common
{
    public abstract class BaseTextScaleControl : BaseScaleControl
    {
        /// <summary>
        /// The default value is null, so the callback's empty path also covers a list that is
        /// cleared back to null.
        /// </summary>
        public static readonly DependencyProperty LabelListProperty =
            DependencyProperty.Register("LabelList", typeof(IReadOnlyList<String>), typeof(BaseTextScaleControl),
            new FrameworkPropertyMetadata(null,
                                          FrameworkPropertyMetadataOptions.AffectsMeasure |
                                          FrameworkPropertyMetadataOptions.AffectsArrange |
                                          FrameworkPropertyMetadataOptions.AffectsRender,
                                          OnLabelListPropertyChanged));

        protected BaseTextScaleControl()
        {
        }

        #region Callback

        /// <summary>
        /// A null or empty list sets GraphRange.Empty. Otherwise the range runs from 0 to Count +
        /// 1, so three labels give a range of 0 to 4.
        /// </summary>
        private static void OnLabelListPropertyChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            var labelList = args.NewValue as IReadOnlyList<String>;

            if (labelList == null || labelList.Count == 0)
            {
                depObject.SetValue(BaseScaleControl.RangeProperty, GraphRange.Empty);

                return;
            }

            // Assigning a new list also replaces any range that was set directly on RangeProperty.
            depObject.SetValue(BaseScaleControl.RangeProperty, new GraphRange(0, labelList.Count + 1));
        }

        #endregion

        #region Properties

        public IReadOnlyList<String> LabelList
        {
            get { return (IReadOnlyList<String>)GetValue(BaseTextScaleControl.LabelListProperty); }
            set { SetValue(BaseTextScaleControl.LabelListProperty, value); }
        }

        #endregion
    }
}
