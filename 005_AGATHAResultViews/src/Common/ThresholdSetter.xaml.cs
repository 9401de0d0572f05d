/*
 * Lets the user set a threshold score inside a range, either by dragging a shaded area or by
 * typing into two text boxes. Two values describe the same threshold: ScoreRatio, in range units,
 * and ShadowedHeight, in layout units. RenderRatio links them and equals the range length divided
 * by the control height minus the grid splitter height. RecalculateRatio maps score to height, and
 * the ShadowedHeight change handler maps height back to a clamped score. Resizes, range changes
 * and ThresholdLineSetting updates all feed back through RenderRatio and RecalculateRatio. Typed
 * and pasted text is filtered by a regex built from the current UI culture's decimal separator.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_Resources.Common;

namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// ThresholdSetter.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ThresholdSetter : UserControl
    {
        #region Constructors

        public ThresholdSetter()
        {
            InitializeComponent();
            // The command takes the text box as its parameter and pushes that box's Text binding
            // to its source.
            UpdateTextBoxCommand = new GenericCommand<object>(ExecuteUpdateTextBoxCommand, null, true);

            // Validate paste although the text is restricted in XAML
            DataObject.AddPastingHandler(ScoreRatioTextBox1, PasteHandler);
            // The XAML filters typed characters, but pasting skips PreviewTextInput, so pasted
            // text is checked separately.
            DataObject.AddPastingHandler(ScoreRatioTextBox2, PasteHandler);
        }

        #endregion

        #region Dependency Properties

        #region ShadowedHeight

        /// <summary>
        /// Height of the shaded area; RecalculateRatio writes it from the score, and user dragging
        /// writes it directly.
        /// </summary>
        public static readonly DependencyProperty ShadowedHeightProperty = DependencyProperty.Register(
                "ShadowedHeight",
                typeof(double),
                typeof(ThresholdSetter),
                new FrameworkPropertyMetadata(
                    0.0,
                    OnShadowedHeightChanged));

        public double ShadowedHeight
        {
            get { return (double)GetValue(ShadowedHeightProperty); }
            set { SetValue(ShadowedHeightProperty, value); }
        }

        private static void OnShadowedHeightChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var thresholdSetter = (ThresholdSetter)dependencyObject;
            double oldValue = (double)args.OldValue;
            double newValue = (double)args.NewValue;

            // Ignores changes too small to matter, which stops loops when RecalculateRatio writes
            // back an equal height.
            if (Math.Abs(oldValue - newValue) < double.Epsilon)
            {
                return;
            }

            thresholdSetter.OnShadowedHeightChanged(newValue);
        }

        /// <summary>
        /// Occurs when the height of the shade has been changed by a user action.
        /// </summary>
        /// <remarks>
        /// It does not occur when the value of the <c>ShadowedHeight</c> changes because the value of the <c>ScoreRatio</c> changes.
        /// </remarks>
        public event EventHandler<HeightChangedEventArgs> ShadowedHeightChanged;

        /// <summary>
        /// Converts height back into a score. For example, with range 0..100 and usable height 200,
        /// RenderRatio is 0.5, so a height of 120 gives 60. A height of 250 gives 125, which is
        /// clamped to 100. The local named oldValue holds that unclamped score.
        /// </summary>
        private void OnShadowedHeightChanged(double newValue)
        {
            var oldValue = RenderRatio * newValue + Range.Min;
            ScoreRatio = Math.Min(oldValue, Range.Max);

            // If clamping changed the score, the shade is snapped back to the clamped score's
            // height and no event is raised. Otherwise the user's height stands and listeners are
            // told.
            if (Math.Abs(ScoreRatio - oldValue) > double.Epsilon)
            {
                RecalculateRatio();
            }
            else
            {
                ShadowedHeightChanged?.Invoke(this, new HeightChangedEventArgs(ShadowedHeight));
            }
        }

        #endregion

        #region ScaleRatio

        /// <summary>
        /// The property binds two-way by default, but its source trigger is Explicit, so the bound
        /// source receives a value only when the change callback calls UpdateSource. The validation
        /// callback rejects infinities and NaN, and the coerce callback clamps the value into
        /// Range.
        /// </summary>
        public static readonly DependencyProperty ScoreRatioProperty = DependencyProperty.Register(
                "ScoreRatio",
                typeof(double),
                typeof(ThresholdSetter),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    OnScoreRatioChanged,
                    OnScoreRatioCoerceValueCallback,
                    false,
                    UpdateSourceTrigger.Explicit),
                IsValidScoreRatio);

        public double ScoreRatio
        {
            get { return (double)GetValue(ScoreRatioProperty); }
            set { SetValue(ScoreRatioProperty, value); }
        }

        private static void OnScoreRatioChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var thresholdSetter = (ThresholdSetter)dependencyObject;
            thresholdSetter.ScoreRatio = (double)args.NewValue;

            var oldValue = (double)args.OldValue;
            var newValue = (double)args.NewValue;

            // The shade is recomputed only for a real change.
            if (Math.Abs(oldValue - newValue) > double.Epsilon)
            {
                thresholdSetter.OnScoreRatioChanged(newValue);
            }

            // Because the trigger is Explicit, this is where the bound source gets the new value.
            // It runs on every change callback, including ones within epsilon.
            var bindingExpression = thresholdSetter.GetBindingExpression(args.Property);
            bindingExpression?.UpdateSource();
        }

        private void OnScoreRatioChanged(double newValue)
        {
            RecalculateRatio();
        }

        /// <summary>
        /// Clamps to the current Range. For example, with range 0..1, 1.4 becomes 1 and -0.2
        /// becomes 0.
        /// </summary>
        private static object OnScoreRatioCoerceValueCallback(
            DependencyObject dependencyObject,
            object baseValue)
        {
            var thresholdSetter = (ThresholdSetter)dependencyObject;
            double scoreRatio = (double)baseValue;
            GraphRange range = thresholdSetter.Range;

            if (scoreRatio <= range.Min)
            {
                scoreRatio = range.Min;
            }
            else if (scoreRatio >= range.Max)
            {
                scoreRatio = range.Max;
            }

            return scoreRatio;
        }

        #endregion

        #region RenderRatio

        /// <summary>
        /// Range units per unit of height. At the default 0, RecalculateRatio sets the height to 0
        /// instead of dividing.
        /// </summary>
        public static readonly DependencyProperty RenderRatioProperty = DependencyProperty.Register(
                "RenderRatio",
                typeof(double),
                typeof(ThresholdSetter),
                new PropertyMetadata(
                    0.0,
                    OnRenderRatioChanged));

        public double RenderRatio
        {
            get => (double)GetValue(RenderRatioProperty);
            set => SetValue(RenderRatioProperty, value);
        }

        private static void OnRenderRatioChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var thresholdSetter = (ThresholdSetter)dependencyObject;
            double oldValue = (double)args.OldValue;
            double newValue = (double)args.NewValue;

            if (Math.Abs(oldValue - newValue) < double.Epsilon)
            {
                return;
            }

            thresholdSetter.OnRenderRatioChanged(newValue);
        }

        private void OnRenderRatioChanged(double newValue)
        {
            RecalculateRatio();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Before layout gives the control a height there is no meaningful divisor, so nothing
            // is updated.
            if (Math.Abs(ActualHeight) < double.Epsilon)
            {
                return;
            }

            GraphRange range = Range;
            double rangeLength = range.Length;
            // If GridSplitter is null, the lifted subtraction yields null and the divisor below
            // falls back to 0.
            double? displayHeight = ActualHeight - GridSplitter?.ActualHeight;
            // For example, a range length of 100, control height 230 and splitter height 30 give
            // 100 / 200 = 0.5.
            double newRatio = rangeLength / (displayHeight ?? 0);

            RenderRatio = newRatio;
        }
        #endregion

        #region ScaleRange

        /// <summary>
        /// A new range changes the layout of this control and its parent.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
                "Range",
                typeof(GraphRange),
                typeof(ThresholdSetter),
                new FrameworkPropertyMetadata(
                    GraphRange.Default,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    OnRangePropertyChanged));

        public GraphRange Range
        {
            get { return (GraphRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        private static void OnRangePropertyChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var thresholdSetter = (ThresholdSetter)dependencyObject;

            if (thresholdSetter == null)
            {
                return;
            }

            var range = (GraphRange)args.NewValue;

            // A range with a NaN bound leaves the score, ratio and shade untouched.
            if (double.IsNaN(range.Min) || double.IsNaN(range.Max))
            {
                return;
            }

            double? coercedScoreRatio = null;

            // Pulls the current score inside the new range. For example, a score of 80 with a new
            // range of 0..50 becomes 50. A score already inside is left unchanged.
            if (thresholdSetter.ScoreRatio < range.Min)
            {
                coercedScoreRatio = range.Min;
            }
            else if (thresholdSetter.ScoreRatio > range.Max)
            {
                coercedScoreRatio = range.Max;
            }

            if (coercedScoreRatio != null && !double.IsNaN((double)coercedScoreRatio))
            {
                thresholdSetter.SetValue(ScoreRatioProperty, coercedScoreRatio);
            }

            // The render ratio can only be derived once the control has a height.
            if (Math.Abs(thresholdSetter.ActualHeight) < double.Epsilon)
            {
                return;
            }

            var rangeLength = range.Length;
            double? height = thresholdSetter.ActualHeight - thresholdSetter.GridSplitter?.ActualHeight;
            double ratio = rangeLength / (height ?? 0);
            thresholdSetter.SetValue(RenderRatioProperty, ratio);
            // Called explicitly because RenderRatio may not change when the length stays the same,
            // yet a shifted Min still moves the shade. For example, going from 0..100 to 50..150
            // keeps the length but moves the baseline.
            thresholdSetter.RecalculateRatio();
        }

        #endregion

        #region ThresholdLineSetting

        /// <summary>
        /// Carries a range and a score as one value, so a caller can set both together.
        /// </summary>
        public static readonly DependencyProperty ThresholdLineSettingProperty = DependencyProperty.Register("ThresholdLineSetting",
            typeof(Tuple<GraphRange, double>),
            typeof(ThresholdSetter),
            new PropertyMetadata(default(Tuple<GraphRange, double>),
                OnThresholdLineSettingChanged));

        public Tuple<GraphRange, double> ThresholdLineSetting
        {
            get { return (Tuple<GraphRange, double>)GetValue(ThresholdLineSettingProperty); }
            set { SetValue(ThresholdLineSettingProperty, value); }
        }

        private static void OnThresholdLineSettingChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var thresholdSetter = (ThresholdSetter)dependencyObject;
            var oldValue = (Tuple<GraphRange, double>)args.OldValue;
            var newValue = (Tuple<GraphRange, double>)args.NewValue;

            if (newValue == null)
            {
                return;
            }

            // Applied only when the score part differs or no value existed before. A new tuple
            // that changes only the range, with the same score, is ignored.
            if (oldValue == null || Math.Abs(oldValue.Item2 - newValue.Item2) > double.Epsilon)
            {
                thresholdSetter.OnThresholdLineSettingChanged(newValue);
            }
        }

        private void OnThresholdLineSettingChanged(Tuple<GraphRange, double> newValue)
        {
            // Range is set first, so the coerce callback clamps the score against the new range
            // instead of the old one.
            Range = newValue.Item1.Clone();
            ScoreRatio = newValue.Item2;
        }

        #endregion

        #region UpdateTextBoxCommand

        public static readonly DependencyProperty UpdateTextBoxCommandProperty = DependencyProperty.Register(
                "UpdateTextBoxCommand",
                typeof(ICommand),
                typeof(ThresholdSetter),
                new FrameworkPropertyMetadata(null));

        public ICommand UpdateTextBoxCommand
        {
            get => (ICommand)GetValue(UpdateTextBoxCommandProperty);
            set => SetValue(UpdateTextBoxCommandProperty, value);
        }

        /// <summary>
        /// Any parameter that is not a TextBox is ignored.
        /// </summary>
        private static void ExecuteUpdateTextBoxCommand(object parameter)
        {
            var textBox = parameter as TextBox;

            if (textBox == null)
            {
                return;
            }

            var textProperty = TextBox.TextProperty;
            var bindingExpression = BindingOperations.GetBindingExpression(textBox, textProperty);
            bindingExpression?.UpdateSource();
        }
        #endregion

        #endregion

        #region Text Input Filtering

        /// <summary>
        /// Leaving a text box commits its text to the bound source.
        /// </summary>
        private void ScoreRatioTextBox_OnLostFocus(object sender, RoutedEventArgs args)
        {
            var textBox = sender as TextBox;

            if (textBox == null)
            {
                return;
            }

            var textProperty = TextBox.TextProperty;
            var bindingExpression = BindingOperations.GetBindingExpression(textBox, textProperty);
            bindingExpression?.UpdateSource();
        }

        // It's using a Regular expression based on the current UI culture of the system.
        private static readonly System.Text.RegularExpressions.Regex RegexIsTextAllowed =
            new System.Text.RegularExpressions.Regex("^\\d{0,3}(" + DecimalSeparatorRegex + "\\d{0,3})?$");

        /// <summary>
        /// Returns the culture's decimal separator with regex metacharacters escaped. For example,
        /// "." becomes "\." while "," is unchanged. The loop runs from the end so that each
        /// inserted backslash does not shift the characters still to be checked. The regex field
        /// reads this once at type initialization, so later culture changes are not picked up.
        /// </summary>
        private static string DecimalSeparatorRegex
        {
            get
            {
                string separator = CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
                string escapedSeparator = separator;

                for (int index = separator.Length - 1; index >= 0; index--)
                {
                    if (".$^{[(|)*+?\\".Contains(separator[index]))
                    {
                        escapedSeparator = escapedSeparator.Insert(index, "\\");
                    }
                }

                return escapedSeparator;
            }
        }

        /// <summary>
        /// The pattern allows up to three digits, then optionally the separator and up to three
        /// more digits. So "12.5" and the empty string pass, while "1234" and "1.2345" fail.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            return RegexIsTextAllowed.IsMatch(text);
        }

        /// <summary>
        /// Tests the text as it would look after the input is applied, not just the typed
        /// characters.
        /// </summary>
        private void ThresholdTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs args)
        {
            if (!IsTextAllowed(GetProposedText((TextBox)sender, args.Text)))
            {
                args.Handled = true;
            }
        }

        private void ThresholdTextBox_OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            // A space does not raise PreviewTextInput in a TextBox, so it has to be checked on key
            // down.
            if (args.Key == Key.Space && !IsTextAllowed(GetProposedText((TextBox)sender, " ")))
            {
                args.Handled = true;
            }
        }

        private void ThresholdTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
        }

        /// <summary>
        /// Non-string data is always rejected. A pasted string is checked on its own, not merged
        /// with the existing text.
        /// </summary>
        private static void PasteHandler(object sender, DataObjectPastingEventArgs args)
        {
            if (args.DataObject.GetDataPresent(typeof(string)))
            {
                var text = args.DataObject.GetData(typeof(string)) as string;

                if (!IsTextAllowed(text))
                {
                    args.CancelCommand();
                }
            }
            else
            {
                args.CancelCommand();
            }
        }

        /// <summary>
        /// Builds the text as it would read after replacing the selection. For example, with text
        /// "12.3", selection start 1, length 2 and caret 1, typing "9" removes "2." to give "13",
        /// then inserts "9" to give "193".
        /// </summary>
        private static string GetProposedText(TextBox textBox, string newText)
        {
            string proposedText = textBox.Text;

            if (textBox.SelectionStart != -1)
            {
                proposedText = proposedText.Remove(textBox.SelectionStart, textBox.SelectionLength);
            }

            proposedText = proposedText.Insert(textBox.CaretIndex, newText);
            return proposedText;
        }

        #endregion

        #region Private Method

        private static void UpdateSource(DependencyObject thresholdSetter, string name)
        {
            // Looks up a child TextBox by name and returns early if none is found.
            var textBox = thresholdSetter.GetChildFrameworkElement<TextBox>(name);

            if (textBox == null)
            {
                return;
            }

            var bindingExpression = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
            bindingExpression?.UpdateSource();
        }
        #endregion

        #region Validation Methods

        private static bool IsValidScoreRatio(object value)
        {
            var ratio = (double)value;
            // Double.Equals treats NaN as equal to NaN, so NaN is rejected along with both
            // infinities.
            return !ratio.Equals(double.NegativeInfinity) && !ratio.Equals(double.PositiveInfinity) && !ratio.Equals(double.NaN);
        }

        #endregion

        private void Thumb_OnDragStarted(object sender, DragStartedEventArgs args)
        {
        }

        private void Thumb_OnDragCompleted(object sender, DragCompletedEventArgs args)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecalculateRatio()
        {
            if (double.IsNaN(RenderRatio))
            {
                return;
            }

            // Maps the score to a height. For example, with range 20..120 and ratio 0.5, a score
            // of 70 gives (70 - 20) / 0.5 = 100. A ratio of zero gives height 0, and a NaN ratio
            // leaves the height unchanged.
            ShadowedHeight = Math.Abs(RenderRatio) < double.Epsilon ? 0 : (ScoreRatio - Range.Min) / RenderRatio;
        }

        #region GridSplittier
        private void GridSplitter_OnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Recomputes the ratio only when the control has been laid out and the splitter's
            // height actually changed.
            if (ActualHeight > 0 && args.HeightChanged)
            {
                RenderRatio = Range.Length / (ActualHeight - GridSplitter.ActualHeight);
            }
        }
        #endregion
    }
}
