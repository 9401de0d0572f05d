/*
 * Lists the genotype export file formats: text, Plink, Plink_T and VCF.
 */
namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    public enum FileFormat
    {
        Txt,
        Plink,
        Plink_T,
        Vcf
    }
}
