/*
 * Builds its own template in code: a DockPanel that holds one ThresholdSetter. The setter's
 * visibility, range, ratio, threshold setting and margin are bound back to this control's
 * dependency properties through FindAncestor. An incoming RangeY is passed through
 * GraphRange.Clone into the private ThresholdRange, and that, not RangeY itself, is what the
 * setter binds two-way. Only derived types can create the control, because the constructor is
 * protected, and only they can set the margins.
 */
using AGATHA_Resources.Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AGATHA_ResultViews.Common
{
    public class ThresholdSetterControl : Control
    {
        protected ThresholdSetterControl()
        {
            // Each binding looks up the visual tree from the ThresholdSetter to the nearest
            // ThresholdSetterControl, which is this control hosting the template.
            var thresholdLineVisibleBinding = new Binding()
            {
                Path = new PropertyPath(nameof(ThresholdLineVisible)),
                Converter = new BooleanToVisibilityConverter(),
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            };

            // The range binding targets the private ThresholdRange, so changes the setter writes
            // back stay on this control and never reach RangeY.
            var rangeBinding = new Binding
            {
                Path = new PropertyPath(nameof(ThresholdRange)),
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            };

            var scoreRatioBinding = new Binding
            {
                Path = new PropertyPath(nameof(ThresholdLineRatio)),
                Mode = BindingMode.TwoWay,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            };

            // OneTime means the setter receives only the value present when the binding first
            // resolves. Later changes to ThresholdLineSetting on this control do not reach it.
            var thresholdLineSettingBinding = new Binding
            {
                Path = new PropertyPath(nameof(ThresholdLineSetting)),
                Mode = BindingMode.OneTime,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
            };

			var thresholdLineMarginsBinding = new Binding
			{
				Path = new PropertyPath(nameof(ThresholdLineMargins)),
				Mode = BindingMode.TwoWay,
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ThresholdSetterControl), 1)
			};

			// The template is assembled with FrameworkElementFactory and assigned in the
			// constructor, so every instance carries it without any XAML style.
			var template = new ControlTemplate(typeof(Control));
            var framework = new FrameworkElementFactory(typeof(DockPanel));

            var setterElement = new FrameworkElementFactory(typeof(ThresholdSetter));
            setterElement.SetValue(VisibilityProperty, thresholdLineVisibleBinding);
            setterElement.SetValue(ThresholdSetter.RangeProperty, rangeBinding);
            setterElement.SetValue(ThresholdSetter.ScoreRatioProperty, scoreRatioBinding);
            setterElement.SetValue(ThresholdSetter.ThresholdLineSettingProperty, thresholdLineSettingBinding);
			setterElement.SetValue(MarginProperty, thresholdLineMarginsBinding);
            framework.AppendChild(setterElement);
            template.VisualTree = framework;
            Template = template;
        }

        /// <summary>
        /// A new RangeY triggers a re-render and refreshes ThresholdRange through the callback
        /// below.
        /// </summary>
        public static readonly DependencyProperty RangeYProperty = DependencyProperty.Register(
            nameof(RangeY),
            typeof(GraphRange),
            typeof(ThresholdSetterControl),
            new FrameworkPropertyMetadata(GraphRange.Empty, FrameworkPropertyMetadataOptions.AffectsRender, OnRangeYPropertyChanged));

        public GraphRange RangeY
        {
            get => (GraphRange)GetValue(RangeYProperty);
            set => SetValue(RangeYProperty, value);
        }

        /// <summary>
        /// The new range goes through GraphRange.Clone before it is stored in ThresholdRange, the
        /// property that the setter edits two-way.
        /// </summary>
        private static void OnRangeYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            ((ThresholdSetterControl)d).SetValue(ThresholdRangeProperty, ((GraphRange)args.NewValue).Clone());
        }

        /// <summary>
        /// The registration is private, so only this class reads or writes ThresholdRange. Its
        /// default is GraphRange.Empty.
        /// </summary>
        private static readonly DependencyProperty ThresholdRangeProperty = DependencyProperty.Register(
            nameof(ThresholdRange),
            typeof(GraphRange),
            typeof(ThresholdSetterControl),
            new PropertyMetadata(GraphRange.Empty));

        private GraphRange ThresholdRange
        {
            get => (GraphRange)GetValue(ThresholdRangeProperty);
            set => SetValue(ThresholdRangeProperty, value);
        }


        public static readonly DependencyProperty ThresholdLineVisibleProperty = DependencyProperty.Register(
            nameof(ThresholdLineVisible),
            typeof(bool),
            typeof(ThresholdSetterControl),
            new PropertyMetadata(false));

        public bool ThresholdLineVisible
        {
            get => (bool)GetValue(ThresholdLineVisibleProperty);
            set => SetValue(ThresholdLineVisibleProperty, value);
        }

        public static readonly DependencyProperty ThresholdLineRatioProperty = DependencyProperty.Register(
            nameof(ThresholdLineRatio),
            typeof(double),
            typeof(ThresholdSetterControl),
            new PropertyMetadata(default(double)));

        public double ThresholdLineRatio
        {
            get => (double)GetValue(ThresholdLineRatioProperty);
            set => SetValue(ThresholdLineRatioProperty, value);
        }
		
		/// <summary>
		/// The margin defaults to zero. Derived controls set it through the protected accessor, and
		/// the setter's margin is bound two-way to it.
		/// </summary>
		private static readonly DependencyProperty ThresholdLineMarginsProperty = DependencyProperty.Register(
			nameof(ThresholdLineMargins),
			typeof(Thickness),
			typeof(ThresholdSetterControl),
			new PropertyMetadata(new Thickness(0, 0, 0, 0)));

		protected Thickness ThresholdLineMargins
		{
			get => (Thickness)GetValue(ThresholdLineMarginsProperty);
			set => SetValue(ThresholdLineMarginsProperty, value);
		}

		/// <summary>
		/// The default is null until a value is set, typically by binding to
		/// ThresholdGraphTabVM.ThresholdLineSetting.
		/// </summary>
		public static readonly DependencyProperty ThresholdLineSettingProperty = DependencyProperty.Register(
            nameof(ThresholdLineSetting),
            typeof(Tuple<GraphRange, double>),
            typeof(ThresholdSetterControl),
            new PropertyMetadata(null));

        public Tuple<GraphRange, double> ThresholdLineSetting
        {
            get => (Tuple<GraphRange, double>)GetValue(ThresholdLineSettingProperty);
            set => SetValue(ThresholdLineSettingProperty, value);
        }
    }
}
