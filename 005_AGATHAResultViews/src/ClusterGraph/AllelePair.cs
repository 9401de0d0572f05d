/*
 * Keeps an allele pair code and builds a display name with a slash between its letters.
 */
namespace AGATHA_ResultViews.ClusterGraph
{
    public class AllelePair
    {
        public string DisplayName { get; }
        public string PairCode { get; }

        public AllelePair(string pairCode)
        {
            PairCode = pairCode;

            var firstAllele = pairCode[0];
            // "AB" becomes "A/B" and "A" stays "A". Codes of three or more characters keep only
            // the first letter, and an empty code throws.
            var secondAllele = pairCode.Length == 2 ? "/" + pairCode[1] : "";

            DisplayName = firstAllele + secondAllele;
        }
    }
}
