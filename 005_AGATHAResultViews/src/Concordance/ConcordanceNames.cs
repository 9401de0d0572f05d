/*
 * Holds fixed texts for concordance results and table columns.
 */
namespace AGATHA_ResultViews.Concordance
{
    internal static class ConcordanceNames
    {
        /// <summary>
        /// Fail and Pass hold the texts Low and High, not their member names; Index and Concordance
        /// each also have a separate key text.
        /// </summary>
        public const string Fail = "Low";
        public const string Marginal = "Marginal";
        public const string Pass = "High";
        public const string IndexColumn = "Index";
        public const string IndexColumnKey = "IndexID";
        public const string BaseColumn = "Base";
        public const string ReferenceColumn = "Reference";
        public const string CalledSnpsColumn = "#SNPs Called";
        public const string ConcordantSnpsColumn = "#Concordant SNPs";
        public const string ConcordanceColumn = "%Concordance";
        public const string ConcordanceColumnKey = "Concordance";
        public const string ResultsColumn = "Results";
    }
}
