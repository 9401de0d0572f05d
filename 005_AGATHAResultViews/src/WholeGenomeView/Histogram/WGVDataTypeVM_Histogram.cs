using System;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView.Histogram
{
    /// <summary>
    /// Track setup of a histogram of segments (CN gain, CN loss or LOH): one colour, a y scale of
    /// sample counts, which may be shown as a percentage of the samples instead.
    /// </summary>
    public class WGVDataTypeVM_Histogram : WGVDataTypeVM
    {
        public override WGVDataType DataType => WGVDataType.Histogram;
        public override bool HasColor2 => false;
        public override bool DrawScaleY => true;
        public override Double? BaseLine => null;
        public override bool DrawGridY => true;

        public WGVDataTypeVM_Histogram(IAnalysisResult analysisResult, IDialogService dialogService, string settingsKey,
            string dataTypeName)
            : base(analysisResult, dialogService, WGVDefaultSettings.GetDataTypeDisplayName(dataTypeName),
                dataTypeName, settingsKey)
        {
            CanUsePercentage = true;
        }

        /// <summary>
        /// Counts and percentages need different ranges, so the next data replaces the range.
        /// </summary>
        protected override void OnUsePercentageChanged()
        {
            InvalidateAutoScale();
        }

        protected override WGVDataTypeVM CreateClone()
        {
            return new WGVDataTypeVM_Histogram(AnalysisResult, DialogService, _settingsKey, DataTypeName);
        }
    }
}
