using System.IO;
using System.Linq;
using System.Text;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Writes a table as tab-separated text that TextTableReader reads back: a line with the ID
    /// column name and the column names, then one line per row from the reader's current
    /// position on. Numbers are written in EnglishCulture.
    /// </summary>
    public static class TextTableWriter
    {
        /// <summary>
        /// The stream is left open.
        /// </summary>
        public static void Write(Stream stream, ITableReader reader)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                Write(writer, reader, reader.IDColumnName);
            }
        }

        public static void Write(TextWriter writer, ITableReader reader, string idColumnName)
        {
            var columns = reader.Columns.OrderBy(c => c.ColumnIndex).ToArray();

            writer.WriteLine(string.Join("\t", new[] { idColumnName }.Concat(columns.Select(c => c.Name))));
            while (reader.MoveNext())
            {
                var row = reader.Current;
                writer.WriteLine(string.Join("\t", new[] { row.ID }.Concat(columns.Select(c => Utils.ConvertToString(row.ColumnValues[c.ColumnIndex]) ?? string.Empty))));
            }
            writer.Flush();
        }
    }
}
