/*
 * Maps a data-type name to the default settings for its track: display label, rank, height,
 * initial visibility, Y range and its limits, one or two colours, and the auto-scale and frozen
 * flags. Each method is a separate chain of case-insensitive ordinal comparisons against fixed
 * names, with a fallback when nothing matches. A null or unrecognised name therefore gets every
 * default instead of an error. No state is kept, so the methods can be called in any order. A new
 * data type gets every fallback until a branch is added for it in each method where its value
 * should differ.
 */
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using System;
using System.Windows.Media;

namespace AGATHA_ResultViews.WholeGenomeView
{
    /// <summary>
    /// Holds no fields; every setting is computed fresh from the name on each call.
    /// </summary>
    public static class WGVDefaultSettings
    {
        /// <summary>
        /// Turns an internal data-type name into the label shown to the user. Case is ignored, so
        /// "LOG2RATIO" and "log2ratio" both give "Log2 Ratio".
        /// </summary>
        public static string GetDataTypeDisplayName(string dataTypeName)
        {
            // Equals is called on the literal rather than on the argument, so a null name fails
            // every test instead of throwing.
            if ("log2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Log2 Ratio";
            else if ("weightedlog2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Weighted Log2 Ratio";
            else if ("smoothsignal".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Smooth Signal";
            else if ("AllelicDifference".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Allele Difference";
            else if ("baf".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "BAF";
            else if ("copynumber".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Copy Number State (Probesets)";
            else if ("CN_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Copy Number State (Segments)";
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "LOH (Segments)";
            else if ("Mosaicism_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Mosaicism Copy Number State (Segments)";
            else if ("SOM_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Somatic Mutation";
            else if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Copy Number Gain (Histogram)";
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Copy Number Loss (Histogram)";
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "LOH (Histogram)";
            else if ("ReproSeq_Tiles_DataType".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "ReproSeq Copy Number Tiles";
            else if ("browse_dgv".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "DGV";
            else if ("browse_ensembl".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Ensembl Genes";
            else if ("browse_refseq".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "RefSeq Genes";
            else if ("browse_omim_genes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "OMIM ® Genes";
            else if ("browse_omim_phenotypes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "OMIM ® Phenotype Loci";
            else if ("browse_genomicSegmentalDups".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "Segmental Duplications";
            else if ("browse_ncRNA".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return "sno/miRNA";


            // Unknown names are shown as given, so an unrecognised name keeps its raw spelling and
            // null returns null.
            return dataTypeName;
        }

        /// <summary>
        /// Returns a fixed rank per data type: histograms 0 to 2, segment types 3 to 6, per-probe
        /// signal types 7 onward, and browse annotation tracks 14 to 20.
        /// </summary>
        public static int GetDataTypeDisplayIndex(string dataTypeName)
        {
            if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 1;
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 2;
            else if ("CN_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 3;
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 4;
            else if ("Mosaicism_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 5;
            else if ("SOM_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 6;
            else if ("log2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 7;
            else if ("weightedlog2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 8;
            else if ("smoothsignal".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 9;
            else if ("AllelicDifference".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 10;
            else if ("baf".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 11;
            else if ("copynumber".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 13;
            else if ("ReproSeq_Tiles_DataType".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 13;
            else if ("browse_dgv".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 14;
            else if ("browse_ensembl".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 15;
            else if ("browse_refseq".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 16;
            else if ("browse_omim_genes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 17;
            else if ("browse_omim_phenotypes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 18;
            else if ("browse_genomicSegmentalDups".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 19;
            else if ("browse_ncRNA".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 20;


            // 1000 is above every listed rank, so any unrecognised or null name ranks after all
            // known types.
            return 1000;
        }

        /// <summary>
        /// Default track height per type. Per-probe signal types such as log2ratio, baf and
        /// copynumber have no branch and take the 100 fallback. Segment, histogram and annotation
        /// tracks are shorter, for example 25 for LOH_Segments and 70 for each histogram.
        /// </summary>
        public static double GetDataTypeHeight(string dataTypeName)
        {
            if ("CN_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 65;
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 25;
            else if ("SOM_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 25;
            else if ("Mosaicism_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 55;
            else if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 70;
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 70;
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 70;
            else if ("browse_dgv".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 50;
            else if ("browse_ensembl".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 60;
            else if ("browse_refseq".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 60;
            else if ("browse_omim_genes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 50;
            else if ("browse_omim_phenotypes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 50;
            else if ("browse_genomicSegmentalDups".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 50;
            else if ("browse_ncRNA".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 50;


            // Applies to the signal types above, to ReproSeq_Tiles_DataType and to any unknown
            // name.
            return 100;
        }

        /// <summary>
        /// Only browse annotation tracks have branches here. Of those, RefSeq and OMIM genes start
        /// shown and the other five start hidden.
        /// </summary>
        public static bool GetDataTypeIsVisible(string dataTypeName)
        {
            if ("browse_dgv".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return false;
            else if ("browse_ensembl".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return false;
            else if ("browse_refseq".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_omim_genes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_omim_phenotypes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return false;
            else if ("browse_genomicSegmentalDups".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return false;
            else if ("browse_ncRNA".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return false;

            // Every non-browse type, and any unknown or null name, starts visible.
            return true;
        }

        /// <summary>
        /// Default Y range per type. Signed ratio-like signals are centred on zero at -1.5 to 1.5,
        /// BAF spans 0 to 1, copy-number-style data spans 0 to 4, LOH segments span 0 to 2 and
        /// histograms span 0 to 5.
        /// </summary>
        public static GraphRange GetDataTypeRangeY(string dataTypeName)
        {
            // The SOM_Segments range is built from the mutation-call constants, running from the
            // Undetected value to the HighConfidence value, so it follows any change to those
            // constants.
            if ("log2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(-1.5, 1.5);
            else if ("weightedlog2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(-1.5, 1.5);
            else if ("smoothsignal".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 4);
            else if ("AllelicDifference".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(-1.5, 1.5);
            else if ("baf".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 1);
            else if ("copynumber".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 4);
            else if ("CN_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 4);
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 2);
            else if ("Mosaicism_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 4);
            else if ("ReproSeq_Tiles_DataType".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 4);
            else if ("SOM_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(WGVConstants.MutCalls.Undetected.Value, WGVConstants.MutCalls.HighConfidence.Value);
            else if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 5);
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 5);
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return new GraphRange(0, 5);


            // Unknown names, and all browse tracks because none has a branch, get
            // GraphRange.Default.
            return GraphRange.Default;
        }

        /// <summary>
        /// Primary colour for a track. For CN_Segments and Mosaicism_Segments this is the gain
        /// colour, and GetDataTypeColor2 supplies the matching loss colour. Each histogram type
        /// takes its own gain, loss or LOH segment colour here.
        /// </summary>
        public static Color GetDataTypeColor1(string dataTypeName)
        {
            // browse_dgv, both OMIM tracks, SOM_Segments and ReproSeq_Tiles_DataType have no
            // branch and fall through to the blue fallback, as do unknown names.
            if ("log2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Colors.Blue;
            else if ("weightedlog2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Colors.DodgerBlue;
            else if ("smoothsignal".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Colors.DeepSkyBlue;
            else if ("AllelicDifference".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Colors.Green;
            else if ("baf".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Colors.Purple;
            else if ("copynumber".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Colors.Indigo;
            else if ("CN_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.CNGainSegmentColor;
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.LOHSegmentColor;
            else if ("Mosaicism_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.MosaicismGainSegmentColor;
            else if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.CNGainSegmentColor;
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.CNLossSegmentColor;
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.LOHSegmentColor;
            else if ("browse_ensembl".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Color.FromRgb(61, 82, 41);
            else if ("browse_refseq".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Color.FromRgb(242, 154, 192);
            else if ("browse_genomicSegmentalDups".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Color.FromRgb(0, 51, 255);
            else if ("browse_ncRNA".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return Color.FromRgb(0, 85, 0);


            return Colors.Blue;
        }

        /// <summary>
        /// Secondary colour. Only the two segment types with both gain and loss states have a
        /// branch, and for each it returns the loss colour.
        /// </summary>
        public static Color GetDataTypeColor2(string dataTypeName)
        {
            if ("CN_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.CNLossSegmentColor;
            else if ("Mosaicism_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return WGVConstants.SegmentTypes.MosaicismLossSegmentColor;


            // Every other name gets blue, whatever its primary colour is.
            return Colors.Blue;
        }

        /// <summary>
        /// Lowest value the Y range may take, or null for no lower bound. Every listed type returns
        /// 0.
        /// </summary>
        public static double? GetDataTypeRangeY_MinLimit(string dataTypeName)
        {
            if ("baf".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("copynumber".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("SOM_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;
            else if ("ReproSeq_Tiles_DataType".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 0;


            // Null covers the signed signals such as log2ratio and AllelicDifference, the segment
            // types CN_Segments and Mosaicism_Segments, browse tracks and unknown names.
            return null;
        }

        /// <summary>
        /// Upper-bound counterpart of GetDataTypeRangeY_MinLimit, with only four types bounded. The
        /// histogram types and ReproSeq_Tiles_DataType have a minimum of 0 but no maximum, so only
        /// their lower end is bounded.
        /// </summary>
        public static double? GetDataTypeRangeY_MaxLimit(string dataTypeName)
        {
            if ("baf".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 1;
            else if ("copynumber".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 4;
            else if ("LOH_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 1;
            else if ("SOM_Segments".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return 1;



            return null;
        }

        /// <summary>
        /// True for exactly the three types whose default range is -1.5 to 1.5, which is symmetric
        /// about zero. Every other name returns false.
        /// </summary>
        public static bool GetDataTypeRangeY_AbsoluteMinMax(string dataTypeName)
        {
            if ("log2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("weightedlog2ratio".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("AllelicDifference".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;


            return false;
        }

        /// <summary>
        /// Only the three histogram types auto-scale by default. Every other name, unknown ones
        /// included, returns false.
        /// </summary>
        public static bool GetDataTypeAutoScale(string dataTypeName)
        {
            if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Marks the three histogram tracks and all seven browse annotation tracks as frozen by
        /// default. Signal and segment tracks, and unknown names, return false.
        /// </summary>
        public static bool GetDataTypeIsFrozen(string dataTypeName)
        {
            if ("Histogram_CN_Gain".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("Histogram_CN_Loss".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("Histogram_LOH".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_dgv".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_ensembl".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_refseq".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_omim_genes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_omim_phenotypes".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_genomicSegmentalDups".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;
            else if ("browse_ncRNA".Equals(dataTypeName, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Ignores its argument and returns false for every name.
        /// </summary>
        public static bool GetDataTypeUsePercentage(string dataTypeName)
        {
            return false;
        }
    }
}
