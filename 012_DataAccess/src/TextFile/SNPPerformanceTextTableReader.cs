/*
 * Reads a per-probeset performance table keyed by probeset_id and turns a fixed list of metric
 * headers into float columns. CreateColumn is called per header. A listed header keeps its raw
 * name and gets typeof(float), a StringToFloatConverter and a null display name. Any other header
 * is renamed through Utils.ReplaceGenderText and handed to the base CreateColumn, so its type and
 * converter are whatever TextTableReader builds for a default column.
 */
using DataAccess.Interfaces;
using System;

namespace DataAccess.TextFile
{
    public class SNPPerformanceTextTableReader : TextTableReader, ISNPPerformanceTextTableReader
    {
        /// <summary>
        /// Uses the same key as the probeset reader, but CreateRow is not overridden here, so rows
        /// with blank values are kept rather than dropped.
        /// </summary>
        public SNPPerformanceTextTableReader()
        {
            IDColumnName = "probeset_id";
        }

        /// <summary>
        /// Counts such as n_AA, nSamples or HetCount are read as float here, not int, so whole
        /// numbers come back as float values; a header n_AB yields a float column named n_AB with
        /// no display name.
        /// </summary>
        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            // Every comparison ignores case, so headers written as cr or nclus match CR and Nclus.
            // Only whole-name equality counts, so a header like CR_2 falls to the else branch. The
            // count_ma_ entries cover each letter from A to Z. A matched header skips
            // Utils.ReplaceGenderText and keeps its name exactly as read. An unmatched one is
            // renamed before the base call.
            if (name.Equals("CR", StringComparison.OrdinalIgnoreCase) || name.Equals("FLD", StringComparison.OrdinalIgnoreCase) || name.Equals("HomFLD", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("HetSO", StringComparison.OrdinalIgnoreCase) || name.Equals("HomRO", StringComparison.OrdinalIgnoreCase) || name.Equals("nMinorAllele", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("Nclus", StringComparison.OrdinalIgnoreCase) || name.Equals("n_AA", StringComparison.OrdinalIgnoreCase) || name.Equals("n_AB", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("n_A", StringComparison.OrdinalIgnoreCase) || name.Equals("n_B", StringComparison.OrdinalIgnoreCase) || name.Equals("n_CN0", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("n_BB", StringComparison.OrdinalIgnoreCase) || name.Equals("n_NC", StringComparison.OrdinalIgnoreCase) || name.Equals("hemizygous", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("HomHet", StringComparison.OrdinalIgnoreCase) || name.Equals("BB.varX", StringComparison.OrdinalIgnoreCase) || name.Equals("BB.varY", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("AB.varX", StringComparison.OrdinalIgnoreCase) || name.Equals("AB.varY", StringComparison.OrdinalIgnoreCase) || name.Equals("AA.varX", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("AA.varY", StringComparison.OrdinalIgnoreCase) || name.Equals("BB.varX.Z", StringComparison.OrdinalIgnoreCase) || name.Equals("BB.varY.Z", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("AB.varX.Z", StringComparison.OrdinalIgnoreCase) || name.Equals("AB.varY.Z", StringComparison.OrdinalIgnoreCase) || name.Equals("AA.varX.Z", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("AA.varY.Z", StringComparison.OrdinalIgnoreCase) || name.Equals("MinorAlleleFrequency", StringComparison.OrdinalIgnoreCase) || name.Equals("MMD", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("H.W.p-Value", StringComparison.OrdinalIgnoreCase) || name.Equals("MinMean_cp_2", StringComparison.OrdinalIgnoreCase) || name.Equals("minSigBgndDiffHom", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_A", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_B", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_C", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_D", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_E", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_F", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_G", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_H", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_I", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_J", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_K", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_L", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_M", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_N", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_O", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_P", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_Q", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_R", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_S", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_T", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_U", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_V", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_W", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_X", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("count_ma_Y", StringComparison.OrdinalIgnoreCase) || name.Equals("minGenotypeFreqPval", StringComparison.OrdinalIgnoreCase) || name.Equals("count_ma_Z", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("HomMMA", StringComparison.OrdinalIgnoreCase) || name.Equals("HomMSBD", StringComparison.OrdinalIgnoreCase) || name.Equals("FLD_MA", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("MinFLD_MA", StringComparison.OrdinalIgnoreCase) || name.Equals("HomFLD_MA", StringComparison.OrdinalIgnoreCase) || name.Equals("HetSO_MA", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("HomRO_MA", StringComparison.OrdinalIgnoreCase) || name.Equals("HomFLD_hap", StringComparison.OrdinalIgnoreCase) || name.Equals("HomRO_hap", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("AA.meanX", StringComparison.OrdinalIgnoreCase) || name.Equals("AA.meanY", StringComparison.OrdinalIgnoreCase) || name.Equals("AB.meanX", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("AB.meanY", StringComparison.OrdinalIgnoreCase) || name.Equals("BB.meanX", StringComparison.OrdinalIgnoreCase) || name.Equals("BB.meanY", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("A.meanX", StringComparison.OrdinalIgnoreCase) || name.Equals("A.meanY", StringComparison.OrdinalIgnoreCase) || name.Equals("B.meanX", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("B.meanY", StringComparison.OrdinalIgnoreCase) || name.Equals("CN0.meanX", StringComparison.OrdinalIgnoreCase) || name.Equals("CN0.meanY", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("NC.meanX", StringComparison.OrdinalIgnoreCase) || name.Equals("NC.meanY", StringComparison.OrdinalIgnoreCase) || name.Equals("H.W.chisquared.statistic", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("nSamples", StringComparison.OrdinalIgnoreCase) || name.Equals("nCalls", StringComparison.OrdinalIgnoreCase) || name.Equals("nAllelesTested", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("nAllelesDetected", StringComparison.OrdinalIgnoreCase) || name.Equals("NHetClus", StringComparison.OrdinalIgnoreCase) || name.Equals("nMajorAlleles", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("MAFall", StringComparison.OrdinalIgnoreCase) || name.Equals("MAFmax", StringComparison.OrdinalIgnoreCase) || name.Equals("maxMinorAllele", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("HomCount", StringComparison.OrdinalIgnoreCase) || name.Equals("MajorHomCount", StringComparison.OrdinalIgnoreCase) || name.Equals("MinorHomCount", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("HetCount", StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, null, new StringToFloatConverter());
            else
                return base.CreateColumn(Utils.ReplaceGenderText(name), columnIndex, textColumnIndex);
        }
    }
}
