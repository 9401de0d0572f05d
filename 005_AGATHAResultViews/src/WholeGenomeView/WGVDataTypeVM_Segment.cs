/*
 * Models a segment track for one of four segment kinds: CN, LOH, Mosaicism or SOM. The kind passed
 * to the constructor drives each kind-specific trait: second color, Y scale, color labels,
 * baseline and the set of segment labels. Static helpers map a kind to its data type name and to
 * its label set. Both helpers throw ArgumentException for any other kind, so constructing with
 * such a kind fails too.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVDataTypeVM_Segment : WGVDataTypeVM
    {
        #region ==== Public Properties ====

        public HashSet<string> SegmentTypes { get; private set; }
        public WGVSegmentType SegmentType { get; private set; }

        public override WGVDataType DataType => WGVDataType.Segment;

        #endregion

        /// <summary>
        /// Only CN and Mosaicism use two colors, labelled gain and loss. LOH and SOM give the same
        /// label for both colors.
        /// </summary>
        public override bool HasColor2
            => (SegmentType == WGVSegmentType.CN || SegmentType == WGVSegmentType.Mosaicism);

        public override string Color1Name
        {
            get
            {
                switch (SegmentType)
                {
                    case WGVSegmentType.CN:
                    case WGVSegmentType.Mosaicism:
                        return "Gain";
                    case WGVSegmentType.LOH:
                        return "LOH";
                    case WGVSegmentType.SOM:
                        return "Somatic Mutation";
                    default:
                        return String.Empty;
                }
            }
        }

        public override string Color2Name
        {
            get
            {
                switch (SegmentType)
                {
                    case WGVSegmentType.CN:
                    case WGVSegmentType.Mosaicism:
                        return "Loss";
                    case WGVSegmentType.LOH:
                        return "LOH";
                    case WGVSegmentType.SOM:
                        return "Somatic Mutation";
                    default:
                        return String.Empty;
                }
            }
        }

        public override double MinHeight => 25;

        public override double MaxHeight => 300;

        public override bool DrawScaleY => SegmentType == WGVSegmentType.CN || SegmentType == WGVSegmentType.Mosaicism;

        /// <summary>
        /// The data type name and the kind arrive separately and are not checked against each
        /// other. An unsupported kind throws here, after the base constructor has already loaded
        /// the settings.
        /// </summary>
        public WGVDataTypeVM_Segment(IAnalysisResult analysisResult, IDialogService dialogService, 
            string settingsKey, WGVSegmentType segmentType, string segmentDataTypeName)
            : base(analysisResult, dialogService, WGVDefaultSettings.GetDataTypeDisplayName(segmentDataTypeName),
                segmentDataTypeName, settingsKey)
        {
            SegmentType = segmentType;
            SegmentTypes = GetSegmentTypes(segmentType);
        }

        /// <summary>
        /// LOH returns NaN, which is a value rather than the null returned for an unknown kind. SOM
        /// uses the numeric value of the undetected mutation call, and CN and Mosaicism use 2.
        /// </summary>
        public override double? BaseLine
        {
            get
            {
                if (SegmentType == WGVSegmentType.LOH)
                    return Double.NaN;
                if (SegmentType == WGVSegmentType.SOM)
                    return (double)WGVConstants.MutCalls.Undetected.Value;
                if (SegmentType == WGVSegmentType.CN || SegmentType == WGVSegmentType.Mosaicism)
                    return 2;
                return null;
            }
        }

        public override bool DrawGridY => false;

        #region ==== Public Methods ====

        /// <summary>
        /// Maps each kind to the data type name that the base class uses to look up defaults and
        /// display names.
        /// </summary>
        public static string GetSegmentDataTypeName(WGVSegmentType segmentType)
        {
            switch (segmentType)
            {
                case WGVSegmentType.CN:
                    return "CN_Segments";
                case WGVSegmentType.LOH:
                    return "LOH_Segments";
                case WGVSegmentType.Mosaicism:
                    return "Mosaicism_Segments";
                case WGVSegmentType.SOM:
                    return "SOM_Segments";
                default:
                    throw new ArgumentException($"The segment type {segmentType} is not supported.", nameof(segmentType));
            }
        }

        /// <summary>
        /// GetSegmentTypes hands out these static instances themselves, so every segment model of
        /// one kind holds the same set, and any change to it would be seen by all of them.
        /// </summary>
        public static readonly HashSet<string> CN_SegmentTypes = new HashSet<string>(new[] { "Gain", "Loss" });
        public static readonly HashSet<string> LOH_SegmentTypes = new HashSet<string>(new[] { "LOH" });
        public static readonly HashSet<string> Mosaicism_SegmentTypes = new HashSet<string>(new[] { "Gain (Mosaic)", "Loss (Mosaic)" });
        public static readonly HashSet<string> SOM_SegmentTypes = new HashSet<string>(new[] { "Somatic Mutation" });

        private static HashSet<string> GetSegmentTypes(WGVSegmentType segmentType)
        {
            switch (segmentType)
            {
                case WGVSegmentType.CN:
                    return CN_SegmentTypes;
                case WGVSegmentType.LOH:
                    return LOH_SegmentTypes;
                case WGVSegmentType.Mosaicism:
                    return Mosaicism_SegmentTypes;
                case WGVSegmentType.SOM:
                    return SOM_SegmentTypes;
                default:
                    throw new ArgumentException($"The segment type {segmentType} is not supported.", nameof(segmentType));
            }
        }

        #endregion

        /// <summary>
        /// DataTypeName is passed as the segment data type name, so the copy loads the same
        /// defaults and stored settings before Clone copies the live values.
        /// </summary>
        protected override WGVDataTypeVM CreateClone()
        {
            return new WGVDataTypeVM_Segment(AnalysisResult, DialogService, _settingsKey, SegmentType, DataTypeName);
        }
    }
}
