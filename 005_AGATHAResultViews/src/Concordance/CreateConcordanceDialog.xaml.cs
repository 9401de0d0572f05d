/*
 * Holds the options for creating a concordance view: the constructor wraps the signature-SNP flag
 * and the settings in a CreateConcordanceDialogViewModel, the browse button fills in the reference
 * file, and the host asks for a size and then calls Validate. Validate first applies rules to the
 * chosen comparison mode, the reference file and the sample count. It then gathers the binding
 * validation errors inside the control. Of the two mirrored threshold-ordering messages, only one
 * is kept, and conversion failures are rewritten into range hints. The caller must set
 * SelectedSamplesCount before calling Validate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DataAccess.Services;
using AGATHA_Resources.Common;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Interaction logic for CreateConcordanceDialog.xaml
    /// </summary>
    public partial class CreateConcordanceDialog : UserControl, IValidateDialog
    {
        readonly IDialogService _dialogService;

        /// <summary>
        /// The default of -1 means the caller has not set a count, and every sample-count check in
        /// Validate treats that as no samples.
        /// </summary>
        public int SelectedSamplesCount { get; set; } = -1;

        /// <summary>
        /// Matches a conversion failure for either threshold property, or the generic "Input string
        /// was not in a correct format." text, so Validate can replace it with a range hint.
        /// </summary>
        readonly Regex _nonValidValueRegex = new Regex($"^('\\S*' is not a valid value for property '({nameof(ConcordanceSettings.LowThreshold)}|{nameof(ConcordanceSettings.HighThreshold)})'\\.)|(Input string was not in a correct format\\.)$");
        /// <summary>
        /// Captures both numbers from the low-versus-marginal ordering message, the same wording
        /// that ThresholdValuesControl's error indexer returns.
        /// </summary>
        readonly Regex _regexLowMoreThanMarginal = new Regex(@"^Low Threshold value \((?<LowThreshold>\S+)\) needs to be less than Marginal Threshold value \((?<HighThreshold>\S+)\).");
        /// <summary>
        /// Mirror of the pattern above, for the wording the marginal threshold reports when it is
        /// not above the low one.
        /// </summary>
        readonly Regex _regexMarginalLessThanLow = new Regex(@"^Marginal Threshold value \((?<HighThreshold>\S+)\) needs to be more than Low Threshold value \((?<LowThreshold>\S+)\).");

        /// <summary>
        /// Tracks how far Validate's single pass over the errors has got in collapsing the two
        /// mirrored ordering messages into one.
        /// </summary>
        enum ThresholdInequality
        {
            None,
            LowGreatThanMarginal,
            MarginalLessThenLow,
            FoundMessages
        };

        /// <summary>
        /// The view model becomes the DataContext, and the other members cast DataContext back to
        /// this type, so it must not be replaced with another type.
        /// </summary>
        public CreateConcordanceDialog(IDialogService dialogService, bool signatureSNPFileExists, ConcordanceSettings concordanceSettings)
        {
            _dialogService = dialogService;

            InitializeComponent();
            var dataContext = new CreateConcordanceDialogViewModel
            {
                HasSignatureSNPs = signatureSNPFileExists,
                ConcordanceSettings = concordanceSettings
            };
            DataContext = dataContext;
        }

        private void browse_Click(object sender, RoutedEventArgs e)
        {
            string filePath;
            // ReferenceFile changes only when the dialog reports a selection, so cancelling keeps
            // the previous path.
            if (_dialogService.ShowSelectFileDialog("Select the file with reference genotypes", new[] { "txt", "chp" }, out filePath))
            {
                ((CreateConcordanceDialogViewModel)DataContext).ReferenceFile = filePath;
            }
        }

        public Size GetDesiredSize()
        {
            // The first measure fixes the width at 285 and leaves the height free, so the content
            // lays out as a narrow column.
            Measure(new Size(285, double.PositiveInfinity));

            // If the content is still at least 290 wide or over 400 tall, it is measured again
            // with free width and a height capped at 400.
            if (DesiredSize.Width >= 290 || DesiredSize.Height > 400)
            {
                Measure(new Size(double.PositiveInfinity, 400));
            }

            // The difference is at least 5. For example, a work area of 1040 and a full screen
            // height of 1050 gives -10, so 5 is used.
            var offsetHeight = Math.Max(5 , SystemParameters.WorkArea.Height - SystemParameters.FullPrimaryScreenHeight); 
            // For example, a desired size of 280 by 300 with an offset of 5 returns 295 by 375.
            return new Size(DesiredSize.Width + 15, DesiredSize.Height + 70 + offsetHeight);
        }

        /// <summary>
        /// Both templates take the low value as {0} and the marginal value as {1}, so they can be
        /// formatted with the same argument order.
        /// </summary>
        private const string TemplateLowMoreThanMarginal = "Low Threshold value ({0}) needs to be less than Marginal Threshold value ({1}).";
        private const string TemplateMarginalLessThanLow = "Marginal Threshold value ({1}) needs to be more than Low Threshold value ({0}).";

        /// <summary>
        /// Returns false with the messages joined by new lines, or true with a null error when
        /// nothing was found.
        /// </summary>
        public bool Validate(out string error)
        {
            var dataContext = (CreateConcordanceDialogViewModel)DataContext;
            var errorValidation = new StringBuilder();
            if (dataContext.CompareToReference || dataContext.CompareSelectedSamplesToReference)
            {
                if (string.IsNullOrEmpty(dataContext.ReferenceFile))
                {
                    errorValidation.AppendLine("You must specify a reference file.");
                }
            }
            if (dataContext.CompareSelectedSamples)
            {
                // The matrix view needs at least one selected sample and the table view needs at
                // least two, so the default of -1 fails both.
                if (SelectedSamplesCount <= 0 && dataContext.ConcordanceViewType == ConcordanceViewType.Matrix)
                {
                    errorValidation.AppendLine("Samples must be selected.");
                }
                else if (SelectedSamplesCount <= 1 && dataContext.ConcordanceViewType == ConcordanceViewType.Table)
                {
                    errorValidation.AppendLine("At least two samples must be selected for table view.");
                }
            }
            else
            {
                if (dataContext.CompareSelectedSamplesToReference && SelectedSamplesCount <= 0)
                {
                    errorValidation.AppendLine("At least one sample must be selected when comparing to a reference.");
                }
            }

            // Each error's text comes from the exception message if there is one, and otherwise
            // from ErrorContent; blank texts are skipped.
            var validationErrors = this.GetValidationErrors().ToList();
            var enIneq = ThresholdInequality.None;
            string strEn = null;
            var listError = new List<string>();
            foreach (var validationError in validationErrors)
            {
                string strErr = validationError.Exception?.Message ?? validationError.ErrorContent.ToString();
                if (string.IsNullOrWhiteSpace(strErr)) continue;
                // Each of the two threshold boxes reports the same ordering conflict in its own
                // wording. The first one seen is kept in the marginal wording, and the counterpart
                // text is stored in strEn so that its exact match later is dropped.
                switch (enIneq)
                {
                    case ThresholdInequality.None:
                        Match match = _regexLowMoreThanMarginal.Match(strErr);
                        if (match.Success)
                        {
                            string strLowThreshold = match.Groups["LowThreshold"].Value;
                            string strHighThreshold = match.Groups["HighThreshold"].Value;
                            // For example, "Low Threshold value (90) needs to be less than
                            // Marginal Threshold value (85)." becomes "Marginal Threshold value
                            // (85) needs to be more than Low Threshold value (90)." The result is
                            // both shown and stored, so the marginal box's own copy is dropped
                            // later.
                            strErr = strEn = string.Format(TemplateMarginalLessThanLow, strLowThreshold, strHighThreshold);
                            enIneq = ThresholdInequality.LowGreatThanMarginal;
                        }
                        else
                        {
                            match = _regexMarginalLessThanLow.Match(strErr);
                            if (match.Success)
                            {
                                string strLowThreshold = match.Groups["LowThreshold"].Value;
                                string strHighThreshold = match.Groups["HighThreshold"].Value;
                                // The marginal message stays as it is, and the low wording of the
                                // same pair is stored so that the low box's copy is dropped later.
                                strEn = string.Format(TemplateLowMoreThanMarginal, strLowThreshold, strHighThreshold);
                                enIneq = ThresholdInequality.LowGreatThanMarginal;
                            }
                        }
                        break;
                    case ThresholdInequality.LowGreatThanMarginal:
                    case ThresholdInequality.MarginalLessThenLow:
                        // Only one exact match is dropped. After that, the state is FoundMessages
                        // and every later error passes through unchanged.
                        if (string.Equals(strErr, strEn))
                        {
                            enIneq = ThresholdInequality.FoundMessages;
                            continue;
                        }
                        break;
                    case ThresholdInequality.FoundMessages:
                        break;
                }
                var binding = validationError.BindingInError as BindingExpression;
                // Errors that are not tied to a BindingExpression, or whose rule does not run at
                // the RawProposedValue step, are kept word for word.
                if (binding == null || validationError.RuleInError.ValidationStep != ValidationStep.RawProposedValue)
                {
                    listError.Add(strErr);
                    continue;
                }
                
                // Convert key word in string.
                if (_nonValidValueRegex.IsMatch(strErr))
                {
                    // The typed text is quoted when the target is a TextBox. For example, "8x"
                    // gives "'8x' is not a valid value…"; without a TextBox the sentence starts
                    // with "Is".
                    string strTarget = (binding.Target as TextBox)?.Text;
                    strTarget = strTarget != null ? $"'{strTarget}' is" : "Is";
                    if ($"{nameof(ConcordanceSettings.LowThreshold)}".Equals(binding.ResolvedSourcePropertyName))
                    {
                        strErr = $"{strTarget} not a valid value. Low Threshold value needs to be equal to or more than (80.00) and less than Marginal Threshold value.";
                    }
                    else if ($"{nameof(ConcordanceSettings.HighThreshold)}".Equals(binding.ResolvedSourcePropertyName))
                    {
                        strErr = $"{strTarget} not valid value. Marginal Threshold value needs to be less than (100.00) and more than Low Threshold value.";
                    }
                }
                listError.Add(strErr);
            }
            if (listError.Any())
            {
                // Distinct drops errors repeated across bindings before they are joined.
                errorValidation.AppendLine(string.Join(Environment.NewLine, listError.Distinct()));
            }

            if (errorValidation.Length > 0)
            {
                error = errorValidation.ToString();
                return false;
            }
            error = null;
            return true;
        }
    }
}
