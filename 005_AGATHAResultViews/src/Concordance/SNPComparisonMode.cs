/*
 * Lists the SNP sets a concordance comparison can use: signature, all, or the current summary
 * table.
 */
using System.ComponentModel;
using AGATHA_Resources.Common;

namespace AGATHA_ResultViews.Concordance
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum SNPComparisonMode
    {
        [Description("Signature SNP")]
        SignatureSNPs,
        [Description("All SNP")]
        AllSNPs,
        [Description("Summary table")]
        SNPsFromCurrentTable
    }
}
