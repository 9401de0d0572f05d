/*
 * Checks that no two samples share an Alternate Sample Name, with names lowercased and sample IDs
 * lowercased and trimmed. In check-only-existing mode the base table only registers each ID with
 * an empty name, and imported attributes then fill in names for those IDs alone. Otherwise both
 * tables supply names from the column, and attribute rows overwrite base rows. InternalCheck
 * groups IDs by name and reports every name held by more than one ID.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataAccess.Interfaces;

namespace AGATHA_Library.SampleAttributes
{
    public class AlternateSampleNameAttributeCriteria : SimpleColumnAttributeCriteria
    {
        private readonly bool _checkOnlyExistingRows;
        private readonly Dictionary<string, string> _altNamesMapping = new Dictionary<string, string>();
        public AlternateSampleNameAttributeCriteria(bool checkOnlyExistingRows) : base("Alternate Sample Name")
        {
            _checkOnlyExistingRows = checkOnlyExistingRows;
        }

        public override void PreapareAttributesRow(ITableRow row)
        {
            var id = row.ID.ToLower().Trim();
            // In check-only mode, attribute rows for IDs absent from the base table are dropped; a
            // blank name never overwrites a stored one.
            if (_checkOnlyExistingRows && !_altNamesMapping.ContainsKey(id)) return;
            var altName = row.ColumnValues[CurrentColumnIndex]?.ToString().ToLower();
            if (!string.IsNullOrWhiteSpace(altName))
            {
                _altNamesMapping[id] = altName;
            }
        }

        public override void PreapareBaseTableRow(ITableRow row)
        {
            // In check-only mode InitializeBaseTableReader skips the column lookup, so the index
            // is normally -1 here and only the ID is recorded.
            if (CurrentColumnIndex < 0 && _checkOnlyExistingRows)
            {
                _altNamesMapping[row.ID.ToLower().Trim()] = string.Empty;
                return;
            }
            var altName = row.ColumnValues[CurrentColumnIndex]?.ToString().ToLower();
            // Add throws if two base rows share an ID after lowercasing and trimming; a null name
            // is stored and later ignored by InternalCheck.
            _altNamesMapping.Add(row.ID.ToLower().Trim(), altName);
        }

        public override bool InitializeBaseTableReader(ITableReader baseTableReader)
        {
            if (_checkOnlyExistingRows) return true;
            return base.InitializeBaseTableReader(baseTableReader);
        }

        protected override bool InternalCheck(out string errorMessage)
        {
            // A true result from the base means the column was not found, so there is nothing to
            // verify.
            if (base.InternalCheck(out errorMessage)) return true;

            var alternativeNameErrorSb = new StringBuilder();
            var accumulator = new Dictionary<string, List<string>>();

            _altNamesMapping
                .Aggregate(accumulator, (acc, pair) =>
                {
                    if (string.IsNullOrWhiteSpace(pair.Value)) return acc;
                    if (acc.ContainsKey(pair.Value))
                        acc[pair.Value].Add(pair.Key);
                    else
                        acc[pair.Value] = new List<string> { pair.Key };

                    return acc;
                })
                .Where(p => p.Value.Count == 1)
                .ToList()
                .ForEach(p => accumulator.Remove(p.Key));

            if (accumulator.Any())
            {
                alternativeNameErrorSb.AppendLine("Following rows contain duplicated Alternate Sample Name:");
                accumulator.ToList().ForEach(p =>
                {
                    alternativeNameErrorSb.AppendLine(p.Key + ":");
                    p.Value.ForEach(id => alternativeNameErrorSb.AppendLine("\t" + id));
                });
                errorMessage = alternativeNameErrorSb.ToString();
            }

            return string.IsNullOrWhiteSpace(errorMessage);
        }
    }
}
