/*
 * Hosts a ThresholdSetter in a template built in code and relays this control's dependency
 * properties to it. Each ThresholdSetter property is bound to its counterpart here by searching up
 * for the nearest ThresholdSetterControl. Most of these bindings are two-way, so edits made in the
 * setter flow back here and on to whatever binds this control. The Y range is not passed straight
 * through: every RangeY change stores a copy in the private ThresholdRange, and the setter binds
 * to that copy. Only derived types can construct the control, and they can offset the setter
 * through ThresholdLineMargins.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AGATHA_ResultViews.Graph;
using AGATHA_Resources.Converters;

namespace AGATHA_ResultViews.Thresholds
{
    public class ThresholdSetterControl : Control
    {
        public static readonly DependencyProperty RangeYProperty = DependencyProperty.Register("RangeY", typeof(GraphRange), typeof(ThresholdSetterControl), new FrameworkPropertyMetadata(GraphRange.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnRangeYPropertyChanged));
        /// <summary>
        /// Private copy of RangeY that the inner setter edits, so its two-way binding never alters
        /// the GraphRange instance supplied through RangeY.
        /// </summary>
        private static readonly DependencyProperty ThresholdRangeProperty = DependencyProperty.Register("ThresholdRange", typeof(GraphRange), typeof(ThresholdSetterControl), new PropertyMetadata(GraphRange.Empty));
        public static readonly DependencyProperty ThresholdLineVisibleProperty = DependencyProperty.Register("ThresholdLineVisible", typeof(bool), typeof(ThresholdSetterControl), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true, so the line is editable unless a binding or caller turns it off.
        /// </summary>
        public static readonly DependencyProperty ThresholdLineEditableProperty = DependencyProperty.Register("ThresholdLineEditable", typeof(bool), typeof(ThresholdSetterControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ThresholdLineRatioProperty = DependencyProperty.Register("ThresholdLineRatio", typeof(double), typeof(ThresholdSetterControl), new PropertyMetadata(0.0));
        private static readonly DependencyProperty ThresholdLineMarginsProperty = DependencyProperty.Register("ThresholdLineMargins", typeof(Thickness), typeof(ThresholdSetterControl), new PropertyMetadata(new Thickness(0,0,0,0)));
        /// <summary>
        /// No default is supplied, so this stays null until set.
        /// </summary>
        public static readonly DependencyProperty ThresholdLineSettingProperty = DependencyProperty.Register("ThresholdLineSetting", typeof(Tuple<GraphRange, double>), typeof(ThresholdSetterControl), new PropertyMetadata());

        protected ThresholdSetterControl()
        {
            // The template targets Control and is assigned in the constructor; its visual tree is
            // a DockPanel holding a single ThresholdSetter.
            var controlTemplate = new ControlTemplate(typeof(Control));

            #region Set up the visual tree of the control

            var grid = new FrameworkElementFactory(typeof(DockPanel));
            var thresholdLine = new FrameworkElementFactory(typeof(ThresholdSetter));
            // Ancestor level 1 picks the nearest ThresholdSetterControl above the setter, which is
            // this control because the setter lives in its template. The same lookup is used by
            // every binding below.
            thresholdLine.SetValue(VisibilityProperty, new Binding("ThresholdLineVisible")
            {
                Converter = new BooleanToVisibilityConverter(),
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            });
            thresholdLine.SetValue(ThresholdSetter.ThresholdLineEditableProperty, new Binding("ThresholdLineEditable"){
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            });
            thresholdLine.SetValue(ThresholdSetter.RangeProperty,
                new Binding("ThresholdRange")
                {
                    Mode = BindingMode.TwoWay,
                    RelativeSource =
                        new RelativeSource(RelativeSourceMode.FindAncestor, typeof (ThresholdSetterControl), 1)
                });
            thresholdLine.SetValue(ThresholdSetter.ScoreRatioProperty, new Binding("ThresholdLineRatio")
            {
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            });
            // OneTime means the setting is read once, when the binding resolves, so later
            // ThresholdLineSetting changes are not pushed into the setter.
            thresholdLine.SetValue(ThresholdSetter.ThresholdLineSettingProperty, new Binding("ThresholdLineSetting")
            {
                Mode = BindingMode.OneTime,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            });
            thresholdLine.SetValue(MarginProperty, new Binding("ThresholdLineMargins")
            {
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            });

            grid.AppendChild(thresholdLine);
            controlTemplate.VisualTree = grid;
            Template = controlTemplate;

            #endregion
        }

        public GraphRange RangeY
        {
            get { return (GraphRange) GetValue(RangeYProperty); }
            set { SetValue(RangeYProperty, value); }
        }

        /// <summary>
        /// Each new RangeY replaces the copy, discarding any range the setter had edited. NewValue
        /// is cast and cloned directly, so RangeY must hold a non-null GraphRange.
        /// </summary>
        private static void OnRangeYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            ((ThresholdSetterControl) d).SetValue(ThresholdRangeProperty, ((GraphRange) args.NewValue).Clone());
        }

        private GraphRange ThresholdRange
        {
            get { return (GraphRange)GetValue(ThresholdRangeProperty); }
            set { SetValue(ThresholdRangeProperty, value); }
        }
        
        public bool ThresholdLineVisible
        {
            get { return (bool)GetValue(ThresholdLineVisibleProperty); }
            set { SetValue(ThresholdLineVisibleProperty, value); }
        }

        public bool ThresholdLineEditable
        {
            get { return (bool)GetValue(ThresholdLineEditableProperty); }
            set { SetValue(ThresholdLineEditableProperty, value); }
        }

        public double ThresholdLineRatio
        {
            get { return (double)GetValue(ThresholdLineRatioProperty); }
            set { SetValue(ThresholdLineRatioProperty, value); }
        }

        /// <summary>
        /// Margin applied to the inner setter; it is protected, so only derived controls can shift
        /// the line's position.
        /// </summary>
        protected Thickness ThresholdLineMargins
        {
            get { return (Thickness)GetValue(ThresholdLineMarginsProperty); }
            set { SetValue(ThresholdLineMarginsProperty, value); }
        }

        public Tuple<GraphRange, double> ThresholdLineSetting
        {
            get { return (Tuple<GraphRange, double>)GetValue(ThresholdLineSettingProperty); }
            set { SetValue(ThresholdLineSettingProperty, value); }
        }
    }
}
