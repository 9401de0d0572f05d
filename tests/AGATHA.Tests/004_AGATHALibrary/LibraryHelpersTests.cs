/*
 * Tests helper types of the AGATHA library: comparers that order sample names and chromosomes, a
 * filter that writes and reads lists of file names, checks that imported sample attributes agree
 * with a batch's base table, and a helper that indexes a posterior file by SNP id. Each test
 * builds its input in memory, as lists, streams or the small Table reader below, and asserts on
 * what comes back. The attribute tests share one base table of three CEL files on two barcodes and
 * plates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AGATHA_Library;
using AGATHA_Library.Comparers;
using AGATHA_Library.SampleAttributes;
using DataAccess;
using DataAccess.Interfaces;
using Xunit;

namespace AGATHA.Tests.AGATHALibrary
{
    public class SortingTests
    {
        [Fact]
        public void SampleNames_SortInNaturalOrder()
        {
            var names = new List<string> { "S10_B.CEL", "S2_B.CEL", null, "S2_A.CEL", "S01.CEL", "S1.CEL", "" };
            // The expected order puts S1 before S01 although their numbers are equal, and sorts S2
            // before S10 by value.
            names.Sort(new AlphaNumericComparer(1, -1));
            Assert.Equal(new[] { "S1.CEL", "S01.CEL", "S2_A.CEL", "S2_B.CEL", "S10_B.CEL" }, names.Take(5));
            // Null and empty names only have to end up after the others; their order between
            // themselves is not checked.
            Assert.All(names.Skip(5), n => Assert.True(string.IsNullOrEmpty(n)));
        }

        [Fact]
        public void NamesWithoutDigitsOrGuids_CompareAsText()
        {
            var comparer = new AlphaNumericComparer(-1, 1);
            // The text parts differ at the first letter, so the digits play no part and b sorts
            // after a.
            Assert.True(comparer.Compare("b", "a10") > 0);
            const string g1 = "{9A0E9B36-1F7C-4E60-9D2B-0C5F7E3E0A11}", g2 = "{9A0E9B36-1F7C-4E60-9D2B-0C5F7E3E0A2}";
            // The two braced strings differ only near their ends; the comparer just has to agree
            // in sign with plain string.Compare.
            Assert.Equal(Math.Sign(string.Compare(g1, g2)), Math.Sign(comparer.Compare(g1, g2)));
            // Compared by value, the twenty-digit run would be larger than 9; the expected result
            // matches comparing as text, since '1' comes before '9'.
            Assert.True(comparer.Compare("a12345678901234567890", "a9") < 0);
        }

        [Fact]
        public void Chromosomes_NumbersFirstThenNames()
        {
            var chromosomes = new List<string> { "X", "10", "MT", "2", "Y", "1" };
            chromosomes.Sort(new ChromosomePositionComparer());
            // Numbered chromosomes come first in numeric order (2 before 10), then the named ones
            // alphabetically.
            Assert.Equal(new[] { "1", "2", "10", "MT", "X", "Y" }, chromosomes);
        }
    }

    public class FileListFilterTests
    {
        [Fact]
        public void WrittenList_LoadsBackWithProgress()
        {
            var filter = new FileListFilter("Selected", "cel_files");
            var written = new MemoryStream();
            var steps = new List<double>();
            filter.WriteToStream(written, new[] { "a.CEL", "b.CEL", "a.CEL" }, (s, e) => steps.Add(e.Progress));
            // The duplicate a.CEL still counts as a step: three names give progress 1/3, 2/3 and
            // 1.
            Assert.Equal(new[] { 1 / 3.0, 2 / 3.0, 1.0 }, steps);

            // A "#%" header, a blank line and a row with a second tab-separated column are added,
            // so LoadValues must skip the header and blank line, keep only the first column and
            // drop the duplicate.
            var text = "#%guid=x\n" + Encoding.UTF8.GetString(written.ToArray()) + "\nc.CEL\textra\n";
            var loaded = new FileListFilter("Loaded", "cel_files");
            var values = loaded.LoadValues(new MemoryStream(Encoding.UTF8.GetBytes(text)));

            // Values are sorted before comparing because their order is not part of what is
            // checked.
            Assert.Equal(new[] { "a.CEL", "b.CEL", "c.CEL" }, values.OrderBy(v => v));
            Assert.Same(values, loaded.Values);
        }

        [Fact]
        public void FilterWithoutName_IsRefused()
        {
            // Assert.Throws needs exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new FileListFilter("", "cel_files"));
        }
    }

    public class SampleAttributesTests
    {
        /// <summary>In-memory table handed to the criteria as the base table or the imported attributes.</summary>
        private class Table : ITableReader
        {
            private readonly List<ITableRow> _rows;
            /// <summary>
            /// Starting at -1 makes the first MoveNext land on row 0; Current is null before it and
            /// after the last row.
            /// </summary>
            private int _index = -1;

            public Table(string[] columns, params string[][] rows)
            {
                Columns = columns.Select((c, i) => (ITableColumn)new TableColumn<string>(c, c, i)).ToArray();
                // The first string of each row is its ID (the CEL name); the rest become the row's
                // column values.
                _rows = rows.Select((r, i) => (ITableRow)new TableRow(r[0], r.Skip(1).Cast<object>().ToArray(), i)).ToList();
            }

            public ITableColumn[] Columns { get; }
            public int RowCount => _rows.Count;
            public string IDColumnName => "cel_files";
            public ITableRow Current => _index >= 0 && _index < _rows.Count ? _rows[_index] : null;
            object IEnumerator.Current => Current;
            public bool MoveNext() => ++_index < _rows.Count;
            public void Reset() => _index = -1;
            public void Dispose() { }
        }

        /// <summary>
        /// Initialize must run before CheckAllCriterias, which returns every failure in one
        /// message.
        /// </summary>
        private static bool Check(ITableReader baseTable, ITableReader attributes, out string message, params ISampleAttributeCriteria[] criterias)
        {
            var helper = new SampleAttributesHelper(baseTable, attributes, criterias);
            helper.Initialize();
            return helper.CheckAllCriterias(out message);
        }

        /// <summary>
        /// a and b share barcode B1 and plate P1; c has B2 and P2.
        /// </summary>
        private static Table BaseTable() => new Table(new[] { "zensaro-plate-barcode", "Plate Name" },
            new[] { "a.CEL", "B1", "P1" }, new[] { "b.CEL", "B1", "P1" }, new[] { "c.CEL", "B2", "P2" });

        [Fact]
        public void ConsistentImport_PassesAllCriterias()
        {
            // A.cel still matches a.CEL, and Q1 and Q2 map one-to-one onto B1 and B2, so renaming
            // the plates is consistent.
            var attributes = new Table(new[] { "Plate Name", "Alternate Sample Name" },
                new[] { "A.cel", "Q1", "x" }, new[] { "b.CEL", "Q1", "y" }, new[] { "c.CEL", "Q2", "" });
            Assert.True(Check(BaseTable(), attributes, out var message,
                new PlateNameColumnAttributeCriteria(), new AlternateSampleNameAttributeCriteria(false)));
            Assert.Equal(string.Empty, message);
        }

        [Fact]
        public void OneBarcodeWithTwoPlateNames_Fails()
        {
            var attributes = new Table(new[] { "Plate Name" }, new[] { "a.CEL", "Q1" }, new[] { "b.CEL", "Q9" });
            Assert.False(Check(BaseTable(), attributes, out var message, new PlateNameColumnAttributeCriteria()));
            Assert.Contains("different Plate Name for the same barcodes", message);
            // The offending row is reported in lower case as file, barcode and plate, separated by
            // tabs.
            Assert.Contains("b.cel\tb1\tq9", message);
        }

        [Fact]
        public void OnePlateNameForTwoBarcodes_Fails()
        {
            // c.CEL (B2) takes P1, which B1 already holds; new.CEL is not in the base table, so it
            // is left out of the message.
            var attributes = new Table(new[] { "Plate Name" }, new[] { "c.CEL", "P1" }, new[] { "new.CEL", "P5" });
            Assert.False(Check(BaseTable(), attributes, out var message, new PlateNameColumnAttributeCriteria()));
            Assert.Contains("same Plate Name for different barcodes", message);
            Assert.DoesNotContain("new.cel", message);

            // a base table whose rows hold a front value before the declared columns
            var withFrontValue = new Table(new[] { "zensaro-plate-barcode", "Plate Name" },
                new[] { "a.CEL", "front", "B1", "P1" }, new[] { "c.CEL", "front", "B2", "P2" });
            attributes = new Table(new[] { "Plate Name" }, new[] { "c.CEL", "P1" });
            Assert.False(Check(withFrontValue, attributes, out message, new PlateNameColumnAttributeCriteria()));
            // The message still shows b2 and p1, so the extra leading value is not taken as the
            // barcode.
            Assert.Contains("c.cel\tb2\tp1", message);
        }

        [Fact]
        public void DuplicatedAlternateNames_FailOnlyForKnownSamplesWhenAsked()
        {
            // Same and same differ only in case; x.CEL is not in the base table.
            Table Attributes() => new Table(new[] { "Alternate Sample Name" },
                new[] { "a.CEL", "Same" }, new[] { "x.CEL", "same" }, new[] { "b.CEL", "other" });

            Assert.False(Check(BaseTable(), Attributes(), out var message, new AlternateSampleNameAttributeCriteria(false)));
            // With false, the duplicated name is listed in lower case, each of its samples on its
            // own tab-indented line.
            Assert.Contains("same:" + Environment.NewLine + "\ta.cel" + Environment.NewLine + "\tx.cel", message);

            // With true, only samples of the base table count, so a.CEL alone holds the name and
            // the check passes.
            Assert.True(Check(BaseTable(), Attributes(), out _, new AlternateSampleNameAttributeCriteria(true)));
        }
    }

    public class PosteriorFileHelperTests
    {
        /// <summary>
        /// Holds a "#%" header, CRLF and LF line ends, an empty line and a non-ASCII id, so byte
        /// offsets differ from character counts.
        /// </summary>
        private const string Posteriors =
            "\uFEFF#%guid=1\r\n#%note=é\r\nid\tBB\tAB\tAA\r\nAX-1\t1,2\t3,4\t5,6\r\n\r\nAX-2é\t7\t8\t9\nAX-3\t0\t0\t0";

        [Fact]
        public void SnpOffsets_PointAtTheirLines_AndSurviveTheCache()
        {
            var bytes = new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(Posteriors.Substring(1))).ToArray();
            var stream = new MemoryStream(bytes);
            var index = PosteriorFileHelper.CacheAllSNPs(stream, true);

            Assert.Equal(new[] { "AX-1", "AX-2é", "AX-3" }, index.Keys.OrderBy(k => k, StringComparer.Ordinal));
            foreach (var pair in index)
            {
                // Each value is a byte offset; the line read there must start with its key and a
                // tab. The reader leaves the stream open for the next pair.
                stream.Seek(pair.Value, SeekOrigin.Begin);
                using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                    Assert.StartsWith(pair.Key + "\t", reader.ReadLine());
            }

            var cache = new MemoryStream();
            PosteriorFileHelper.WriteCache(index, cache);
            // Both sides are ordered by key because dictionary order is not guaranteed.
            Assert.Equal(index.OrderBy(p => p.Key, StringComparer.Ordinal),
                PosteriorFileHelper.ReadCache(new MemoryStream(cache.ToArray())).OrderBy(p => p.Key, StringComparer.Ordinal));
        }

        [Fact]
        public void IdColumnAfterTheFirst_IsUsed_AndMissingIdIsRefused()
        {
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("BB\tprobeset_id\n1\tAX-9\n"));
            // The id column is found by its name even when it is not first.
            Assert.Equal(new[] { "AX-9" }, PosteriorFileHelper.CacheAllSNPs(stream, false).Keys);

            var noId = new MemoryStream(Encoding.UTF8.GetBytes("BB\tAB\n1\t2\n"));
            Assert.Throws<Exception>(() => PosteriorFileHelper.CacheAllSNPs(noId, false));
        }
    }
}
