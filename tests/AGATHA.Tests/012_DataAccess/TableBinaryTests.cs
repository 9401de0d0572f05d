/*
 * Tests round-tripping tables through the binary table format. An in-memory typed table is written
 * by BinaryTableWriter into separate data and header streams. BinaryTableReader then reads those
 * streams back, first row by row with MoveNext and then by random access with GetRow. A second
 * test saves a sample sheet in both binary and text form and reads it back through
 * SampleInfo.ReadFrom, which resolves its readers from the Bootstrapper container. A third test
 * builds a binary header by hand with unexpected column names and expects it to be rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_Library.DataAccess.Binary;
using DataAccess;
using DataAccess.Binary;
using DataAccess.Interfaces;
using DataAccess.TextFile;
using Unity;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class TableBinaryTests
    {
        /// <summary>Typed rows to write, built on the project's in-memory reader base.</summary>
        private class TypedTable : ListTableReader
        {
            /// <summary>
            /// The first element of each row array is the ID and the rest are column values. The
            /// row index is RowList.Count taken before the add, so rows are numbered 0, 1, 2 in the
            /// order given.
            /// </summary>
            public TypedTable(string idColumn, ITableColumn[] columns, params object[][] rows)
            {
                IDColumnName = idColumn;
                Columns = columns;
                foreach (var row in rows)
                    RowList.Add(new TableRow((string)row[0], row.Skip(1).ToArray(), RowList.Count));
            }
        }

        [Fact]
        public void BinaryTable_WrittenAndReadBack_WithTypesNullsAndRandomAccess()
        {
            // The first column is written with the display name "computed gender", but the
            // assertion after reading expects "computed sex", so the read path renames it.
            var columns = new ITableColumn[]
            {
                new TableColumn<string>("gender", "computed gender", 0), new TableColumn<int>("n", "n", 1),
                new TableColumn<long>("pos", "pos", 2), new TableColumn<float>("cr", "cr", 3), new TableColumn<double>("d", "d", 4)
            };
            // 5000000000 is larger than int can hold, which checks that the long column keeps its
            // full width. AX-2 is null in every column.
            var table = new TypedTable("probeset_id", columns,
                new object[] { "AX-1", "male", 3, 5000000000L, 0.5f, 1.25 },
                new object[] { "AX-2", null, null, null, null, null },
                new object[] { "AX-3", "male", -1, 7L, 2f, -3.0 });
            var data = new MemoryStream();
            var header = new MemoryStream();
            new BinaryTableWriter(table, data, header).Write();

            var reader = new BinaryTableReader();
            // ToArray copies the written bytes into fresh streams, so the reader starts at
            // position 0 whatever position the writer left behind.
            reader.Initialize(new MemoryStream(data.ToArray()), new MemoryStream(header.ToArray()));
            Assert.Equal("probeset_id", reader.IDColumnName);
            Assert.Equal(3, reader.RowCount);
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(long), typeof(float), typeof(double) }, reader.Columns.Select(c => c.Type));
            Assert.Equal("computed sex", reader.Columns[0].DisplayName);

            var rows = new List<object[]>();
            while (reader.MoveNext())
                rows.Add(new object[] { reader.Current.ID }.Concat(reader.Current.ColumnValues).ToArray());
            Assert.Equal(new object[] { "AX-1", "male", 3, 5000000000L, 0.5f, 1.25 }, rows[0]);
            // Nulls in the string, int and long columns come back as null, but missing float and
            // double values come back as NaN.
            Assert.Equal(new object[] { "AX-2", null, null, null, float.NaN, double.NaN }, rows[1]);

            // GetRow uses a zero-based index, so 2 is AX-3. It still works after the sequential
            // read has run off the end, and an index past the last row returns false.
            Assert.True(reader.GetRow(2));
            Assert.Equal("AX-3", reader.Current.ID);
            Assert.Equal(-1, reader.Current.ColumnValues[1]);
            Assert.False(reader.GetRow(3));
            reader.Dispose();
        }

        [Fact]
        public void SampleSheet_SavedAsBinaryAndText_ReadsBackThroughTheContainer()
        {
            // Both readers must be registered before ReadFrom, which resolves them from the
            // container.
            Bootstrapper.Container.RegisterType<ISampleInfoBinaryTableReader, SampleInfoBinaryTableReader>();
            Bootstrapper.Container.RegisterType<ICelFilesTextTableReader, CelFilesTextTableReader>();
            var samples = new List<SampleInfo>
            {
                new SampleInfo("/data/a.CEL", "P1", "A01", "id-a", "arr"),
                new SampleInfo("/data/b.CEL", "P1", "B01", "id-b", "")
            };

            foreach (var binary in new[] { true, false })
            {
                var stream = new MemoryStream();
                if (binary) SampleInfo.SaveToBinary(stream, samples); else SampleInfo.SaveTo(stream, samples);
                var back = SampleInfo.ReadFrom(new MemoryStream(stream.ToArray()), binary);

                // FileName is the last segment of FilePath. The empty ArrayID survives both
                // formats as "".
                Assert.Equal(new[] { "a.CEL", "b.CEL" }, back.Select(s => s.FileName));
                Assert.Equal("/data/b.CEL", back[1].FilePath);
                Assert.Equal(new[] { "P1", "B01", "id-b", "" }, new[] { back[1].PlateBarcode, back[1].WellPosition, back[1].FileIdentifier, back[1].ArrayID });
            }
        }

        [Fact]
        public void SampleSheet_BinaryWithOtherColumns_IsRejected()
        {
            var stream = new MemoryStream();
            // leaveOpen is true, so disposing the writer does not close the stream that is rewound
            // and read afterwards.
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                // An int followed by two length-prefixed strings naming the columns cel_files and
                // plate; the sample reader's Initialize rejects this header.
                writer.Write(0);
                writer.Write("cel_files");
                writer.Write("plate");
            }
            stream.Position = 0;
            Assert.Throws<InvalidSampleTableHeaderException>(() => new SampleInfoBinaryTableReader().Initialize(stream));
        }
    }
}
