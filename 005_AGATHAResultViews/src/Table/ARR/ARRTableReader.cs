using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Table.ARR
{
    /// <summary>
    /// The user attributes that the ARR files beside the samples' CEL files hold, one row per
    /// sample (keyed by the sample file name) and one column per attribute. An ARR file names its
    /// arrays by GUID, which is matched to the samples' array IDs. The sample's own ARR file is
    /// read first; the other ARR files of its folder only for arrays still not found.
    /// </summary>
    public class ARRTableReader : IARRTableReader
    {
        private readonly List<ITableRow> _rows = new List<ITableRow>();
        private int _position = -1;

        public ITableColumn[] Columns { get; private set; } = new ITableColumn[0];

        public int RowCount => _rows.Count;

        public string IDColumnName => "cel_files";

        public ITableRow Current => _position >= 0 && _position < _rows.Count ? _rows[_position] : null;

        object System.Collections.IEnumerator.Current => Current;

        public void Initialize(IEnumerable<SampleInfo> samples)
        {
            var sampleList = samples.Where(s => !string.IsNullOrEmpty(s.ArrayID)).ToList();
            var arrayIDs = new HashSet<string>(sampleList.Select(s => s.ArrayID.ToLower()));
            var fileReader = new ARRFileReader(arrayIDs);

            foreach (var sample in sampleList.Where(s => !string.IsNullOrEmpty(s.FilePath)))
            {
                var arrFile = Path.ChangeExtension(sample.FilePath, ".arr");
                if (File.Exists(arrFile))
                    fileReader.ReadArrFile(arrFile);
            }
            foreach (var folder in sampleList.Where(s => !fileReader.ArrayIDsFound.Contains(s.ArrayID.ToLower()) && !string.IsNullOrEmpty(s.FilePath))
                                             .Select(s => Path.GetDirectoryName(s.FilePath)).Distinct())
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) continue;
                foreach (var arrFile in Directory.GetFiles(folder, "*.arr"))
                {
                    fileReader.ReadArrFile(arrFile);
                }
            }

            var columns = fileReader.GetColumns();
            foreach (var column in columns)
            {
                column.Type = GetValueType(column.Types);
            }
            Columns = columns.Cast<ITableColumn>().ToArray();

            _rows.Clear();
            foreach (var sample in sampleList)
            {
                var id = sample.ArrayID.ToLower();
                var values = new object[columns.Length];
                foreach (var column in columns)
                {
                    if (column.Values.TryGetValue(id, out var value))
                        values[column.ColumnIndex] = ConvertValue(value, column.Type);
                }
                _rows.Add(new UserAttributeRow(sample.FileName, values, _rows.Count));
            }
            _position = -1;
        }

        /// <summary>
        /// An attribute that every ARR file calls Int or Float gets that type; any other is text.
        /// </summary>
        private static Type GetValueType(HashSet<string> types)
        {
            if (types.Count == 1 && types.Contains("int")) return typeof(int?);
            if (types.Count == 1 && types.Contains("float")) return typeof(float?);
            return typeof(string);
        }

        private static object ConvertValue(string value, Type type)
        {
            if (type == typeof(int?))
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? (object)i : null;
            if (type == typeof(float?))
                return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? (object)f : null;
            return value;
        }

        public bool MoveNext()
        {
            if (_position < _rows.Count) _position++;
            return _position < _rows.Count;
        }

        public void Reset()
        {
            _position = -1;
        }

        public void Dispose()
        {
            _rows.Clear();
        }
    }
}
