/*
 * Models a probeset track. It passes the base a display name looked up from the defaults for the
 * data type name, fixes its graph traits (Y scale drawn, one color, no baseline, no Y grid), and
 * keeps the probeset data type it was given.
 */
using System;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.WholeGenomeView.Probeset;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVDataTypeVM_Probeset : WGVDataTypeVM
    {
        #region ==== Properties ====

        public WGVProbesetDataType ProbesetDataType { get; }

        public override WGVDataType DataType => WGVDataType.Probeset;
        public override bool HasColor2 => false;
        public override bool DrawScaleY => true;
        public override Double? BaseLine => null;
        public override bool DrawGridY => false;

        #endregion

        #region ==== Public Methods ====

        public WGVDataTypeVM_Probeset(IAnalysisResult analysisResult, IDialogService dialogService, string settingsKey,
            string dataTypeName, WGVProbesetDataType probesetDataType)
            : base(analysisResult, dialogService, WGVDefaultSettings.GetDataTypeDisplayName(dataTypeName),
                dataTypeName, settingsKey)
        {
            ProbesetDataType = probesetDataType;
        }

        /// <summary>
        /// The copy is rebuilt from the same arguments, so it reads the same defaults and stored
        /// settings before Clone copies the live values over.
        /// </summary>
        protected override WGVDataTypeVM CreateClone()
        {
            return new WGVDataTypeVM_Probeset(AnalysisResult, DialogService, _settingsKey, DataTypeName, ProbesetDataType);
        }

        #endregion
    }
}
