using System;
using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads copy-number region calls, one row per sample and region, keyed by cel_files. The
    /// median log2 ratio is a number, which the CN region and mega region plots plot.
    /// </summary>
    public class CNCallsTextTableReader : TextTableReader, ICNCallsTextTableReader
    {
        public CNCallsTextTableReader()
        {
            IDColumnName = "cel_files";
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            if (name.Equals(CNRegionTableKeys.MedianLog2Ratio, StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(float), columnIndex, textColumnIndex, null, new StringToFloatConverter());
            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
