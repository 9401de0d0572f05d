/*
 * Writes small HDF5 files with HDF5DotNet and checks the Zensaro HDF5 readers and the data set
 * editor against them. Each test instance gets its own temp directory, created in the constructor
 * and deleted with its contents in Dispose. WriteTable is called with a parent, a table name,
 * fields and rows given as object arrays in field order. WriteSegmentFile uses it to make a group
 * of two sample tables plus a root table. The tests edit one table into a copy and read it with
 * the fast and plain readers. They also read key-value parameters from a result file and split
 * header lines from a reference model file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HDF5DotNet;
using static AptStandIn.Hdf5Table;
using Xunit;
using Zensaro.Data.Hdf5;
using Zensaro.Data.Hdf5.Hdf5Editor;

namespace AGATHA.Tests.ZensaroData
{
    public class Hdf5Tests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-hdf5-" + Guid.NewGuid().ToString("N"));

        public Hdf5Tests() { Directory.CreateDirectory(_dir); }
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Each field pairs a name with a type code; every row written with these fields gives its
        /// values in the same order: string, int, float.
        /// </summary>
        private static readonly (string, string)[] SegmentFields = { ("chr", "s8"), ("start_position", "i"), ("log2ratio", "f") };
        private static readonly (string, string)[] KeyValFields = { ("key", "s32"), ("val", "s32"), ("type", "i") };

        private string WriteSegmentFile()
        {
            string path = Path.Combine(_dir, "AxiomHMM.cnv.a5");
            var file = H5F.create(path, H5F.CreateMode.ACC_TRUNC);
            var group = H5G.create(file, "cn_segment");
            WriteTable(group, "sample1", SegmentFields, new object[] { "1", 100, 0.25f }, new object[] { "2", 200, -1f }, new object[] { "X", 300, 2f });
            WriteTable(group, "sample2", SegmentFields, new object[] { "7", 700, 0.5f });
            H5G.close(group);
            WriteTable(file, "CN_reference_normal", new[] { ("cel_file", "s16"), ("normal", "s8") }, new object[] { "a.CEL", "FALSE" });
            H5F.close(file);
            return path;
        }

        [Fact]
        public void EditedTable_IsCopiedWhole_AndReadBackByTheReaders()
        {
            string source = WriteSegmentFile();
            string edited = source + ".new";
            // The editor copies the source to the edited path with the cn_segment/sample1 table
            // open for change. SetValue takes row, column and text, and the text is turned into
            // the column's type, so "250" lands as the int 250 and "3" as the float 3.
            using (var editor = new Hdf5DataSetEditor(source, edited, "cn_segment/sample1"))
            {
                editor.SetValue(1, 0, "Y");
                editor.SetValue(1, 1, "250");
                editor.SetValue(2, 2, "3");
                // CloseEditor is called before the editor is disposed, and the checks below read
                // only the edited copy.
                editor.CloseEditor();
            }

            using (var reader = new FastHdf5Reader(edited))
            {
                var root = reader.RootGroup;
                // Children are sorted by ordinal comparison first, so the order the reader lists
                // them in is not part of the check.
                Assert.Equal(new[] { "CN_reference_normal:DATASET", "cn_segment:GROUP" },
                             root.Children.Select(c => c.Name + ":" + c.TypeInString).OrderBy(s => s, StringComparer.Ordinal));
                // Child locations are full paths from the root.
                Assert.Equal(new[] { "/cn_segment/sample1", "/cn_segment/sample2" },
                             root.Children.Single(c => c.Name == "cn_segment").Children.Select(c => c.Location));

                var columns = reader.ReadDataset(CancellationToken.None, "cn_segment", "sample1");
                Assert.Equal(new[] { "chr", "start_position", "log2ratio" }, columns.Select(c => c.Name));
                Assert.Equal(H5TableColumnType.FixedLengthString, columns[0].Type);
                // Only row 1 of chr and start_position and row 2 of log2ratio carry edited values;
                // every other cell keeps its source value.
                Assert.Equal(new[] { "1", "Y", "X" }, columns[0].GetData<string>());
                Assert.Equal(new[] { 100, 250, 300 }, columns[1].GetData<int>());
                Assert.Equal(new[] { 0.25f, -1f, 3f }, columns[2].GetData<float>());
                // The other tables are copied unchanged.
                Assert.Equal(new[] { 700 }, reader.ReadDatasetColumn(CancellationToken.None, "cn_segment", "sample2", "start_position").GetData<int>());
                // The root table is reached with "/" as its group.
                Assert.Equal(new[] { "FALSE" }, reader.ReadDatasetColumn(CancellationToken.None, "/", "CN_reference_normal", "normal").GetData<string>());

                Assert.True(reader.HasDataSet("cn_segment", "sample2"));
                Assert.False(reader.HasDataSet("cn_segment", "sample3"));
                // HasDataSet answers false for a missing table, while ReadDataset on that table
                // throws.
                Assert.ThrowsAny<Exception>(() => reader.ReadDataset(CancellationToken.None, "cn_segment", "sample3"));
            }

            using (var reader = new Hdf5Reader())
            {
                Assert.True(reader.Open(edited));
                // The plain reader opens the edited segment file but reports its kind as UNKNOWN.
                Assert.Equal(Hdf5FileType.UNKNOWN, reader.FileType);
                Assert.True(reader.ContainsDataGroup("cn_segment"));
                SimpleTable table = reader.ReadDataTableToSimpleTable("cn_segment", "sample1");
                Assert.Equal(new[] { "chr", "start_position", "log2ratio" }, table.Columns);
                // Rows come back as object arrays typed per column, so the edited row holds the
                // string Y, the int 250 and the float -1.
                Assert.Equal(new object[] { "Y", 250, -1f }, table.Rows[1]);
                Assert.Equal(new object[] { "a.CEL", "FALSE" }, reader.ReadDataTableToSimpleTable("/", "CN_reference_normal").Rows[0]);
                // A sample without a table is reported as null, which the segment readers skip.
                Assert.Null(reader.ReadDataTableToSimpleTable("cn_segment", "sample3"));
                // A group that is not in the file gives null as well.
                Assert.Null(reader.ReadDataTableToSimpleTable("loh_segment", "sample1"));
            }
        }

        [Fact]
        public void ResultFile_ParametersAreReadPerGroup_AndOtherKindsAreRejected()
        {
            string path = Path.Combine(_dir, "result.a5");
            // The Dset_IO_HDF5_Gdh group holds Header and Algorithm groups, each with a key-value
            // table, plus a Metrics table. A file laid out this way is reported as APT2_RESULT
            // below.
            var file = H5F.create(path, H5F.CreateMode.ACC_TRUNC);
            var gdh = H5G.create(file, "Dset_IO_HDF5_Gdh");
            var header = H5G.create(gdh, "Header");
            WriteTable(header, "_&keyvals", KeyValFields, new object[] { "guid", "1234", 7 }, new object[] { "zensaro-array-type", "Axiom_X", 7 });
            H5G.close(header);
            var algorithm = H5G.create(gdh, "Algorithm");
            WriteTable(algorithm, "_&keyvals", KeyValFields, new object[] { "zensaro-array-type", "other", 7 }, new object[] { "mode", "fast", 99 });
            H5G.close(algorithm);
            WriteTable(gdh, "Metrics", SegmentFields, new object[] { "1", 5, 1f });
            H5G.close(gdh);
            H5F.close(file);

            using (var reader = new Hdf5ResultFileReader())
            {
                Assert.True(reader.Open(path));
                Assert.Equal(Hdf5FileType.APT2_RESULT, reader.FileType);
                // The parameter data set has one table per entry under that group, named after it,
                // and that includes Metrics even though it holds no key-value rows.
                Assert.Equal(new[] { "Header", "Algorithm", "Metrics" }.OrderBy(s => s), reader.GetParameterDataSet().Tables.Cast<System.Data.DataTable>().Select(t => t.TableName).OrderBy(s => s));
                // GetUuid reads the guid key of the named group, here 1234.
                Assert.Equal("1234", reader.GetUuid("Header"));
                // mode appears only in Algorithm, so it is found without naming a group.
                Assert.Equal("fast", reader.GetParameterValue("mode"));
                // Without a group the first table holding the key wins; with one, that group's.
                Assert.Equal("other", reader.GetParameterValue("zensaro-array-type", "Algorithm"));
                // Pairs come back in row order.
                Assert.Equal(new[] { "guid=1234", "zensaro-array-type=Axiom_X" }, reader.GetAllParameters("Header").Select(p => p.Key + "=" + p.Value));
                // A type code above 35 is kept as it is.
                Assert.Equal("99", reader.GetParameterTable("Algorithm").Rows[1]["type"]);
                Assert.Null(reader.GetParameterTable("Missing"));
            }

            using (var refReader = new Hdf5RefModelReader())
            {
                Hdf5FileType type = Hdf5FileType.UNKNOWN;
                // The reference model reader refuses the result file but still reports, through
                // the ref argument, the kind it detected.
                Assert.False(refReader.Open(path, ref type));
                Assert.Equal(Hdf5FileType.APT2_RESULT, type);
            }
            using (var resultReader = new Hdf5ResultFileReader())
            {
                // The result reader returns false, rather than throwing, both for a file of
                // another kind and for a path that does not exist.
                Assert.False(resultReader.Open(WriteSegmentFile()));
                Assert.False(resultReader.Open(Path.Combine(_dir, "missing.a5")));
            }
        }

        [Fact]
        public void RefModel_HeaderLinesAreSplitIntoParameters()
        {
            string path = Path.Combine(_dir, "model.cn_models");
            var file = H5F.create(path, H5F.CreateMode.ACC_TRUNC);
            // Each row of the root Parameters table is one header line. Only lines of the form
            // #%key=value with a single equals sign become parameters, so the line with none and
            // a=b=c are dropped. The trailing % of blank-gender-cel-count=0% is cut off, leaving
            // 0.
            WriteTable(file, "Parameters", new[] { ("Parameter", "s40") },
                       new object[] { "#%male-cel-count=41" }, new object[] { "#%no value here" }, new object[] { "#%a=b=c" }, new object[] { "#%blank-gender-cel-count=0%" });
            var library = H5G.create(file, "AxiomCNLibraryData");
            WriteTable(library, "VCFannotations", new[] { ("ID", "s16"), ("POS", "i") }, new object[] { "AX-1", 10 }, new object[] { "AX-2", 20 });
            H5G.close(library);
            H5F.close(file);

            using (var reader = new Hdf5RefModelReader())
            {
                Assert.True(reader.Open(path));
                Assert.Equal(Hdf5FileType.APT2_REF_MODEL, reader.FileType);
                // The split lines are served as the Header group's parameters.
                Assert.Equal(new[] { "male-cel-count=41", "blank-gender-cel-count=0" }, reader.GetAllParameters("Header").Select(p => p.Key + "=" + p.Value));
                Assert.Equal("41", reader.GetParameterValue("male-cel-count"));
                var annotations = reader.ReadDataTableToSimpleTable("AxiomCNLibraryData", "VCFannotations");
                // Row cells are reached by the position of the column name.
                Assert.Equal(new[] { "AX-1", "AX-2" }, annotations.Rows.Select(r => r[annotations.Columns.IndexOf("ID")]));
                // After Close the reader holds no parameters and returns null.
                reader.Close();
                Assert.Null(reader.GetAllParameters());
            }
        }
    }
}
