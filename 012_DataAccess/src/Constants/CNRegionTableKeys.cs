/*
 * Holds the column names and keys of the CN region, segment and summary tables. Many come in pairs
 * of a key form with underscores and a display form with spaces, such as CN_Region and CN Region.
 */
#region

using System;

#endregion

namespace DataAccess.Constants
{
        public static class CNRegionTableKeys
        {
            /// <summary>
            /// CelFilesKey and CelFiles are the key and display name of the sample column;
            /// SampleFilename repeats the same display text.
            /// </summary>
            public const string CelFilesKey = "cel_files";
            public const string CelFiles = "Sample Filename";
            public const string CNRegionKey = "CN_Region";
            public const string CNRegion = "CN Region";
            /// <summary>
            /// NoCall column names, first overall and then for each pair of adjacent states from 0
            /// to 6, followed by one name for each CN state from 0 to 6.
            /// </summary>
            public const string NumberofNoCall = "Number of NoCall";
            public const string NumberofNoCall_0or1 = "Number of NoCall_0or1";
            public const string NumberofNoCall_1or2 = "Number of NoCall_1or2";
            public const string NumberofNoCall_2or3 = "Number of NoCall_2or3";
            public const string NumberofNoCall_3or4 = "Number of NoCall_3or4";
            public const string NumberofNoCall_4or5 = "Number of NoCall_4or5";
            public const string NumberofNoCall_5or6 = "Number of NoCall_5or6";
            public const string NumberofCN_0 = "Number of CN 0";
            public const string NumberofCN_1 = "Number of CN 1";
            public const string NumberofCN_2 = "Number of CN 2";
            public const string NumberofCN_3 = "Number of CN 3";
            public const string NumberofCN_4 = "Number of CN 4";
            public const string NumberofCN_5 = "Number of CN 5";
            public const string NumberofCN_6 = "Number of CN 6";

            public const string CNState = "CN State";
            public const string CNStateKey = "CN_State";
            public const string CNRawKey = "CN_raw";
            public const string NoCNState = "N/A";
            public const string TotalCNState = "Sample CN State";
            public const string TotalCNStateKey = "Sample_CN_State";
            public const string CNControl = "CNcontrol";
            public const string MedianLog2Ratio = "MedianLog2Ratio";
        
            /// <summary>
            /// Index columns: the summary table uses the CN region, while segments and mega regions
            /// both show "Row Index" with the key "Id".
            /// </summary>
            public const string SummaryIndexColumn = "CN Region";
            public const string SummaryIndexColumnKey = "CN_Region";

            public const string SegmentsIndexColumn = "Row Index";
            public const string SegmentsIndexColumnKey = "Id";

            public const string MegaRegionIndexColumn = "Row Index";
            public const string MegaRegionIndexColumnKey = "Id";

            public const string SegmentsBarcodeColumnKey = "zensaro-plate-barcode";

            public const string SampleFilename = "Sample Filename";
            public const string Chromosome = "Chromosome";
            public const string Region = "Region";
            public const string Size = "Size";
            public const string Loh = "LOH";
            public const string State = "State";
            public const string StartPosition = "Start Position";
            public const string StopPosition = "Stop Position";
            public const string MarkerCount = "Marker Count";
            public const string SegmentType = "Segment Type";

            /// <summary>
            /// These key and display pairs differ only by case or underscores;
            /// SampleAvailabilityStatusKey and its display text are identical.
            /// </summary>
            public const string NormalCnStateKey = "normal CN_State";
            public const string NormalCnState = "Normal CN_State";
            public const string MinNormalSamplesKey = "minimum_normal_samples";
            public const string MinNormalSamples = "Minimum normal samples";
            public const string AvailableNormalSamplesKey = "available_normal_samples";
            public const string AvailableNormalSamples = "Available normal samples";
            public const string SampleAvailabilityStatusKey = "Sample availability status";
            public const string SampleAvailabilityStatus = "Sample availability status";
        }
}
