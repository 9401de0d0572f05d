/*
 * Implements a threshold control that converts between a score and the pixel height of a shadowed
 * region. Range gives the score bounds; RenderRatio gives the score per pixel, derived from the
 * control's height minus the grid splitter's; ScoreRatio is the chosen score; ShadowedHeight is
 * the matching height. Their change callbacks feed one another, so setting one recomputes the
 * others through RecalculateRatio. ThresholdLineSetting lets a caller set range and score
 * together. The text boxes accept only short decimal numbers, and their bindings push values to
 * the source on lost focus or through UpdateTextBoxCommand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using AGATHA_ResultViews.CommonEventArgs;
using AGATHA_ResultViews.Graph;
using AGATHA_Resources;
using AGATHA_Resources.Common;

namespace AGATHA_ResultViews.Thresholds
{
    /// <summary>
    /// Interaction logic for ThresholdSetter.xaml
    /// </summary>
    public partial class ThresholdSetter
    {
        #region Initalization

        /// <inheritdoc />
        public ThresholdSetter()
        {
            // InitializeComponent must run first because it creates ScoreRatioTextBox1 and
            // ScoreRatioTextBox2, which the pasting handlers below attach to.
            InitializeComponent();

            // The command is created per instance here because its dependency property defaults to
            // null, so without this line a binding to it would find no command.
            UpdateTextBoxCommand = new GenericCommand<object>(ExecuteUpdateTextBoxCommand);

            // Pasting does not raise PreviewTextInput, so each score text box gets PasteHandler to
            // apply the same text filter to pasted content.
            DataObject.AddPastingHandler(ScoreRatioTextBox1, PasteHandler);
            DataObject.AddPastingHandler(ScoreRatioTextBox2, PasteHandler);
        }

        #endregion

        #region ShadowedHeight Property

        /// <summary>
        /// The height of the shadowed region.
        /// </summary>
        public double ShadowedHeight
        {
            get { return (double)GetValue(ShadowedHeightProperty); }
            set { SetValue(ShadowedHeightProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="ShadowedHeight"/> property.
        /// </summary>
        public static readonly DependencyProperty ShadowedHeightProperty =
            DependencyProperty.Register("ShadowedHeight", typeof(double), typeof (ThresholdSetter),
                new FrameworkPropertyMetadata(0.0, OnShadowedHeightChanged));

        private static void OnShadowedHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ThresholdSetter sender = (ThresholdSetter)dependencyObject;
            double oldValue = (double)args.OldValue;
            double newValue = (double)args.NewValue;
            // Changes smaller than double.Epsilon count as no change, so setting the same height
            // again does not rerun the height-to-score conversion.
            if (Math.Abs(oldValue - newValue) < double.Epsilon)
            {
                return;
            }
            sender.OnShadowedHeightChanged(newValue);
        }

        /// <summary>
        /// Raised when the shadowed height is changed.
        /// </summary>
        public event EventHandler<HeightChangedEventArgs> ShadowedHeightChanged;

        private void OnShadowedHeightChanged(double newValue)
        {
            // Converts a height to a score. With RenderRatio 0.5, Range.Min 10 and a height of
            // 100, giveRatio is 0.5 * 100 + 10 = 60.
            double giveRatio = RenderRatio * newValue + Range.Min;
            ScoreRatio = Math.Min(giveRatio, Range.Max);
            // ScoreRatio is read back after its coerce callback, so this catches clamping at
            // either bound. For example, 60 against Range.Max 50 stores 50, and RecalculateRatio
            // sets the height to (50 - 10) / 0.5 = 80. That re-enters this method with 80, which
            // then matches and raises the event, so the shadow never extends past the range.
            if (Math.Abs(ScoreRatio - giveRatio) > double.Epsilon)
            {
                RecalculateRatio();
            }
            else
            {
                ShadowedHeightChanged?.Invoke(this, new HeightChangedEventArgs(ShadowedHeight));
            }
        }

        #endregion

        #region ScoreRatio Property

        /// <summary>
        /// The score ratio.
        /// </summary>
        public double ScoreRatio
        {
            get { return (double)GetValue(ScoreRatioProperty); }
            set { SetValue(ScoreRatioProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="ScoreRatio"/> property.
        /// </summary>
        public static readonly DependencyProperty ScoreRatioProperty =
            DependencyProperty.Register("ScoreRatio", typeof(double), typeof(ThresholdSetter),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                    OnScoreRatioChanged, OnScoreRatioCoerceValueCallback, false,
                    UpdateSourceTrigger.Explicit),
                IsValidScoreRatio);

        /// <summary>
        /// Runs after a ScoreRatio value has been coerced and stored. Because the property is
        /// registered with UpdateSourceTrigger.Explicit, the bound source only receives the value
        /// through explicit UpdateSource calls like the one at the end of this method.
        /// </summary>
        private static void OnScoreRatioChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ThresholdSetter sender = (ThresholdSetter)dependencyObject;

            sender.ScoreRatio = (double)args.NewValue;

            double oldValue = (double) args.OldValue;
            double newValue = (double) args.NewValue;
            // The shadow is recomputed only for real changes, but the source update below runs
            // either way.
            if (Math.Abs(oldValue - newValue) > double.Epsilon)
            {
                sender.OnScoreRatioChanged(newValue);
            }
            // GetBindingExpression yields null when ScoreRatio is not bound, and the
            // null-conditional then skips the update.
            sender.GetBindingExpression(args.Property)?.UpdateSource();
        }

        private void OnScoreRatioChanged(double newValue)
        {
            // A new score moves the shadow because ShadowedHeight is derived from the score.
            RecalculateRatio();
        }

        /// <summary>
        /// Clamps every incoming score into Range before it is stored. With Range 0 to 1, a value
        /// of 1.3 becomes 1 and -0.2 becomes 0, while values inside the range pass through
        /// unchanged.
        /// </summary>
        private static object OnScoreRatioCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            ThresholdSetter sender = (ThresholdSetter)dependencyObject;
            double value = (double)baseValue;
            GraphRange range = sender.Range;
            if (value <= range.Min)
            {
                value = range.Min;
            }
            else if (value >= range.Max)
            {
                value = range.Max;
            }
            sender.GetBindingExpression(ScoreRatioProperty)?.UpdateSource();
            return value;
        }

        #endregion

        #region RenderRatio Property

        /// <summary>
        /// The ratio that is multiplied by the shadowed height
        /// in order to obtain the value of the score ratio.
        /// </summary>
        public double RenderRatio
        {
            get { return (double)GetValue(RenderRatioProperty); }
            set { SetValue(RenderRatioProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="RenderRatio"/> property.
        /// </summary>
        public static readonly DependencyProperty RenderRatioProperty =
            DependencyProperty.Register("RenderRatio", typeof(double), typeof(ThresholdSetter),
                new PropertyMetadata(0.0, OnRenderRatioChanged));

        private static void OnRenderRatioChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ThresholdSetter sender = (ThresholdSetter)dependencyObject;
            double oldValue = (double) args.OldValue;
            double newValue = (double) args.NewValue;
            // A change of the per-pixel ratio below double.Epsilon is ignored.
            if (Math.Abs(oldValue - newValue) < double.Epsilon)
            {
                return;
            }
            sender.OnRenderRatioChanged(newValue);
        }

        private void OnRenderRatioChanged(double newValue)
        {
            RecalculateRatio();
        }

        /// <summary>
        /// Inverse of the height-to-score conversion: height = (ScoreRatio - Range.Min) /
        /// RenderRatio. With ScoreRatio 35, Range.Min 10 and RenderRatio 0.5, ShadowedHeight
        /// becomes 50, which re-enters OnShadowedHeightChanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecalculateRatio()
        {
            // A NaN ratio leaves ShadowedHeight as it was instead of writing NaN into it.
            if (double.IsNaN(RenderRatio))
            {
                return;
            }
            // A ratio within double.Epsilon of zero maps to height 0 instead of being divided by.
            ShadowedHeight = (Math.Abs(RenderRatio) < double.Epsilon) ? 0.0 : 
                (ScoreRatio - Range.Min) / RenderRatio;
        }

        /// <inheritdoc />
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // An element with no height yet gives no usable ratio, so nothing is derived until
            // layout supplies one.
            if (Math.Abs(ActualHeight) < double.Epsilon)
            {
                return;
            }

            GraphRange range = Range;
            double dividend = range.Length;
            // The splitter's own height is excluded from the usable height. With Range 0 to 100,
            // ActualHeight 210 and a splitter 10 high, RenderRatio is 100 / 200 = 0.5 score per
            // pixel. If GridSplitter is null, the subtraction yields null and the divisor falls
            // back to 0.0.
            double divisor = (ActualHeight - GridSplitter?.ActualHeight) ?? 0.0;
            // Assigning RenderRatio triggers OnRenderRatioChanged, which repositions the shadow
            // for the new size.
            RenderRatio = dividend / divisor;
        }

        #endregion

        #region Range Property

        /// <summary>
        /// The range of the score to be displayed when
        /// <see cref="ThresholdLineSetting"/> is null.
        /// </summary>
        public GraphRange Range
        {
            get { return (GraphRange) GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="Range"/> property.
        /// </summary>
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(GraphRange), typeof(ThresholdSetter),
                new FrameworkPropertyMetadata(GraphRange.Default, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    OnRangePropertyChanged));

        /// <summary>
        /// Reacts to a new range in three steps: it clamps the score into the range, rescales the
        /// pixel ratio, then recomputes the shadow.
        /// </summary>
        private static void OnRangePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ThresholdSetter sender = dependencyObject as ThresholdSetter;
            if (sender == null)
            {
                return;
            }

            // OnRangeChanged() always accompanies calling OnThresholdLineSettingChanged(), 
            // hence we will update both properties there when they are required to changed.
            GraphRange newRange = (GraphRange) args.NewValue;
            // A range with a NaN bound is ignored, leaving the score, ratio and height as they
            // were.
            if (double.IsNaN(newRange.Min) || double.IsNaN(newRange.Max))
            {
                return;
            }
            // Moving from Range 0 to 100 to Range 0 to 50 with ScoreRatio 80 stores 50. A score
            // already inside the new range leaves clampedRatio null, and nothing is written.
            double? clampedRatio = null;
            if (sender.ScoreRatio < newRange.Min)
            {
                clampedRatio = newRange.Min;
            }
            else if (sender.ScoreRatio > newRange.Max)
            {
                clampedRatio = newRange.Max;
            }
            if (clampedRatio != null && !double.IsNaN((double) clampedRatio))
            {
                // Writing through SetValue runs the same coerce and change callbacks as any other
                // ScoreRatio assignment.
                sender.SetValue(ScoreRatioProperty, clampedRatio);
            }

            // Without a laid-out height there is nothing to rescale; OnRenderSizeChanged derives
            // the ratio once the control gets its size.
            if (Math.Abs(sender.ActualHeight) < double.Epsilon)
            {
                return;
            }
            double dividend = newRange.Length;
            // Same range-length over usable-height formula as OnRenderSizeChanged.
            double divisor = (sender.ActualHeight - sender.GridSplitter?.ActualHeight) ?? 0.0;
            double denominator = dividend/divisor;
            sender.SetValue(RenderRatioProperty, denominator);
            // Called explicitly because the ratio callback fires only when the ratio changes.
            // Shifting the range from 0 to 100 to 50 to 150 keeps Length and RenderRatio the same,
            // yet Range.Min has moved, so the height must still be recomputed.
            sender.RecalculateRatio();
        }

        #endregion

        #region ThresholdLineSetting Property

        /// <summary>
        /// The setting of the threshold line. Two GraphRange clients may want
        /// to have a synchronized <see cref="ScoreRatio"/> and RenderRatio such that
        /// it doesn't visibly appear that they are referring to different ScoreRatio.
        /// </summary>
        public Tuple<GraphRange, double> ThresholdLineSetting
        {
            get { return (Tuple<GraphRange, double>)GetValue(ThresholdLineSettingProperty); }
            set { SetValue(ThresholdLineSettingProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="ThresholdLineSetting"/> property.
        /// </summary>
        public static readonly DependencyProperty ThresholdLineSettingProperty =
            DependencyProperty.Register("ThresholdLineSetting", typeof (Tuple<GraphRange, double>),
                typeof (ThresholdSetter), new PropertyMetadata(null, OnThresholdLineSettingChanged));

        /// <summary>
        /// A setting is applied only when it is non-null and either there was no previous setting
        /// or its score differs. A new setting that changes only the range while keeping the same
        /// score is ignored.
        /// </summary>
        private static void OnThresholdLineSettingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ThresholdSetter sender = (ThresholdSetter)dependencyObject;
            Tuple<GraphRange, double> oldValue = (Tuple<GraphRange, double>) args.OldValue;
            Tuple<GraphRange, double> newValue = (Tuple<GraphRange, double>) args.NewValue;
            if (newValue == null)
            {
                return;
            }
            if (oldValue == null ||
                Math.Abs(oldValue.Item2 - newValue.Item2) > double.Epsilon)
            {
                sender.OnThresholdLineSettingChanged(newValue);
            }
        }

        /// <summary>
        /// Range is assigned before ScoreRatio so that the coerce callback clamps the new score
        /// against the new range rather than the old one. A clone of the given range is what gets
        /// stored.
        /// </summary>
        private void OnThresholdLineSettingChanged(Tuple<GraphRange, double> newValue)
        {
            // This may trigger OnRangeChanged(), which only updates the ratio value.
            Range = newValue.Item1.Clone();
            ScoreRatio = newValue.Item2;
        }

        #endregion

        #region ThresholdLineEditable Property

        /// <summary>
        /// Gets or sets whether the threshold line can be editable.
        /// </summary>
        public bool ThresholdLineEditable
        {
            get { return (bool)GetValue(ThresholdLineEditableProperty); }
            set { SetValue(ThresholdLineEditableProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="ThresholdLineEditable"/> property.
        /// </summary>
        public static readonly DependencyProperty ThresholdLineEditableProperty =
            DependencyProperty.Register("ThresholdLineEditable", typeof (bool), typeof (ThresholdSetter),
                new PropertyMetadata(true));

        #endregion

        #region UpdateTextBoxCommand Property

        /// <summary>
        /// A command that triggers an update in a textbox object, whose name
        /// is given by the command parameter.
        /// </summary>
        public ICommand UpdateTextBoxCommand
        {
            get { return (ICommand)GetValue(UpdateTextBoxCommandProperty); }
            set { SetValue(UpdateTextBoxCommandProperty, value); }
        }

        /// <summary>
        /// Backing store for the <see cref="UpdateTextBoxCommand"/> property.
        /// </summary>
        public static readonly DependencyProperty UpdateTextBoxCommandProperty =
            DependencyProperty.Register("UpdateTextBoxCommand", typeof (ICommand), typeof (ThresholdSetter),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Pushes a text box's current Text to its binding source. The parameter must be the
        /// TextBox itself; any other object, a name string included, is ignored.
        /// </summary>
        private static void ExecuteUpdateTextBoxCommand(object parameter)
        {
            TextBox textBox = parameter as TextBox;
            if (textBox == null)
            {
                return;
            }
            // DO NOT DELETE BELOW LINE AS IT SHOULD BE DIRECT CALL TO AVOID AMBIGUITY 
            // OF TYPEINFERENCE ALERT
            var dependencyProperty = TextBox.TextProperty;
            BindingExpression bindingExpr = textBox.GetBindingExpression(dependencyProperty);
            // A text box without a Text binding yields null, and nothing happens.
            bindingExpr?.UpdateSource();
        }

        #endregion

        #region Textbox Data Validation

        /// <summary>
        /// Commits a score text box's text to its source when the box loses focus, the same step
        /// UpdateTextBoxCommand performs on demand.
        /// </summary>
        private void ScoreRatioTextBox_OnLostFocus(object sender, RoutedEventArgs args)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            BindingExpression bindingExpr = textBox.GetBindingExpression(TextBox.TextProperty);
            bindingExpr?.UpdateSource();
        }

        /// <summary>
        /// Built once per type with the decimal separator of the current UI culture, so a later
        /// culture change is not reflected. It accepts up to three digits, optionally followed by
        /// the separator and up to three more. With "." as the separator, "12.5", ".25", "12." and
        /// the empty string pass, while "1234" and "1.2345" fail.
        /// </summary>
        private static readonly Regex RegexIsTextAllowed =
                new Regex("^\\d{0,3}(" + Regex.Escape(CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator) + "\\d{0,3})?$");

        private static bool IsTextAllowed(string text)
        {
            return RegexIsTextAllowed.IsMatch(text);
        }

        /// <summary>
        /// Checks the text as it would read after the keystroke, not the typed character alone. For
        /// example, "5" typed at the end of "999" is rejected because "9995" has four digits before
        /// the separator.
        /// </summary>
        private void ThresholdTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs args)
        {
            TextBox textBox = (TextBox)sender;
            if (!IsTextAllowed(GetProposedText(textBox, args.Text)))
            {
                args.Handled = true;
            }
        }

        private void ThresholdTextBox_OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            TextBox textBox = (TextBox)sender;
            // A space keystroke does not reach PreviewTextInput, so it is checked here against the
            // same pattern.
            if (args.Key == Key.Space && !IsTextAllowed(GetProposedText(textBox, " ")))
            {
                args.Handled = true;
            }
        }

        private void ThresholdTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
        }

        /// <summary>
        /// Checks the pasted string on its own, not combined with the existing text. The paste is
        /// cancelled when the string fails the pattern or when the clipboard carries no string
        /// data.
        /// </summary>
        private static void PasteHandler(object sender, DataObjectPastingEventArgs args)
        {
            if (args.DataObject.GetDataPresent(typeof(String)))
            {
                String text = args.DataObject.GetData(typeof(String)) as String;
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
        /// Builds the text that a pending input would produce by first removing the selection, then
        /// inserting newText at CaretIndex. With text "12", the caret at 1 and no selection, typing
        /// "5" gives "152".
        /// </summary>
        private static string GetProposedText(TextBox textBox, string newText)
        {
            string text = textBox.Text;
            if (textBox.SelectionStart != -1)
            {
                text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            }
            text = text.Insert(textBox.CaretIndex, newText);
            return text;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Finds the named child TextBox through UserControlExtensions and pushes its Text binding
        /// to the source. It does nothing if no such child exists.
        /// </summary>
        private static void UpdateSource(DependencyObject thresholdSetter, string name)
        {
            FrameworkElement element = UserControlExtensions.GetChildFrameworkElement<TextBox>(thresholdSetter, name);
            if (element == null)
            {
                return;
            }
            BindingExpression bindingExpr = element.GetBindingExpression(TextBox.TextProperty);
            bindingExpr?.UpdateSource();
        }

        /// <summary>
        /// Validation callback for ScoreRatio: WPF rejects any value for which it returns false by
        /// throwing, which here means either infinity and NaN. double.Equals treats NaN as equal to
        /// NaN, so the last test does match it.
        /// </summary>
        private static bool IsValidScoreRatio(object value)
        {
            double d = (double) value;
            return !d.Equals(double.NegativeInfinity) && !d.Equals(double.PositiveInfinity) && !d.Equals(double.NaN);
        }

        #endregion

        #region Grid Splitter

        private void Thumb_OnDragStarted(object sender, DragStartedEventArgs args)
        {
        }

        private void Thumb_OnDragCompleted(object sender, DragCompletedEventArgs args)
        {
        }

        private void GridSplitter_OnSizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Keeps RenderRatio in step when the splitter's height changes, using the same
            // range-length over usable-height formula as OnRenderSizeChanged. Width-only changes
            // and a control with no height are ignored.
            if (ActualHeight > 0 && args.HeightChanged)
            {
                RenderRatio = Range.Length/(ActualHeight-GridSplitter.ActualHeight);
            }
        }

        #endregion
    }
}
