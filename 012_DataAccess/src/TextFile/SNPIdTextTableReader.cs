/*
 * Reads a table keyed by affy_snp_id, or by probeset_id once SwithIDColumnName has run, and drops
 * rows with any blank or missing value.
 */
using DataAccess.Interfaces;
using System.Linq;

namespace DataAccess.TextFile
{
    public class SNPIdTextTableReader : TextTableReader, ISNPIdTextTableReader
    {
        public SNPIdTextTableReader()
        {
            IDColumnName = "affy_snp_id";
        }

        /// <summary>
        /// Only changes IDColumnName; this class has no call that sets it back to affy_snp_id.
        /// </summary>
        public void SwithIDColumnName()
        {
            IDColumnName = "probeset_id";
        }

        /// <summary>
        /// Same filter as the probeset reader: null is returned when valueObjs is null or any
        /// value's text is null, empty or whitespace.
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
