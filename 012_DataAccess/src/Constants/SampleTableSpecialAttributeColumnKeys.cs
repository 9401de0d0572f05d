/*
 * Holds two display names. "Alternate Sample Name" also forms the tail of
 * SampleTableColumnKeys.AlternateSampleName.
 */
namespace DataAccess.Constants
{
    public static class SampleTableSpecialAttributeColumnKeys
    {
        public const string AlternativeSampleNameColumnDisplayName = "Alternate Sample Name";
        public const string PlateNameColumnDisplayName = "Plate Name";
    }
}
