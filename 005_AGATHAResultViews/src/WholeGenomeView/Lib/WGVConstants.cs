/*
 * Groups the fixed names the whole genome view relies on. These cover segment dataset and column
 * names, somatic mutation columns, histogram and probe set names, result file names and
 * extensions, and annotation types and info keys. They also include mutation call presets and
 * segment type labels with colours. Nested static classes only group the constants; the only
 * instances created are the four MutCall presets. Values are literal texts, so an edit changes the
 * text itself wherever it is used.
 */
using System.Collections.Generic;
using System.Windows.Media;
using AGATHA_ResultViews.WholeGenomeView.SomaticMutation;

namespace AGATHA_ResultViews.WholeGenomeView.Lib
{
    public static class WGVConstants
    {
        /// <summary>
        /// Names of the four segment kinds, each ending in _Segments.
        /// </summary>
        public static class Segments
        {
            public const string CN_Segment = "CN_Segments";
            public const string LOH_Segment = "LOH_Segments";
            public const string Mosaicism = "Mosaicism_Segments";
            public const string SOM = "SOM_Segments";
        }

        /// <summary>
        /// Names for the segments data group, its columns and its datasets. Some texts repeat
        /// across roles: "LOH" is both LOH_Column and LOH_DataSet, and "Mosaicism" both
        /// Mosaicism_DataSet and Mosaicism_Column.
        /// </summary>
        public static class Segments_DataGroup
        {
            public const string Name = "Segments";
            public const string SegmentID_Column = "SegmentID";
            public const string Chromosome_Column = "Chromosome";
            public const string StartPosition_Column = "StartPosition";
            public const string StopPosition_Column = "StopPosition";
            public const string MarkerCount_Column = "MarkerCount";
            public const string MeanMarkerDistance_Column = "MeanMarkerDistance";
            public const string Confidence_Column = "Confidence";
            public const string Mixture_Column = "Mixture";
            public const string State_Column = "State";
            public const string LOH_Column = "LOH";
            public const string TotalCN_Column = "TotalCN";
            public const string CN_DataSet = "CN";
            public const string LOH_DataSet = "LOH";
            public const string CNNeutralLoh_DataSet = "CNNeutralLoh";
            public const string Mosaicism_DataSet = "Mosaicism";
            public const string Mosaicism_Column = "Mosaicism";
            public const string ExonRegion_DataSet = "ExonRegion";
            public const string TuscanCN_DataSet = "TuscanCN";

            /// <summary>
            /// Each nested class pairs a Key with a ColumnName that can differ from it:
            /// StartPosition goes with Min, StopPosition with Max, Chromosome with Chr and
            /// MarkerCount with "Marker Count", while State stays State.
            /// </summary>
            public static class SegmentStart
            {
                public const string Key = "StartPosition";
                public const string ColumnName = "Min";
            }

            public static class SegmentStop
            {
                public const string Key = "StopPosition";
                public const string ColumnName = "Max";
            }

            public static class SegmentChr
            {
                public const string Key = "Chromosome";
                public const string ColumnName = "Chr";
            }

            public static class SegmentState
            {
                public const string Key = "State";
                public const string ColumnName = "State";
            }

            public static class SegmentMarkerCount
            {
                public const string Key = "MarkerCount";
                public const string ColumnName = "Marker Count";
            }
        }

        /// <summary>
        /// Names for the somatic mutation data group, its call dataset and its columns.
        /// </summary>
        public static class SomaticMutation_DataGroup
        {
            public const string Name = "SomaticMutation";
            public const string SomCall_DataSet = "SomCall";
            public const string ProbeSetName_Column = "ProbeSetName";
            public const string MutCall_Column = "MutCall";
            public const string MutScore_Column = "MutScore";
            public const string MutThreshHigh_Column = "MutThreshHigh";
            public const string MutThreshLow_Column = "MutThreshLow";
            public const string QNSignal_Column = "QNSignal";
        }

        /// <summary>
        /// Histogram names with a Histogram_ prefix; they differ from the SettingKeys histogram
        /// names such as CNGainHistogram.
        /// </summary>
        public static class Histogram
        {
            public const string CN_Gain = "Histogram_CN_Gain";
            public const string CN_Loss = "Histogram_CN_Loss";
            public const string LOH = "Histogram_LOH";
        }

