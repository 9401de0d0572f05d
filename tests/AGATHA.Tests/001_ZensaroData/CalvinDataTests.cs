/*
 * Writes a Calvin file into memory and reads it back through the Zensaro Calvin reader and writer.
 * Header builds a data header with one parameter of each integer, float and string kind, plus a
 * parent header. WriteFile writes group g1 holding a nine-column data set and a one-column data
 * set, then an empty group, and returns the bytes. AssertValues checks the nine columns against
 * the same static arrays the writer used. The tests read those bytes by the normal, fast and
 * header-less paths, refuse other or cut-short input, look up single parameters from the raw
 * stream, and compact a file after a data set is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Zensaro.Data.Calvin;
using Xunit;

namespace AGATHA.Tests.ZensaroData
{
    public class CalvinDataTests
    {
        /// <summary>
        /// Shared by WriteFile and the checks below. WriteFile casts entries by index to
        /// Column&lt;T&gt;, so each column's position must match the cast used there. Names, types
        /// and sizes read back are compared with this array in order.
        /// </summary>
        private static readonly IColumn[] Columns =
        {
            new IntColumn("probe_id", 4), new FloatColumn("intensity", 4), new StringColumn("name", 14),
            new WStringColumn("wname", 24), new ByteColumn("b", 1), new UByteColumn("ub", 1),
            new ShortColumn("s", 2), new UShortColumn("us", 2), new UIntColumn("ui", 4)
        };
        /// <summary>
        /// One value per row. The rows cover a large negative int and int.MaxValue, a float above
        /// the int range, an empty string and wide characters outside ASCII.
        /// </summary>
        private static readonly int[] Ids = { 7, -70000, int.MaxValue };
        private static readonly float[] Intensities = { 0.5f, -12.25f, 3e9f };
        private static readonly string[] Names = { "AX-1", "", "ten chars!" };
        private static readonly string[] WNames = { "wide \u00fc\u4e2d", "x", "ten chars!" };

        private static DataHeader Header()
        {
            // The parent is given its file identifier, creation time and locale. The child gets
            // only its data type identifier, and the read-back test compares its other fields with
            // whatever the written object holds.
            var parent = new DataHeader("zensaro-calvin-scan-acquisition", "parent-guid", "2020-01-02T03:04:05Z", "en-US");
            parent.Parameters.Add(new StringParameter("zensaro-array-type", CalvinType.WString, "Axiom_Test", 64));
            var header = new DataHeader("zensaro-calvin-intensity");
            // Each unsigned value lies above the signed maximum of its width (4000000000, 200,
            // 60000) and each signed one is negative, so a read with the wrong signedness would
            // show.
            header.Parameters.Add(new IntParameter("int", -5));
            header.Parameters.Add(new UIntParameter("uint", 4000000000));
            header.Parameters.Add(new ByteParameter("byte", -3));
            header.Parameters.Add(new UByteParameter("ubyte", 200));
            header.Parameters.Add(new ShortParameter("short", -300));
            header.Parameters.Add(new UShortParameter("ushort", 60000));
            header.Parameters.Add(new FloatParameter("float", 1.5f));
            header.Parameters.Add(new StringParameter("text", CalvinType.String, "abc", 16));
            // The parent is read back as level 1 of the header levels and can also be found by its
            // data type identifier.
            header.ParentDataHeaders.Add(parent);
            return header;
        }

        /// <summary>Writes header, two groups, the first with two data sets, into a byte array.</summary>
        private static byte[] WriteFile(DataHeader header)
        {
            using (var ms = new MemoryStream())
            {
                CalvinProcessor p = CalvinProcessor.CreateCalvinData(ms, header);
                var dsParams = new IParameter[] { new StringParameter("units", CalvinType.WString, "counts", 40) };
                // The cursor is disposed before the next data set is created; each row is appended
                // first and then filled one column at a time.
                using (IDataSetCursor cursor = p.CreateDataSet("g1", "values", dsParams, Columns))
                {
                    // Row r gives b = -r - 1, ub = 250 + r, s = -1000 * r, us = 65000 + r and ui =
                    // 4000000000 + r. For r = 2 that is -3, 252, -2000, 65002 and 4000000002, the
                    // last entries AssertValues expects.
                    for (int r = 0; r < 3; r++)
                    {
                        cursor.AppendRow();
                        cursor.SetColumnValue((Column<int>)Columns[0], Ids[r]);
                        cursor.SetColumnValue((Column<float>)Columns[1], Intensities[r]);
                        cursor.SetColumnValue((Column<string>)Columns[2], Names[r]);
                        cursor.SetColumnValue((Column<string>)Columns[3], WNames[r]);
                        cursor.SetColumnValue((Column<sbyte>)Columns[4], (sbyte)(-r - 1));
                        cursor.SetColumnValue((Column<byte>)Columns[5], (byte)(250 + r));
                        cursor.SetColumnValue((Column<short>)Columns[6], (short)(-1000 * r));
                        cursor.SetColumnValue((Column<ushort>)Columns[7], (ushort)(65000 + r));
                        cursor.SetColumnValue((Column<uint>)Columns[8], 4000000000u + (uint)r);
                    }
                }
                // A second data set in the same group with one int column. Row r holds r * r, so
                // rows 0 to 4 hold 0, 1, 4, 9 and 16.
                var single = new IColumn[] { new IntColumn("n", 4) };
                using (IDataSetCursor cursor = p.CreateDataSet("g1", "second", new IParameter[0], single, 2))
                    for (int r = 0; r < 5; r++) { cursor.AppendRow(); cursor.SetColumnValue((Column<int>)single[0], r * r); }
                // A group with no data sets, added after g1, so the groups read back in the order
                // g1, empty.
                p.CreateDataGroup("empty");
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Each column is looked up by a freshly built column of the same name, type and size, not
        /// the instance written, so the read side must match columns by those values.
        /// </summary>
        private static void AssertValues(IDictionary<IColumn, Array> v)
        {
            Assert.Equal(Ids, v.GetColumnValues(new IntColumn("probe_id", 4)));
            Assert.Equal(Intensities, v.GetColumnValues(new FloatColumn("intensity", 4)));
            Assert.Equal(Names, v.GetColumnValues(new StringColumn("name", 14)));
            Assert.Equal(WNames, v.GetColumnValues(new WStringColumn("wname", 24)));
            Assert.Equal(new sbyte[] { -1, -2, -3 }, v.GetColumnValues(new ByteColumn("b", 1)));
            Assert.Equal(new byte[] { 250, 251, 252 }, v.GetColumnValues(new UByteColumn("ub", 1)));
            Assert.Equal(new short[] { 0, -1000, -2000 }, v.GetColumnValues(new ShortColumn("s", 2)));
            Assert.Equal(new ushort[] { 65000, 65001, 65002 }, v.GetColumnValues(new UShortColumn("us", 2)));
            Assert.Equal(new uint[] { 4000000000, 4000000001, 4000000002 }, v.GetColumnValues(new UIntColumn("ui", 4)));
        }

        [Fact]
        public void Written_file_reads_back_header_groups_data_sets_and_values()
        {
            DataHeader written = Header();
            var stream = new MemoryStream(WriteFile(written));
            Assert.True(CalvinProcessor.IsCalvinFormat(stream));

            // The out CalvinData carries the headers and the layout of groups and data sets; the
            // returned processor reads the rows.
            CalvinProcessor p = CalvinProcessor.OpenCalvinData(stream, out CalvinData cd);

            DataHeader h = cd.DataHeader;
            Assert.Equal(("zensaro-calvin-intensity", written.FileIdentifier, written.CreationDateTime, written.Locale),
                (h.DataTypeIdentifier, h.FileIdentifier, h.CreationDateTime, h.Locale));
            // Parameters come back in written order with the same text form and type, so index 0
            // is the int, 1 the uint and 7 the string parameter.
            Assert.Equal(written.Parameters.Select(x => x.ToString()), h.Parameters.Select(x => x.ToString()));
            Assert.Equal(written.Parameters.Select(x => x.Type), h.Parameters.Select(x => x.Type));
            Assert.Equal(-5L, ((IIntegerParameter)h.Parameters[0]).IntegerValue);
            Assert.Equal(4000000000L, ((IIntegerParameter)h.Parameters[1]).IntegerValue);
            Assert.Equal("abc", h.Parameters[7].ValueString);
            // Level 0 is the file's own header and level 1 its parent. The same parent instance
            // comes back when it is looked up by its data type identifier.
            DataHeader parent = cd.DataHeaderLevels[1];
            Assert.Equal(("parent-guid", "Axiom_Test"), (parent.FileIdentifier, parent.Parameters[0].ValueString));
            Assert.Same(parent, cd.DataHeaderLevels["zensaro-calvin-scan-acquisition"]);

            Assert.Equal(new[] { "g1", "empty" }, cd.DataGroups.Select(g => g.Name));
            Assert.Empty(cd.DataGroups["empty"].DataSets);
            DataSet ds = cd.DataGroups["g1"].DataSets[0];
            Assert.Equal(new[] { "values", "second" }, cd.DataGroups["g1"].DataSets.Select(d => d.Name));
            Assert.Equal("units=counts", ds.Parameters.Single().ToString());
            Assert.Equal(Columns.Select(c => (c.Name, c.Type, c.Size)), ds.Columns.Select(c => (c.Name, c.Type, c.Size)));

            Assert.Equal(3u, p.GetDataSetRowCount("g1", "values"));
            AssertValues(p.ReadColumnValues("g1", "values"));
            Assert.Equal(new[] { 0, 1, 4, 9, 16 }, p.ReadColumnValues("g1", "second", new IntColumn("n", 4)));
            // The range arguments 2 and 4 give only rows 2 and 3, that is 2 * 2 = 4 and 3 * 3 = 9,
            // so the first bound is included and the second is not.
            Assert.Equal(new[] { 4, 9 }, p.ReadColumnValues("g1", "second", 2, 4, new IntColumn("n", 4)));
            // A column that is not in the data set and a data set that is not in the group both
            // raise ArgumentException.
            Assert.Throws<ArgumentException>(() => p.ReadColumnValues("g1", "values", new IntColumn("n", 4)));
            Assert.Throws<ArgumentException>(() => p.GetDataSetRowCount("g1", "missing"));
        }

        [Fact]
        public void Fast_read_gives_the_same_values()
        {
            var stream = new MemoryStream(WriteFile(Header()));
            CalvinProcessor p = CalvinProcessor.OpenCalvinData_FastRead(stream, out CalvinData cd);
            Assert.Equal("zensaro-calvin-intensity", cd.DataHeader.DataTypeIdentifier);
            AssertValues(p.ReadColumnValues("g1", "values"));

            using (IDataSetCursor cursor = p.OpenDataSet("g1", "values", 1, true))
            {
                // Columns come back in the order of the names asked for, not the file order, so
                // wname comes first although it is the fourth column.
                Array[] cols = cursor.ReadDataSetColumns_Fast(new[] { "wname", "probe_id", "intensity" }, CancellationToken.None);
                Assert.Equal(WNames, cols[0]);
                Assert.Equal(Ids, cols[1]);
                Assert.Equal(Intensities, cols[2]);
                // An unknown column name raises ArgumentException, and a write through this cursor
                // raises InvalidOperationException.
                Assert.Throws<ArgumentException>(() => cursor.ReadDataSetColumns_Fast(new[] { "nope" }, CancellationToken.None));
                Assert.True(cursor.NextRow());
                Assert.Throws<InvalidOperationException>(() => cursor.SetColumnValue((Column<int>)cursor.Columns[0], 1));
            }

            // Opening without the header still lists the groups and data sets, but the header's
            // type identifier is null instead of the written one.
            CalvinProcessor.OpenCalvinData_NoHeader(new MemoryStream(WriteFile(Header())), out CalvinData noHeader);
            Assert.Equal("null", noHeader.DataHeader.DataTypeIdentifier);
            Assert.Equal(2, noHeader.DataGroups["g1"].DataSets.Count);
        }

        [Fact]
        public void Stream_that_is_not_calvin_is_refused()
        {
            var text = new MemoryStream(Encoding.ASCII.GetBytes("#%affx text file\n"));
            Assert.False(CalvinProcessor.IsCalvinFormat(text));
            Assert.Throws<InvalidDataException>(() => CalvinProcessor.OpenCalvinData(text, out _));

            byte[] bytes = WriteFile(Header());
            bytes[1] = 2; // file format version
            // Changing that one byte is enough for the open to reject the file as invalid data. A
            // stream holding only the first 20 bytes fails with EndOfStreamException instead.
            Assert.Throws<InvalidDataException>(() => CalvinProcessor.OpenCalvinData(new MemoryStream(bytes), out _));
            Assert.Throws<EndOfStreamException>(() => CalvinProcessor.OpenCalvinData(new MemoryStream(WriteFile(Header()), 0, 20), out _));
        }

        [Fact]
        public void Parameter_reader_finds_header_and_parent_parameters()
        {
            DataHeader header = Header();
            var stream = new MemoryStream(WriteFile(header));
            // The parameter lives in the parent header, yet it is found from the raw stream
            // without a full open.
            Assert.True(SpecializedCalvinParameterReader.FindParameter(stream, "zensaro-array-type", out IParameter p));
            Assert.Equal("Axiom_Test", p.ValueString);
            // With the stream moved off the start, the same answer comes back, so the lookup does
            // not depend on where the stream is placed.
            stream.Position = 50;
            Assert.True(SpecializedCalvinParameterReader.FindParameter(stream, "zensaro-array-type", out p));
            Assert.Equal("Axiom_Test", p.ValueString);
            Assert.True(SpecializedCalvinParameterReader.FindParameter(stream, "short", out p));
            Assert.Equal(-300L, ((IIntegerParameter)p).IntegerValue);
            Assert.False(SpecializedCalvinParameterReader.FindParameter(stream, "absent", out p));
            Assert.True(SpecializedCalvinParameterReader.GetFileIdentifier(stream, out string id));
            Assert.Equal(header.FileIdentifier, id);
            // Three bytes of other data give false rather than an exception.
            Assert.False(SpecializedCalvinParameterReader.FindParameter(new MemoryStream(new byte[] { 1, 2, 3 }), "short", out p));
        }

        [Fact]
        public void Compact_drops_removed_data_sets_and_keeps_the_rest()
        {
            // A unique temp path, because Compact takes a file path rather than a stream.
            string path = Path.Combine(Path.GetTempPath(), "agatha-calvin-" + Guid.NewGuid().ToString("N") + ".cel");
            try
            {
                // ReadWrite is needed because the removal is written back through the same stream.
                // Position is reset so the open starts at the first byte.
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    fs.Write(WriteFile(Header()));
                    fs.Position = 0;
                    CalvinProcessor.OpenCalvinData(fs, out _).RemoveDataSet("g1", "second");
                }
                // The length is taken after the removal. Compact must shrink the file further
                // while keeping the values data set and both groups readable.
                long before = new FileInfo(path).Length;
                CalvinFile.Compact(path);
                Assert.True(new FileInfo(path).Length < before);
                using (var fs = File.OpenRead(path))
                {
                    CalvinProcessor p = CalvinProcessor.OpenCalvinData(fs, out CalvinData cd);
                    Assert.Equal(new[] { "values" }, cd.DataGroups["g1"].DataSets.Select(d => d.Name));
                    Assert.Equal(new[] { "g1", "empty" }, cd.DataGroups.Select(g => g.Name));
                    AssertValues(p.ReadColumnValues("g1", "values"));
                }
            }
            finally
            {
                // The static flag and the temp file are reset in finally, so they are restored
                // even when an assertion fails.
                CalvinProcessor.IsBufferPooled = false;
                File.Delete(path);
            }
        }
    }
}
