/*
 * Decides, for each header name, how a CN region report column is typed and named. The two
 * sample-count columns become ints through StringToIntConverter. The two status columns keep
 * string values but take display names. Every other name falls through to the base reader's
 * default column.
 */
using DataAccess.Constants;
using DataAccess.Interfaces;
using System;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Reads the copy-number region report of reference creation (CNRef\cnregion.normal_report.txt),
    /// keyed by CN_Region. The known keys get the display names of CNRegionTableKeys, and the
    /// sample counts are ints.
    /// </summary>
    public class CNRegionReportTextTableReader : TextTableReader, ICNRegionReportTextTableReader
    {
        public CNRegionReportTextTableReader()
        {
            IDColumnName = CNRegionTableKeys.CNRegionKey;
            // Lets a report whose key column is headed CNRegion, instead of the key name, still be
            // keyed by region.
            idColumnAlternativeName = new string[] { CNRegionTableKeys.CNRegion };
        }

        protected override TextTableColumn CreateColumn(string name, int columnIndex, int textColumnIndex)
        {
            // The checks run in order and the first match wins; the two count checks ignore case,
            // so a count header in other casing still reads as int.
            if (name.Equals(CNRegionTableKeys.MinNormalSamplesKey, StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(int), columnIndex, textColumnIndex, CNRegionTableKeys.MinNormalSamples, new StringToIntConverter());
            if (name.Equals(CNRegionTableKeys.AvailableNormalSamplesKey, StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(int), columnIndex, textColumnIndex, CNRegionTableKeys.AvailableNormalSamples, new StringToIntConverter());
            // This comparison is ordinal and case-sensitive, so only the exact key spelling gets
            // the display name; any other casing falls through to the base column.
            if (name.Equals(CNRegionTableKeys.NormalCnStateKey))
                return new TextTableColumn(name, typeof(string), columnIndex, textColumnIndex, CNRegionTableKeys.NormalCnState);
            if (name.Equals(CNRegionTableKeys.SampleAvailabilityStatusKey, StringComparison.OrdinalIgnoreCase))
                return new TextTableColumn(name, typeof(string), columnIndex, textColumnIndex, CNRegionTableKeys.SampleAvailabilityStatus);

            // Any name not matched above, including the other report columns, gets the base
            // reader's default column unchanged.
            return base.CreateColumn(name, columnIndex, textColumnIndex);
        }
    }
}
