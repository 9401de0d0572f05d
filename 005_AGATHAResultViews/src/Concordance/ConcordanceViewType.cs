/*
 * Lists concordance views, table or matrix, with Description texts for the type converter.
 */
using System.ComponentModel;
using AGATHA_Resources.Common;

namespace AGATHA_ResultViews.Concordance
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ConcordanceViewType
    {
        [Description("Table")]
        Table,
        [Description("Matrix")]
        Matrix
    }
}
