/*
 * Seven parameter kinds: the five threshold kinds plus two file-based ones.
 */
namespace AGATHA_AnalysisSetup
{
    public enum AnalysisSetupParameterEnum
    {
        Float,
        ListSingle,
        ListMultiple,
        ListAll,
        CheckList,
        File,
        FileNumericCheckbox
    }
}
