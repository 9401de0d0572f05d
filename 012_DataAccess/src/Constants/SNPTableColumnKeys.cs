/*
 * Names the columns of the SNP table: identifiers, summary rates, QC metrics, genotype counts,
 * cluster means and variances, lettered counts and recommendation flags. The values mix styles:
 * some are snake_case, some dotted, and some contain spaces or percent signs. Many values equal
 * their own C# name while others do not, so search by value when tracing a column. Being const,
 * every value is compiled into referencing assemblies.
 */
namespace DataAccess.Constants
{
    public static class SNPTableColumnKeys
    {
        /// <summary>
        /// This is the same literal as SignatureSnpTableColumnKeys.ProbeSetId but is defined
        /// separately, so changing one does not change the other.
        /// </summary>
        public const string ID = "probeset_id";
        /// <summary>
        /// These four are header-style strings with spaces and a percent sign, unlike the bare
        /// metric names that follow.
        /// </summary>
        public const string Summary_CallRate = "SNP Call Rate";
        public const string Summary_AA = "SNP %AA";
        public const string Summary_AB = "SNP %AB";
        public const string Summary_BB = "SNP %BB";

        public const string MinorAlleleFrequency = "MinorAlleleFrequency";
        /// <summary>
        /// The value is "H.W.p-Value", with dots and a hyphen, not the C# name.
        /// </summary>
        public const string HWPValue = "H.W.p-Value";
        public const string CR = "CR";
        public const string FLD = "FLD";
        public const string HomFLD = "HomFLD";
        public const string HetSO = "HetSO";
        public const string HomRO = "HomRO";
        public const string nMinorAllele = "nMinorAllele";
        public const string Nclus = "Nclus";

        /// <summary>
        /// Each count key is n_ plus a class label. n_NC and n_CN0 cover the NC and CN0 labels that
        /// also have mean keys below.
        /// </summary>
        public const string n_AA = "n_AA";
        public const string n_AB = "n_AB";
        public const string n_BB = "n_BB";
        public const string n_NC = "n_NC";
        public const string n_A = "n_A";
        public const string n_B = "n_B";
        public const string n_CN0 = "n_CN0";

        public const string hemizygous = "hemizygous";
        public const string MMD = "MMD";

        public const string HomHet = "HomHet";

        public const string ConversionType = "ConversionType";

        public const string AFFY_SNP_ID_ANNOT = "affy_snp_id_annot";
        /// <summary>
        /// This forms a key/display pair: the display value swaps the underscores for spaces, so
        /// "dbSNP_RS_ID" becomes "dbSNP RS ID".
        /// </summary>
        public const string AFFY_DBSNP_RS_ID = "dbSNP_RS_ID";
        public const string AFFY_DBSNP_RS_ID_DISPLAY = "dbSNP RS ID";

        /// <summary>
        /// The key "ChangedCall" and the name "Call Modified" share no text, so one cannot be
        /// derived from the other.
        /// </summary>
        public const string HasChangedKey = "ChangedCall";
        public const string HasChangedName = "Call Modified";
        /// <summary>
        /// Mean keys follow &lt;label&gt;.meanX and &lt;label&gt;.meanY, here for AA, AB, BB, A and
        /// B and below for CN0 and NC. For example, label AB gives "AB.meanX".
        /// </summary>
        public const string AAMeanX = "AA.meanX";
        public const string AAMeanY = "AA.meanY";
        public const string ABMeanX = "AB.meanX";
        public const string ABMeanY = "AB.meanY";
        public const string BBMeanX = "BB.meanX";
        public const string BBMeanY = "BB.meanY";
        public const string AMeanX = "A.meanX";
        public const string AMeanY = "A.meanY";
        public const string BMeanX = "B.meanX";
        public const string BMeanY = "B.meanY";

        public const string CN0MeanX = "CN0.meanX";
        public const string CN0MeanY = "CN0.meanY";

        public const string NCMeanX = "NC.meanX";
        public const string NCMeanY = "NC.meanY";

        /// <summary>
        /// Variance keys exist only for BB, AB and AA. The _Z forms append ".Z", so "BB.varX"
        /// becomes "BB.varX.Z".
        /// </summary>
        public const string BBVarX = "BB.varX";
        public const string BBVarY = "BB.varY";
        public const string ABVarX = "AB.varX";
        public const string ABVarY = "AB.varY";
        public const string AAVarX = "AA.varX";
        public const string AAVarY = "AA.varY";
        public const string BBVarX_Z = "BB.varX.Z";
        public const string BBVarY_Z = "BB.varY.Z";
        public const string ABVarX_Z = "AB.varX.Z";
        public const string ABVarY_Z = "AB.varY.Z";
        public const string AAVarX_Z = "AA.varX.Z";
        public const string AAVarY_Z = "AA.varY.Z";

