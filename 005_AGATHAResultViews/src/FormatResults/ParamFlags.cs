/*
 * Holds a required/not-required flag for parameters and, in the genotype export namespace, the
 * pedigree field names.
 */
namespace AGATHA_ResultViews.FormatResults
{
    public enum ParamFlags
    {
        NotRequired = 0,
        Required = 1
    }
}

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    /// <summary>
    /// AffectionStatus and SampleName contain spaces, unlike the other names.
    /// </summary>
    public static class PedigreeConstants
    {
        public const string FamilyId = "Family_ID";
        public const string IndividualId = "Individual_ID";
        public const string FatherId = "Father_ID";
        public const string MotherId = "Mother_ID";
        public const string Sex = "Sex";
        public const string AffectionStatus = "Affection Status";
        public const string SampleName = "Sample Filename";
    }
}
