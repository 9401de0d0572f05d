/*
 * Provides an abstract WPF base control for scale controls, holding a value range and a text label
 * as dependency properties plus one shared black tick pen. Changing either property invalidates
 * measure, arrange and render, so a derived control lays itself out again and redraws with the new
 * values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.Common {
    public abstract class BaseScaleControl : Control {
        /// <summary>
        /// Built once in the static constructor and shared by every instance of every derived
        /// control.
        /// </summary>
        protected static readonly Pen TickPen;
        #region Dependency Properties
        /// <summary>
        /// Defaults to GraphRange.Default, so a control with no binding still has a range to draw.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register("Range",
            typeof(GraphRange),
            typeof(BaseScaleControl),
            new FrameworkPropertyMetadata(GraphRange.Default,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender)
        );

        public GraphRange Range {
            get { return (GraphRange) GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label",
            typeof(string),
            typeof(BaseScaleControl),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public string Label {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        #endregion

        #region Constructor
        protected BaseScaleControl() { }
        #endregion

        #region static Constructor
        static BaseScaleControl()
        {
            TickPen = new Pen(Brushes.Black, 1.0);
            // Freezing makes the pen immutable, so all instances and threads can share it without
            // change notifications; any later attempt to modify it throws.
            TickPen.Freeze();
        }
        #endregion


    }


}
