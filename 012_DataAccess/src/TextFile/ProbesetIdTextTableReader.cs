/*
 * Reads a table keyed by probeset_id and drops every row that has a missing or blank value.
 */
using DataAccess.Interfaces;
using System.Linq;

namespace DataAccess.TextFile
{
    public class ProbesetIdTextTableReader : TextTableReader, IProbesetIdTextTableReader
    {
        public ProbesetIdTextTableReader()
        {
            IDColumnName = "probeset_id";
        }

        /// <summary>
        /// Returns null instead of a row when valueObjs is null or any value's text is null, empty
        /// or whitespace; values {"1", " "} give null.
        /// </summary>
        protected override TextTableRow CreateRow(string id, object[] valueObjs, int rowIndex)
        {
            if (valueObjs != null)
            {
                var hasEmptyColumn = valueObjs.Any(value =>
                {
                    return string.IsNullOrWhiteSpace(value?.ToString());
                });
                if (!hasEmptyColumn)
                    return base.CreateRow(id, valueObjs, rowIndex);
            }

            return null;
        }
    }
}
