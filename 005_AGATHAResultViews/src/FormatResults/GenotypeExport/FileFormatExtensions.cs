/*
 * Extension checks on FileFormat used during export validation: IsValid accepts only Txt, Plink,
 * Plink_T and Vcf, and IsPlink accepts only Plink and Plink_T.
 */
namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    public static class FileFormatExtensions
    {
        public static bool IsValid(this FileFormat fileFormat)
        {
            return fileFormat == FileFormat.Txt ||
                   fileFormat == FileFormat.Plink ||
                   fileFormat == FileFormat.Plink_T ||
                   fileFormat == FileFormat.Vcf;
        }

        public static bool IsPlink(this FileFormat fileFormat)
        {
            return fileFormat == FileFormat.Plink ||
                   fileFormat == FileFormat.Plink_T;
        }
    }
}
