/*
 * Edits a low and a marginal (high) threshold through two text boxes. Each threshold is exposed as
 * a two-way dependency property that pushes to its source explicitly. Key, text and paste filters
 * keep the typed text to an 8x or 9x number with up to two decimals. When IsShowMessage is set,
 * coercion clamps each value against the other and the 80 to 99.99 range and reports the change
 * through the static DialogService. A change to either value pushes its own binding, then
 * re-pushes the other box's text binding so that the error indexer re-checks the order. The
 * indexer's messages use the wording CreateConcordanceDialog matches.
 */
using DataAccess.Services;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Resources;
using AGATHA_Resources.Common;
using Prism.Commands;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Interaction logic for ThresholdValuesControl.xaml
    /// </summary>
    public partial class ThresholdValuesControl : UserControl, IDataErrorInfo
    {
        public static readonly DependencyProperty IsShowColorProperty =
            DependencyProperty.Register("IsShowColor", typeof(bool),
                          typeof(ThresholdValuesControl),
                          new PropertyMetadata(false));
        /// <summary>
        /// The default colours are fully opaque red, yellow and green, built from the named
        /// colours' RGB channels.
        /// </summary>
        public static readonly DependencyProperty LowColorProperty =
            DependencyProperty.Register("LowColor", typeof(Color),
                          typeof(ThresholdValuesControl),
                          new PropertyMetadata(Color.FromArgb(255, Colors.Red.R, Colors.Red.G, Colors.Red.B)));
        public static readonly DependencyProperty MiddleColorProperty =
            DependencyProperty.Register("MiddleColor", typeof(Color),
                          typeof(ThresholdValuesControl),
                          new PropertyMetadata(Color.FromArgb(255, Colors.Yellow.R, Colors.Yellow.G, Colors.Yellow.B)));
        public static readonly DependencyProperty HighColorProperty =
            DependencyProperty.Register("HighColor", typeof(Color),
                          typeof(ThresholdValuesControl),
                          new PropertyMetadata(Color.FromArgb(255, Colors.Green.R, Colors.Green.G, Colors.Green.B)));

        /// <summary>
        /// Gates both the clamping and the message: while it is false, the coerce callbacks return
        /// the raw value, so only the error indexer flags values that are out of range or out of
        /// order.
        /// </summary>
        public static readonly DependencyProperty IsShowMessageProperty =
            DependencyProperty.Register("IsShowMessage", typeof(bool),
                          typeof(ThresholdValuesControl),
                          new PropertyMetadata(false));

        /// <summary>
        /// Defaults to 80 and binds two-way. Because the default UpdateSourceTrigger is Explicit,
        /// the changed callback has to push each value to the source itself. IsValidDouble accepts
        /// any value.
        /// </summary>
        public static readonly DependencyProperty LowThresholdProperty =
            DependencyProperty.Register(nameof(LowThreshold), typeof(double), typeof(ThresholdValuesControl),
                       new FrameworkPropertyMetadata(80d,
                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                                                           LowThresholdPropertyChangedCallback,
                                                           LowThresholdCoerceValueCallback,
                                                           false,
                                                           UpdateSourceTrigger.Explicit),
                       IsValidDouble);

        /// <summary>
        /// The default of 99.99 is also the upper clamp used by HighThresholdCoerceValueCallback.
        /// </summary>
        public static readonly DependencyProperty HighThresholdProperty =
           DependencyProperty.Register(nameof(HighThreshold), typeof(double), typeof(ThresholdValuesControl),
                      new FrameworkPropertyMetadata(99.99,
                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal,
                                                           HighThresholdPropertyChangedCallback,
                                                           HighThresholdCoerceValueCallback,
                                                           false,
                                                           UpdateSourceTrigger.Explicit),
                       IsValidDouble);

        /// <summary>
        /// Shared by every instance. While it is null, coercion still clamps but shows no message.
        /// </summary>
        public static IDialogService DialogService { get; set; }

        public bool IsShowColor
        {
            get { return (bool)GetValue(IsShowColorProperty); }
            set { SetValue(IsShowColorProperty, value); }
        }
        public Color LowColor
        {
            get { return (Color)GetValue(LowColorProperty); }
            set { SetValue(LowColorProperty, value); }
        }
        public Color MiddleColor
        {
            get { return (Color)GetValue(MiddleColorProperty); }
            set { SetValue(MiddleColorProperty, value); }
        }

        public Color HighColor
        {
            get { return (Color)GetValue(HighColorProperty); }
            set { SetValue(HighColorProperty, value); }
        }

        public bool IsShowMessage
        {
            get { return (bool)GetValue(IsShowMessageProperty); }
            set { SetValue(IsShowMessageProperty, value); }
        }

        public double LowThreshold
        {
            get { return (double)GetValue(LowThresholdProperty); }
            set
            {
                SetValue(LowThresholdProperty, value);
            }
        }

        /// <summary>
        /// The new value is pushed to the bound source, which is needed because the trigger is
        /// Explicit. The High box's text binding is then re-pushed so that its order check runs
        /// against the new low value.
        /// </summary>
        private static void LowThresholdPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var thresholdValuesControl = (ThresholdValuesControl)dependencyObject;
            thresholdValuesControl.LowThreshold = (double)args.NewValue;
            thresholdValuesControl.GetBindingExpression (args.Property)?.UpdateSource();

            UpdateSource(thresholdValuesControl, nameof (HighThresholdTextBox));
            thresholdValuesControl.LowThresholdPropertyChanged ((double)args.OldValue, (double)args.NewValue);
        }

        private void LowThresholdPropertyChanged(double oldValue, double newValue)
        {

        }

        /// <summary>
        /// Clamps only against values already held, so coercion depends on the order the two
        /// properties are set in. For example, with a high of 90, a proposed 95 becomes 89.9, and
        /// with a high of 95, a proposed 75 becomes 80.
        /// </summary>
        private static object LowThresholdCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            var thresholdValuesControl = (ThresholdValuesControl)dependencyObject;
            var val = (double)baseValue;
            var highThreshold = thresholdValuesControl.HighThreshold;
            var isChanged = false;
            // The high check runs before the floor check. With a high of 80 and a proposed 85, the
            // result is 79.9, which is below the floor.
            if (highThreshold <= val)
            {
                val = Math.Round(highThreshold - 0.1, 1);
                isChanged = true;
            }
            else if (val < 80d)
            {
                val = 80d;
                isChanged = true;

            }
            if (isChanged && thresholdValuesControl.IsShowMessage)
            {
                // The floor wording is chosen from the proposed value, while any value above 80
                // gets the ordering wording with the clamped result.
                string message = (double)baseValue <= 80d
                    ? $"Low Threshold value ({(double)baseValue:F2}) needs to be equal to or more than (80.00). Therefore it will be fixed to (80.00)."
                    : $"Low Threshold value ({(double)baseValue:F2}) needs to be less than Marginal Threshold value ({highThreshold:F2}). Therefore it will be fixed to ({val:F2}).";
                const string messageHeader = "Threshold values";
                DialogService?.ShowMessage(message, messageHeader, DialogButtons.OK, true);
            }
            return thresholdValuesControl.IsShowMessage? val : (double)baseValue;
        }

        public double HighThreshold
        {
            get { return (double)GetValue(HighThresholdProperty); }
            set
            {
                SetValue(HighThresholdProperty, value);
            }
        }

        /// <summary>
        /// Mirror of the low callback: the value is pushed, then the Low box's text binding is
        /// re-pushed so its order check sees the new high.
        /// </summary>
        private static void HighThresholdPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            ThresholdValuesControl thresholdValuesControl = (ThresholdValuesControl)dependencyObject;
            thresholdValuesControl.HighThreshold = (double)args.NewValue;
            thresholdValuesControl.GetBindingExpression(args.Property)?.UpdateSource();

            UpdateSource(thresholdValuesControl, nameof(LowThresholdTextBox));
            thresholdValuesControl.HighThresholdPropertyChanged((double)args.OldValue, (double)args.NewValue);
        }

        private void HighThresholdPropertyChanged(double oldValue, double newValue)
        {
        }

        /// <summary>
        /// For example, with a low of 85, a proposed 84 becomes 85.1, and a proposed 120 becomes
        /// 99.99.
        /// </summary>
        private static object HighThresholdCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            var thresholdValuesControl = (ThresholdValuesControl)dependencyObject;
            var lowThreshold = thresholdValuesControl.LowThreshold;
            var val = (double)baseValue;
            var isChanged = false;
            if (val <= lowThreshold)
            {
                val = Math.Round(lowThreshold + 0.1, 1);
                isChanged = true;
            }
            else if (val > 99.99)
            {
                val = 99.99;
                isChanged = true;
            }
            if (isChanged && thresholdValuesControl.IsShowMessage)
            {
                string message = $"Marginal Threshold value ({(double)baseValue:F2}) needs to be more than Low Threshold value ({lowThreshold:F2}). Therefore it will be fixed to ({val:F2}).";
                const string messageHeader = "Threshold values";
                DialogService?.ShowMessage(message, messageHeader, DialogButtons.OK, true);
            }
            return thresholdValuesControl.IsShowMessage ? val : (double)baseValue;
        }

        /// <summary>
        /// Accepts every value, including NaN and infinities, so range enforcement is left to
        /// coercion and to the error indexer.
        /// </summary>
        private static bool IsValidDouble(object value)
        {
            return true;
        }

        /// <summary>
        /// True only for finite values from 80 up to but not including 100. Double.Equals treats
        /// NaN as equal to NaN, so the NaN test does catch it.
        /// </summary>
        private static bool IsValidThreshold(object value)
        {
            var val = (double)value;
            return !val.Equals(double.NegativeInfinity)
                   && !val.Equals(double.PositiveInfinity)
                   && !val.Equals(double.NaN) 
                   && (val >= 80d) 
                   && (val < 100f);
        }

        /// <summary>
        /// Accepts a first digit of 8 or 9, an optional second digit, and an optional decimal
        /// separator with up to two digits. For example, "8", "85", "85." and "85.25" pass, while
        /// "100" and "7" fail. The pattern is built once, with the separator of the culture active
        /// when the type is first used.
        /// </summary>
        private static readonly Regex RegexIsTextAllowed = new Regex($@"^[8-9]\d?({Prefix}\d{{0,2}})?$");
        /// <summary>
        /// Same pattern, but it requires both integer digits.
        /// </summary>
        private static readonly Regex RegexIsTextCompleted = new Regex($@"^[8-9]\d({Prefix}\d{{0,2}})?$");
        /// <summary>
        /// Escapes each regex metacharacter in the culture's decimal separator by placing a
        /// backslash before it. The loop runs backwards so that inserting a backslash does not
        /// shift the characters still to be checked. For example, "." becomes "\." and "," stays
        /// ",".
        /// </summary>
        static string Prefix 
        {
            get
            {
                var numberFormatInfo = CultureInfo.CurrentUICulture.NumberFormat;
                string strNumberDecimalSeparator = numberFormatInfo.NumberDecimalSeparator;
                const string strSpecSymbol = @".$^{[(|)*+?\";
                string strNumberDecimalSeparatorNew = strNumberDecimalSeparator;
                for (int i = strNumberDecimalSeparator.Length - 1; i >= 0; i--)
                {
                    if (strSpecSymbol.Contains(strNumberDecimalSeparator[i])) 
                        strNumberDecimalSeparatorNew = strNumberDecimalSeparatorNew.Insert(i, @"\");
                }
                return strNumberDecimalSeparatorNew;
            }
        }
        private static bool IsTextAllowed(string text)
        {
            return RegexIsTextAllowed.IsMatch(text);
        }
        private static bool IsTextCompleted(string text)
        {
            return RegexIsTextCompleted.IsMatch(text);
        }

        /// <summary>
        /// Checks the text as it would look after the input is applied, not just the typed
        /// characters.
        /// </summary>
        private void ThresholdTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsTextAllowed(GetProposedText((TextBox)sender, e.Text)))
            {
                e.Handled = true;
                return;
            }
        }

        private void ThresholdTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The allowed pattern contains no space, so a space keypress is always swallowed.
            if (e.Key == Key.Space)
            {
                if (!IsTextAllowed(GetProposedText((TextBox)sender, " ")))
                {
                    e.Handled = true;
                }
            }
            // Blocks a deletion whose result does not parse as a number. For example, removing the
            // only character of "8" would leave "", so the box cannot be emptied by keys.
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                if (!double.TryParse(GetProposedText((TextBox)sender, e.Key == Key.Back ? -1 : 0), NumberStyles.Float,
                    CultureInfo.CurrentCulture.NumberFormat, out _))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// If the box is empty when focus leaves, it is refilled with the current property value to
        /// two decimals, chosen by whether the box's name starts with "High" or "Low".
        /// </summary>
        private void ThresholdTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!(sender is TextBox textBox)) return;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                if (textBox.Name.StartsWith("High"))
                {
                    textBox.Text = HighThreshold.ToString("F2");
                    return;
                }

                if (textBox.Name.StartsWith("Low"))
                {
                    textBox.Text = LowThreshold.ToString("F2");
                }
            }
        }

        /// <summary>
        /// Checks the pasted string on its own, not merged with the existing text; any paste that
        /// is not a string is cancelled.
        /// </summary>
        private void PasteHandler(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                if (!IsTextAllowed(e.DataObject.GetData(typeof(string)) as string))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// For example, with "85.5", the last "5" selected (start 3, length 1) and the caret at 3,
        /// typing "7" gives "85.7".
        /// </summary>
        private static string GetProposedText(TextBox textBox, string newText)
        {
            var text = textBox.Text;

            if (textBox.SelectionStart != -1)
            {
                text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            }

            text = text.Insert(textBox.CaretIndex, newText);

            return text;
        }

        /// <summary>
        /// A direction of -1 removes the character before the caret, as Backspace does, and 0
        /// removes the character at the caret, as Delete does. A non-empty selection is removed
        /// instead. For example, "85.5" with the caret at 2 and Backspace gives "8.5".
        /// </summary>
        private static string GetProposedText(TextBox textBox, int direction)
        {
            var text = textBox.Text;

            if (textBox.SelectionStart != -1 && textBox.SelectionLength != 0)
            {
                text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);
                return text;

            }
            if (direction == -1 && textBox.CaretIndex > 0 || direction == 0 && textBox.CaretIndex < text.Length)
            {
                text = text.Remove(textBox.CaretIndex + direction, 1);
            }
            return text;
        }
        /// <summary>
        /// Finds the named TextBox inside the control and pushes its Text binding. When
        /// updateOnlyOnErrors is true, the push happens only while that box has validation errors.
        /// </summary>
        private static void UpdateSource(DependencyObject thresholdValuesControl, string name, bool updateOnlyOnErrors = false)
        {
            var textBox = thresholdValuesControl.GetChildFrameworkElement<TextBox>(name);
            if (textBox == null) return;
            if (updateOnlyOnErrors && !textBox.GetValidationErrors().Any()) return;
            textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }

        public ICommand UpdateTextBoxCommand
        {
            get { return (ICommand)GetValue(UpdateTextBoxCommandProperty); }
            set { SetValue(UpdateTextBoxCommandProperty, value); }
        }

        public ThresholdValuesControl()
        {
            InitializeComponent();

            // Pasting goes through PasteHandler, because pasted text does not pass through the
            // text-input check.
            DataObject.AddPastingHandler(HighThresholdTextBox, PasteHandler);
            DataObject.AddPastingHandler(LowThresholdTextBox, PasteHandler);
        }

        /// <summary>
        /// The default command lives in the metadata, so all instances share one command object
        /// unless it is set per control.
        /// </summary>
        public static readonly DependencyProperty UpdateTextBoxCommandProperty =
            DependencyProperty.Register(nameof(UpdateTextBoxCommand), typeof(ICommand), typeof(ThresholdValuesControl),
                new FrameworkPropertyMetadata(new GenericCommand<object>(ExecuteUpdateTextBoxCommand)));

        /// <summary>
        /// Does nothing unless the parameter is a TextBox; otherwise it pushes that box's Text
        /// binding to its source.
        /// </summary>
        private static void ExecuteUpdateTextBoxCommand(object parameter)
        {
            if (!(parameter is TextBox textBox)) return;
            var dp = TextBox.TextProperty;
            textBox.GetBindingExpression(dp)?.UpdateSource();
        }

        #region Implementation of IDataErrorInfo

        /// <summary>
        /// Checks the range first. An ordering message appears only when both values are in range,
        /// and it uses the wording CreateConcordanceDialog matches, so the dialog can merge the
        /// mirrored pair.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case nameof(LowThreshold):
                        if (LowThreshold < 80d)
                        {
                            result = "Low Threshold value needs to be equal to or more than (80.00).";
                        }
                        else if (LowThreshold >= 100d)
                        {
                            result = "Low Threshold value needs to be less than (100.00).";
                        }
                        else if (!IsValidThreshold(HighThreshold))
                        {
                            // While the high value is out of range, the low value reports an empty
                            // string instead of an ordering message, so the order is reported only
                            // once both values are in range.
                            result = string.Empty;
                        }
                        else if (IsValidThreshold(LowThreshold) && LowThreshold >= HighThreshold)
                        {
                            result =
                                $"Low Threshold value ({LowThreshold:F2}) needs to be less than Marginal Threshold value ({HighThreshold:F2}).";
                        }
                        break;
                    case nameof(HighThreshold):
                        if (HighThreshold < 80d)
                        {
                            // A high value below 80 with a valid low is always below the low, so
                            // the ordering wording is used; without a valid low, only the floor is
                            // named.
                            if (!IsValidThreshold(LowThreshold))
                            {
                                result = "Marginal Threshold value needs to be more than (80.00).";
                            }
                            else
                            {
                                result =
                                    $"Marginal Threshold value ({HighThreshold:F2}) needs to be more than Low Threshold value ({LowThreshold:F2}).";
                            }
                        }
                        else if (HighThreshold >= 100d)
                        {
                            result = "Marginal Threshold value needs to be less than (100.00).";
                        }
                        else if (!IsValidThreshold(LowThreshold))
                        {
                            result = string.Empty;
                        }
                        else if (IsValidThreshold(LowThreshold) && LowThreshold >= HighThreshold)
                        {
                            result =
                                $"Marginal Threshold value ({HighThreshold:F2}) needs to be more than Low Threshold value ({LowThreshold:F2}).";
                        }
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// No object-level error is reported; all messages come from the per-property indexer.
        /// </summary>
        public string Error => string.Empty; 
        #endregion
    }
}
