/*
 * Five threshold kinds, matching the first five members of AnalysisSetupParameterEnum.
 */
namespace AGATHA_AnalysisSetup
{
    public enum ThresholdTypeEnum
    {
        Float,
        ListSingle,
        ListMultiple,
        ListAll,
        CheckList
    }
}
