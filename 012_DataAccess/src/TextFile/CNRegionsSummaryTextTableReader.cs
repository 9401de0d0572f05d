using System;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the copy-number region summary keyed by CN_Region. The sample counts ("Number of
    /// CN 2", "Number of NoCall" and the like) are numbers, which the CN summary table reads.
    /// </summary>
    public class CNRegionsSummaryTextTableReader : TextTableReader, ICNRegionsSummaryTextTableReader
    {
        public CNRegionsSummaryTextTableReader()
        {
            IDColumnName = "CN_Region";
            idColumnAlternativeName = new string[] { "CN Region" };
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (name.StartsWith("Number of ", StringComparison.Ordinal))
                return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, null, new StringToFloatConverter());
            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