        public const string clustermin = "clustermin";
        public const string MinMean_cp_2 = "MinMean_cp_2";
        public const string minSigBgndDiffHom = "minSigBgndDiffHom";

        /// <summary>
        /// There are twenty-six keys, one per letter A to Z, each "count_ma_" plus the letter.
        /// Nothing here builds them from the prefix, so any code that generates them letter by
        /// letter must produce exactly this text.
        /// </summary>
        public const string count_ma_A = "count_ma_A";
        public const string count_ma_B = "count_ma_B";
        public const string count_ma_C = "count_ma_C";
        public const string count_ma_D = "count_ma_D";
        public const string count_ma_E = "count_ma_E";
        public const string count_ma_F = "count_ma_F";
        public const string count_ma_G = "count_ma_G";
        public const string count_ma_H = "count_ma_H";
        public const string count_ma_I = "count_ma_I";
        public const string count_ma_J = "count_ma_J";
        public const string count_ma_K = "count_ma_K";
        public const string count_ma_L = "count_ma_L";
        public const string count_ma_M = "count_ma_M";
        public const string count_ma_N = "count_ma_N";
        public const string count_ma_O = "count_ma_O";
        public const string count_ma_P = "count_ma_P";
        public const string count_ma_Q = "count_ma_Q";
        public const string count_ma_R = "count_ma_R";
        public const string count_ma_S = "count_ma_S";
        public const string count_ma_T = "count_ma_T";
        public const string count_ma_U = "count_ma_U";
        public const string count_ma_V = "count_ma_V";
        public const string count_ma_W = "count_ma_W";
        public const string count_ma_X = "count_ma_X";
        public const string count_ma_Y = "count_ma_Y";
        public const string count_ma_Z = "count_ma_Z";

        public const string HomMMA = "HomMMA";
        public const string HomMSBD = "HomMSBD";


        public const string HWChisquaredStatistic = "H.W.chisquared.statistic";
        // Hardy-Weinberg statistic used to calculate the P-value for HW.

        public const string FLD_MA = "FLD_MA";
        /// <summary>
        /// MinFLD_MA is "Min" plus FLD_MA's text. HomFLD_MA, HetSO_MA and HomRO_MA likewise add
        /// "_MA" to HomFLD, HetSO and HomRO. All are written out literally.
        /// </summary>
        public const string MinFLD_MA = "MinFLD_MA";

        /// <summary>
        /// _hap variants exist only for HomFLD and HomRO.
        /// </summary>
        public const string HomFLD_hap = "HomFLD_hap";

        public const string HomFLD_MA = "HomFLD_MA";
        public const string HomRO_hap = "HomRO_hap";

        public const string HetSO_MA = "HetSO_MA";

        public const string HomRO_MA = "HomRO_MA";

        public const string HetCount = "HetCount";
        public const string HomCount = "HomCount";

        /// <summary>
        /// These are two separate keys, matching the gender and sex pairs kept side by side in
        /// SampleTableColumnKeys.
        /// </summary>
        public const string gender_metrics = "gender_metrics";
        public const string sex_metrics = "sex_metrics";

        public const string minGenotypeFreqPval = "minGenotypeFreqPval";

        public const string BestProbeset = "BestProbeset";
        public const string BestandRecommended = "BestandRecommended";

        /// <summary>
        /// AFFY_SNP_ID_ANNOT's value is this value plus "_annot".
        /// </summary>
        public const string AffySnpId = "affy_snp_id";
        /// <summary>
        /// The value "Alternate Marker Name" has spaces and shares no wording with the C# name.
        /// </summary>
        public const string AlternateProbeSetName = "Alternate Marker Name";

        public const string PassBACTest = "passBACTest";
        public const string MyRecommended = "MyRecommended";
        public const string MAFall = "MAFall";
        public const string MAFmax = "MAFmax";
        public const string maxMinorAllele = "maxMinorAllele";

        public const string nSamples = "nSamples";
        public const string nCalls = "nCalls";
        public const string nAllelesTested = "nAllelesTested";
        public const string nAllelesDetected = "nAllelesDetected";
        public const string NHetClus = "NHetClus";
        public const string nMajorAlleles = "nMajorAlleles";

        public const string MajorHomCount = "MajorHomCount";
        public const string MinorHomCount = "MinorHomCount";
    }
}
