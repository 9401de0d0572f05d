/*
 * Builds a small SQLite annotation database and reads it through AnnotationTableReader and
 * InformationTableReader. The database holds an Information key/value table, a Localization table
 * of column titles, a Chromosome table of short names and two Annotations rows. The tests check
 * the array type read from Information and the columns exposed. They also check the row values,
 * with chromosome keys turned into short names, and the rejection of a file without an array type
 * or with no file at all.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using DataAccess.SQLite;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class ReaderAnnotationTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-annot-" + Guid.NewGuid().ToString("N"));

        public ReaderAnnotationTests() { Directory.CreateDirectory(_dir); }
        /// <summary>
        /// Pooled SQLite connections can keep the database file open, so the pools are cleared
        /// before the folder is deleted.
        /// </summary>
        public void Dispose() { SQLiteConnection.ClearAllPools(); Directory.Delete(_dir, true); }

        private static void Execute(SQLiteConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>An annotation file with the tables AnnotationTableReader queries.</summary>
        private string CreateAnnotationFile(bool withArrayType = true)
        {
            var path = Path.Combine(_dir, "test.annot.db");
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                Execute(connection, "create table Information (key text, value text)");
                // Without this row, Information exists but holds no array_type.
                if (withArrayType)
                    Execute(connection, "insert into Information values (@p0, @p1)", "array_type", "Axiom_Test");
                Execute(connection, "create table Localization (colname text, en text)");
                Execute(connection, "insert into Localization values (@p0, @p1)", "Gene_Symbol", "Gene Symbol");
                Execute(connection, "create table Chromosome (key integer, shortname text, name text)");
                // Only key 23 has a short name. AX-2's chromosome 5 has no Chromosome row.
                Execute(connection, "insert into Chromosome values (@p0, @p1, @p2)", 23L, "X", "Chromosome X");
                Execute(connection, "create table Annotations (ProbeSet_ID text, Affy_SNP_ID text, Chromosome integer, Gene_Symbol text, Position integer)");
                Execute(connection, "insert into Annotations values (@p0, @p1, @p2, @p3, @p4)", "AX-1", "Affx-1", 23L, "ABC", 100L);
                Execute(connection, "insert into Annotations values (@p0, @p1, @p2, @p3, @p4)", "AX-2", "Affx-2", 5L, "DEF", 200L);
            }
            return path;
        }

        [Fact]
        public void AnnotationFile_RowsColumnsChromosomeNamesAndLocalizedTitles()
        {
            var path = CreateAnnotationFile();
            Assert.Equal("Axiom_Test", AnnotationTableReader.GetAnnotationType(path));

            using (var reader = new AnnotationTableReader())
            {
                reader.Initialize(path);
                Assert.Equal("Axiom_Test", reader.ArrayType);
                Assert.Equal(2, reader.RowCount);
                // ProbeSet_ID is the row ID and is not a column. The Affy_SNP_ID column appears as
                // "affy_snp_id_annot".
                Assert.Equal(new[] { "affy_snp_id_annot", "Chromosome", "Gene_Symbol", "Position" }, reader.Columns.Select(c => c.Name));
                // The display title comes from the en text of the Localization row for that
                // column.
                Assert.Equal("Gene Symbol", reader.Columns.Single(c => c.Name == "Gene_Symbol").DisplayName);

                var rows = new List<object[]>();
                while (reader.MoveNext())
                    rows.Add(new object[] { reader.Current.ID }.Concat(reader.Current.ColumnValues).ToArray());
                // Chromosome 23 reads back as its short name X.
                Assert.Equal(new object[] { "AX-1", "Affx-1", "X", "ABC", 100L }, rows[0]);
                // Chromosome 5, with no Chromosome row, reads back as the string "5".
                Assert.Equal("5", rows[1][2]);
            }

            using (var reader = new AnnotationTableReader())
            {
                // Passing column names limits the reader to those columns.
                reader.Initialize(path, new[] { "Position" });
                Assert.Equal(new[] { "Position" }, reader.Columns.Select(c => c.Name));
            }

            using (var information = new InformationTableReader())
            {
                information.Initialize(path, "Information");
                Assert.Equal("Axiom_Test", information.GetValue("array_type"));
                // A key that is not in the table gives null rather than an exception.
                Assert.Null(information.GetValue("genome-version"));
            }
        }

        [Fact]
        public void AnnotationFile_WithoutArrayTypeOrMissing_IsRejected()
        {
            var path = CreateAnnotationFile(false);
            Assert.Null(AnnotationTableReader.GetAnnotationType(path));
            using (var reader = new AnnotationTableReader())
                Assert.Throws<Exception>(() => reader.Initialize(path));
            Assert.Throws<FileNotFoundException>(() => AnnotationTableReader.GetAnnotationType(Path.Combine(_dir, "none.db")));
        }
    }
}