        /// <summary>
        /// Names of the probe set data group, datasets and columns, with "/" as the root group
        /// name.
        /// </summary>
        public static class Probesets
        {
            public const string RootGroupName = "/";
            public const string DataGroupName = "cnv";
            public const string BafDatasetName = "baf";
            public const string CopyNumberDatasetName = "copynumber";
            public const string Log2RatioDatasetName = "log2ratio";
            public const string SmoothSignalDatasetName = "smoothsignal";
            public const string WeightedLog2RatioDatasetName = "weightedlog2ratio";
            public const string ProbesetDatasetName = "probeset";

            public const string ProbesetIdColumnName = "probeset_id";
            public const string ChromosomeColumnName = "chr";
            public const string PositionColumnName = "position";
            public const string SampleDatasetName = "sample";
            public const string SampleColumnName = "samplename";
            public const string AllelicDifferenceColumnName = "AllelicDifference";
        }

        /// <summary>
        /// Result file names; COL_EXT ends in ".bin", so a name ending in it also ends in one of
        /// the supported extensions.
        /// </summary>
        public static class ResultFile
        {
            public const string Info = "info.xml";
            public const string Settings = "settings.xml";
            public const string COL_EXT = ".col.bin";

            /// <summary>
            /// An iterator: each enumeration runs the method body afresh and yields ".xml", ".txt"
            /// and ".bin" in that order, with no list stored.
            /// </summary>
            public static IEnumerable<string> GetResultFileSupportedExtensions()
            {
                yield return ".xml";
                yield return ".txt";
                yield return ".bin";
            }
        }

        public static class Tiles
        {
            public const string ReproSeq_DataType = "ReproSeq_Tiles_DataType";
        }

        /// <summary>
        /// Names for the annotation info table and its keys, followed by the supported annotation
        /// type names, all prefixed browse_.
        /// </summary>
        public static class NAGA
        {
            public const string INFORMATION_TABLE_NAME = "info";
            public const string GenomeVersionKey = "genome-version";
            public const string GenomeSpeciesKey = "genome-species";
            public const string NcbiVersionKey = "genome-version-ncbi";
            public const string JalbeLixVersionKey = "jalbelix-annotation-jalbelix-build";

            #region Supported Anntation Types
            public const string Cytoband = "browse_cytoband";
            public const string Dgv = "browse_dgv";
            public const string Ensembl = "browse_ensembl";
            public const string OMIMGenes = "browse_omim_genes";
            public const string OMIMPhenotypes = "browse_omim_phenotypes";
            public const string PAR = "browse_par";
            public const string Refseq = "browse_refseq";
            public const string ncRNA = "browse_ncRNA";
            public const string SegmentalDuplication = "browse_genomicSegmentalDups";
            #endregion
        }

        /// <summary>
        /// Shared MutCall presets, each built once with a label, a float value, a System.Drawing
        /// colour converted to an ARGB int, and an int.
        /// </summary>
        public static class MutCalls
        {
            public static readonly MutCall Undetected = new MutCall("Undetected", 0f, System.Drawing.Color.Gray.ToArgb(), 2);
            public static readonly MutCall LowerConfidence = new MutCall("Lower confidence", 1f, System.Drawing.Color.Green.ToArgb(), 3);
            public static readonly MutCall HighConfidence = new MutCall("High confidence", 2f, System.Drawing.Color.LightGreen.ToArgb(), 4);
            /// <summary>
            /// Other has the same float value and final int as Undetected, and differs only in
            /// label and colour.
            /// </summary>
            public static readonly MutCall Other = new MutCall("Other", 0f, System.Drawing.Color.DimGray.ToArgb(), 2);
        }

        /// <summary>
        /// Segment type labels and their colours; the mosaic labels are the gain and loss labels
        /// followed by " (Mosaic)".
        /// </summary>
        public static class SegmentTypes
        {
            public const string CNGain = "Gain";
            public const string CNLoss = "Loss";
            public const string CNGainMosaic = "Gain (Mosaic)";
            public const string CNLossMosaic = "Loss (Mosaic)";
            public const string LOH = "LOH";
            public const string SOM = "Somatic Mutation";

            /// <summary>
            /// WPF colours, unlike the System.Drawing colours used for MutCalls above; mosaic gain
            /// and loss each get their own colour, distinct from plain gain and loss.
            /// </summary>
            public static readonly Color CNGainSegmentColor = Colors.Blue;
            public static readonly Color CNLossSegmentColor = Colors.Red;
            public static readonly Color LOHSegmentColor = Colors.MediumPurple;
            public static readonly Color MosaicismGainSegmentColor = Colors.RoyalBlue;
            public static readonly Color MosaicismLossSegmentColor = Colors.Orange;
        }
    }
}
