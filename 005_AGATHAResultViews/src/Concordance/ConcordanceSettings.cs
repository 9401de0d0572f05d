using System;
using System.Globalization;
using System.Windows.Media;
using DataAccess.Services;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// The choices of a concordance run: which samples are compared, over which SNPs, against which
    /// reference file, how the result is shown, and the Low/Marginal thresholds and colours of the
    /// result rating. They are kept in the batch settings (category "Viewer.Concordance"), so the
    /// next dialog starts from the last run's choices.
    /// </summary>
    public class ConcordanceSettings
    {
        private const string Category = "Viewer.Concordance";

        public ConcordanceSettings()
        {
        }

        /// <summary>
        /// Starts from the values saved in the batch; a value that is missing or unreadable keeps
        /// its default.
        /// </summary>
        public ConcordanceSettings(IAnalysisResult analysisResult) : this()
        {
            if (analysisResult == null)
                return;

            ReferenceFile = analysisResult.GetSetting(nameof(ReferenceFile), Category) ?? ReferenceFile;
            ConcordanceCompareType = ReadEnum(analysisResult, nameof(ConcordanceCompareType), ConcordanceCompareType);
            ConcordanceViewType = ReadEnum(analysisResult, nameof(ConcordanceViewType), ConcordanceViewType);
            SNPMode = ReadEnum(analysisResult, nameof(SNPMode), SNPMode);
            LowThreshold = ReadDouble(analysisResult, nameof(LowThreshold), LowThreshold);
            HighThreshold = ReadDouble(analysisResult, nameof(HighThreshold), HighThreshold);
            LowColor = ReadColor(analysisResult, nameof(LowColor), LowColor);
            MiddleColor = ReadColor(analysisResult, nameof(MiddleColor), MiddleColor);
            HighColor = ReadColor(analysisResult, nameof(HighColor), HighColor);
        }

        public string ReferenceFile { get; set; }

        public ConcordanceCompareType ConcordanceCompareType { get; set; } = ConcordanceCompareType.SelectedSamples;

        public ConcordanceViewType ConcordanceViewType { get; set; } = ConcordanceViewType.Table;

        public SNPComparisonMode SNPMode { get; set; } = SNPComparisonMode.AllSNPs;

        /// <summary>
        /// Percentages: a concordance at or below LowThreshold is Low, at or below HighThreshold
        /// Marginal, above it High.
        /// </summary>
        public double LowThreshold { get; set; } = 95;

        public double HighThreshold { get; set; } = 98;

        public Color LowColor { get; set; } = Colors.Red;

        public Color MiddleColor { get; set; } = Colors.Yellow;

        public Color HighColor { get; set; } = Colors.Green;

        /// <summary>
        /// True when the samples are compared with the samples of a reference file.
        /// </summary>
        public bool IsToReference =>
            ConcordanceCompareType == ConcordanceCompareType.ToReference ||
            ConcordanceCompareType == ConcordanceCompareType.SelectedSamplesToReference;

        /// <summary>
        /// True when only the selected samples take part.
        /// </summary>
        public bool IsSelectedSamplesOnly =>
            ConcordanceCompareType == ConcordanceCompareType.SelectedSamples ||
            ConcordanceCompareType == ConcordanceCompareType.SelectedSamplesToReference;

        /// <summary>
        /// Saves these settings in the batch.
        /// </summary>
        public void SetSettings(IAnalysisResult analysisResult)
        {
            analysisResult.SetSetting(nameof(ReferenceFile), ReferenceFile ?? string.Empty, Category);
            analysisResult.SetSetting(nameof(ConcordanceCompareType), ConcordanceCompareType.ToString(), Category);
            analysisResult.SetSetting(nameof(ConcordanceViewType), ConcordanceViewType.ToString(), Category);
            analysisResult.SetSetting(nameof(SNPMode), SNPMode.ToString(), Category);
            analysisResult.SetSetting(nameof(LowThreshold), LowThreshold.ToString(CultureInfo.InvariantCulture), Category);
            analysisResult.SetSetting(nameof(HighThreshold), HighThreshold.ToString(CultureInfo.InvariantCulture), Category);
            analysisResult.SetSetting(nameof(LowColor), LowColor.ToString(CultureInfo.InvariantCulture), Category);
            analysisResult.SetSetting(nameof(MiddleColor), MiddleColor.ToString(CultureInfo.InvariantCulture), Category);
            analysisResult.SetSetting(nameof(HighColor), HighColor.ToString(CultureInfo.InvariantCulture), Category);
        }

        private static T ReadEnum<T>(IAnalysisResult analysisResult, string key, T defaultValue) where T : struct
        {
            T value;
            return Enum.TryParse(analysisResult.GetSetting(key, Category), out value) ? value : defaultValue;
        }

        private static double ReadDouble(IAnalysisResult analysisResult, string key, double defaultValue)
        {
            double value;
            return double.TryParse(analysisResult.GetSetting(key, Category), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private static Color ReadColor(IAnalysisResult analysisResult, string key, Color defaultValue)
        {
            string text = analysisResult.GetSetting(key, Category);
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            try
            {
                return (Color)ColorConverter.ConvertFromString(text);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }
}
