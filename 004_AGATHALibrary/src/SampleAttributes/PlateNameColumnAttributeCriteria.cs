/*
 * Checks that plate names and plate barcodes correspond one to one across samples. The base table
 * supplies a barcode and a plate name for each sample ID, with "<empty>" standing for a missing
 * value and all text lowercased and trimmed. Imported attribute rows then replace the plate name
 * of IDs already present while keeping the barcode. InternalCheck first reports any barcode paired
 * with more than one plate name, and only when there is none does it report any plate name paired
 * with more than one barcode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DataAccess.Interfaces;

namespace AGATHA_Library.SampleAttributes
{
    public class PlateNameColumnAttributeCriteria : SimpleColumnAttributeCriteria
    {
        public const string EmptyValuePlaceHolder = "<empty>";

        /// <summary>
        /// Index of the barcode column in base-table rows, front values included; -1 when that
        /// column is absent.
        /// </summary>
        private int _currentBarcodeColumnIndex = -1;

        //<ID(filename), <barcode, plate name>>        
        private readonly Dictionary<string, KeyValuePair<string, string>> _barcodeMap =
            new Dictionary<string, KeyValuePair<string, string>>();

        public PlateNameColumnAttributeCriteria() : base("Plate Name") { }

        public override bool InitializeBaseTableReader(ITableReader baseTableReader)
        {
            // The base call's result is ignored: rows are prepared whenever the barcode column
            // exists, even without a Plate Name column, in which case every plate name stays
            // "<empty>".
            base.InitializeBaseTableReader(baseTableReader);
            // Unlike the plate name column, which is matched by DisplayName, the barcode column is
            // matched by Name, case-insensitively.
            _currentBarcodeColumnIndex = baseTableReader
                .Columns
                .ToList()
                .FindIndex(col =>
                col.Name.Equals("zensaro-plate-barcode", System.StringComparison.InvariantCultureIgnoreCase));
            // Rows may hold front values before the declared columns; the base class counted
            // them for the plate name, and the barcode index skips them the same way.
            if (_currentBarcodeColumnIndex >= 0)
                _currentBarcodeColumnIndex += FrontColumnCount;

            return _currentBarcodeColumnIndex >= 0;
        }

        public override void PreapareBaseTableRow(ITableRow row)
        {
            var plateName = EmptyValuePlaceHolder;
            var barcode = EmptyValuePlaceHolder;

            if (CurrentColumnIndex >= 0)
            {
                string val = (row.ColumnValues[CurrentColumnIndex] ?? string.Empty).ToString();
                plateName = (string.IsNullOrEmpty(val) ? EmptyValuePlaceHolder : val).ToLower().Trim();
            }

            if (_currentBarcodeColumnIndex >= 0)
            {
                string val = (row.ColumnValues[_currentBarcodeColumnIndex] ?? string.Empty).ToString();
                barcode = (string.IsNullOrEmpty(val) ? EmptyValuePlaceHolder : val).ToLower().Trim();
            }

            // Add throws when two base rows share an ID after lowercasing and trimming.
            _barcodeMap.Add(row.ID.ToLower().Trim(), new KeyValuePair<string, string>(barcode, plateName));
        }

        public override void PreapareAttributesRow(ITableRow row)
        {
            var key = row.ID.ToLower().Trim();
            // CurrentColumnIndex now refers to the attributes table, because
            // InitializeAttributesReader ran after the base table was read; this method is reached
            // only when that lookup found the column.
            if (!_barcodeMap.ContainsKey(key)) return;

            var val = (row.ColumnValues[CurrentColumnIndex] ?? string.Empty).ToString();
            var plateName = (string.IsNullOrEmpty(val) ? EmptyValuePlaceHolder : val).ToLower().Trim();

            var current = _barcodeMap[key];
            _barcodeMap[key] = new KeyValuePair<string, string>(current.Key, plateName);
        }

        protected override bool InternalCheck(out string errorMessage)
        {
            if (base.InternalCheck(out errorMessage)) return true;

            // Identical (barcode, plate name) pairs shared by several samples collapse to one, so
            // the counts below are numbers of distinct partners.
            var distinctList = _barcodeMap.Values.Distinct().ToList();

            var accumulator = new Dictionary<string, int>();
            var accumulator2 = new Dictionary<string, int>();

            distinctList.Aggregate(accumulator, (input, p) =>
                {
                    if (input.ContainsKey(p.Key))
                    {
                        input[p.Key] += 1;
                    }
                    else
                    {
                        input[p.Key] = 1;
                    }

                    return input;
                });

            // The "<empty>" plate name is skipped here, so several barcodes without a plate name
            // are not a conflict; an "<empty>" barcode is not skipped in the count above.
            distinctList.Aggregate(accumulator2, (input, p) =>
                {
                    if (p.Value == EmptyValuePlaceHolder)
                        return input;
                    if (input.ContainsKey(p.Value))
                    {
                        input[p.Value] += 1;
                    }
                    else
                    {
                        input[p.Value] = 1;
                    }
                    return input;
                });

            // Example: s1 (b1, p1), s2 (b1, p2), s3 (b2, p1) gives b1 a count of 2, so s1 and s2
            // are listed; p1's count of 2 is reported only when there are no barcode conflicts.
            var wrongBarcode = accumulator.Where(p => p.Value > 1).Select(p => p.Key).ToList();
            var sb = new StringBuilder();
            if (wrongBarcode.Count > 0)
            {
                sb.AppendLine("Imported sample attributes contain different Plate Name for the same barcodes.");
                sb.AppendLine("Sample Filename\tBarcode\tPlate Name");
                var wrongSamplesSb = new StringBuilder();
                foreach (var item in wrongBarcode)
                {
                    _barcodeMap.Where(m => m.Value.Key == item)
                        .ToList()
                        .ForEach(data => wrongSamplesSb.AppendLine(data.Key + "\t" + data.Value.Key + "\t" + data.Value.Value));
                }
                sb.Append(wrongSamplesSb);
            }
            else
            {
                var wrongPlateNames = accumulator2.Where(p => p.Value > 1).Select(p => p.Key).ToList();
                if(wrongPlateNames.Count > 0)
                {
                    sb.AppendLine("Imported sample attributes contain same Plate Name for different barcodes:");
                    sb.AppendLine("Sample Filename\tBarcode\tPlate Name");
                    var wrongSamplesSb = new StringBuilder();
                    foreach (var wrongPlateName in wrongPlateNames)
                    {
                        _barcodeMap.Where(m => m.Value.Value == wrongPlateName)
                            .ToList()
                            .ForEach(data => wrongSamplesSb.AppendLine(data.Key + "\t" + data.Value.Key + "\t" + data.Value.Value));
                    }
                    sb.Append(wrongSamplesSb);
                }
            }

            errorMessage = sb.ToString();
            return string.IsNullOrWhiteSpace(errorMessage);
        }

    }
}
