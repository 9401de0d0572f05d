/*
 * Tests the tab- and comma-separated table readers. Each test feeds text lines through Text and
 * Read into one reader type. It then checks how that reader picks the ID column, types and rounds
 * values, renames columns and sets display names, turns empty or NA values into null, and reports
 * bad rows. Later tests combine readers: custom tables written by TextTableWriter and read back,
 * merged tables, ID filters, per-plate CN metric summaries, and joins that drop repeated columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.TextFile;
using Xunit;

namespace AGATHA.Tests.DataAccessTests
{
    public class TableTextReaderTests
    {
        private static Stream Text(params string[] lines)
        {
            // Lines are joined with "\n" and a trailing newline is added, so the last row also
            // ends with a line break.
            return new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines) + "\n"));
        }

        private static T Read<T>(T reader, params string[] lines) where T : ITextTableReader
        {
            reader.Initialize(Text(lines));
            return reader;
        }

        private static object Value(ITableReaderEx reader, int row, string column)
        {
            // The column is looked up by Name and its ColumnIndex used to index the row values, so
            // tests do not depend on column order. Single throws if the name is missing or appears
            // twice.
            return reader.Rows[row].ColumnValues[reader.Columns.Single(c => c.Name == column).ColumnIndex];
        }

        [Fact]
        public void QCResults_KeyedByCelFiles_WithHeadersTypedValuesAndDisplayNames()
        {
            // The "#%" line becomes a header key and value, and cel_files is the ID column. The
            // escaped "s\#1.CEL" reads back as "s#1.CEL".
            var reader = Read(new QCResultTextTableReader(),
                "#%guid=1234",
                "cel_files\tcomputed_gender\taxiom_signal_contrast_AT_B\taxiom_dishqc_DQC\taxiom_varscore_X",
                "s\\#1.CEL\tfemale\t1.23456\t0.8765432\tv1",
                "s2.CEL\tmale\tNA\t\tv2");

            Assert.Equal("1234", reader.Headers["guid"]);
            Assert.Equal(new[] { "s#1.CEL", "s2.CEL" }, reader.Rows.Select(r => r.ID));
            // The file's computed_gender column is looked up as computed_sex, so the reader
            // renames it.
            Assert.Equal("male", Value(reader, 1, "computed_sex"));
            var contrast = reader.Columns.Single(c => c.Name == "axiom_signal_contrast_AT_B");
            Assert.Equal(typeof(float), contrast.Type);
            // The display name is the part after the column's prefix: axiom_signal_contrast_AT_B
            // gives AT_B.
            Assert.Equal("AT_B", contrast.DisplayName);
            // Contrast values are rounded to three decimals (1.23456 → 1.235) and DQC values to
            // five (0.8765432 → 0.87654). Both "NA" and an empty field read as null.
            Assert.Equal(1.235f, Value(reader, 0, "axiom_signal_contrast_AT_B"));
            Assert.Null(Value(reader, 1, "axiom_signal_contrast_AT_B"));
            Assert.Equal(0.87654f, Value(reader, 0, "axiom_dishqc_DQC"));
            Assert.Null(Value(reader, 1, "axiom_dishqc_DQC"));
            Assert.Equal("X", reader.Columns.Single(c => c.Name == "axiom_varscore_X").DisplayName);
            Assert.Equal("v1", Value(reader, 0, "axiom_varscore_X"));
        }

        [Fact]
        public void PlateSummary_KnownColumnsGetTitlesAndTypes()
        {
            var reader = Read(new PlateSummaryTableReader(),
                "plate_barcode\tplate_qc_result\tplate_num_of_files\tplate_qc_averagecallrate\textra",
                "P1\tPass\t96\t99.1234\t7");

            Assert.Equal("P1", reader.Rows.Single().ID);
            Assert.Equal("Result", reader.Columns.Single(c => c.Name == "plate_qc_result").DisplayName);
            Assert.Equal("Pass", Value(reader, 0, "plate_qc_result"));
            // plate_num_of_files is read as an int and the average call rate as a float rounded to
            // three decimals (99.1234 → 99.123). The unknown extra column stays text, "7".
            Assert.Equal(96, Value(reader, 0, "plate_num_of_files"));
            Assert.Equal("Average call rate for passing samples", reader.Columns.Single(c => c.Name == "plate_qc_averagecallrate").DisplayName);
            Assert.Equal(99.123f, Value(reader, 0, "plate_qc_averagecallrate"));
            Assert.Equal("7", Value(reader, 0, "extra"));
        }

        [Fact]
        public void SnpPerformance_MetricsAreFloatsOtherColumnsText()
        {
            var reader = Read(new SNPPerformanceTextTableReader(),
                "probeset_id\tCR\tn_AA\tConversionType\tgender_check",
                "AX-1\t99.5\t40\tPolyHighResolution\tok");

            Assert.Equal("AX-1", reader.Rows.Single().ID);
            Assert.Equal(99.5f, Value(reader, 0, "CR"));
            // n_AA is a float even though the text is an integer. gender_check is renamed to
            // sex_check.
            Assert.Equal(40f, Value(reader, 0, "n_AA"));
            Assert.Equal("PolyHighResolution", Value(reader, 0, "ConversionType"));
            Assert.Equal("ok", Value(reader, 0, "sex_check"));
        }

        [Fact]
        public void SampleLists_WithAndWithoutAlternativeIdName()
        {
            // This reader keys on "Sample Filename". The alternative reader also accepts cel_files
            // as the ID, even when it is not the first column, while the plain reader throws
            // InvalidDataException on a file that only has cel_files.
            var byName = Read(new SampleFilenameTextTableReader(), "Sample Filename\tcolor", "a.CEL\tred");
            Assert.Equal("a.CEL", byName.Rows.Single().ID);
            Assert.Equal("red", Value(byName, 0, "color"));

            var alternative = Read(new SampleFilenameWithAlternativeNameTextTableReader(), "plate\tcel_files", "P1\tb.CEL");
            Assert.Equal("b.CEL", alternative.Rows.Single().ID);
            Assert.Equal("P1", Value(alternative, 0, "plate"));

            Assert.Throws<InvalidDataException>(() => Read(new SampleFilenameTextTableReader(), "cel_files", "c.CEL"));
        }

        [Fact]
        public void ProbesetIdList_SkipsRowsWithEmptyValues_AlternateReaderKeepsThem()
        {
            var lines = new[] { "probeset_id\tcall", "AX-1\tAA", "AX-2\t", "AX-3\tBB" };
            // AX-2 has an empty call, so ProbesetIdTextTableReader drops it. The alternate reader
            // keeps all three rows with RowIndex 0 to 2.
            Assert.Equal(new[] { "AX-1", "AX-3" }, Read(new ProbesetIdTextTableReader(), lines).Rows.Select(r => r.ID));
            var all = Read(new AlternateProbesetIdTextTableReader(), lines);
            Assert.Equal(3, all.RowCount);
            Assert.Equal(new[] { 0, 1, 2 }, all.Rows.Select(r => r.RowIndex));
        }

        [Fact]
        public void TypeConverter_GivesNumericColumnsTheNarrowestType()
        {
            var reader = new CSVTypeConverterTableReader();
            // The ID column is left out, so five types are listed. "1,234" is quoted and parses as
            // 1234, and the empty count in row b reads as null, so count stays int. 5000000000
            // forces the big column to long, so the 1 in row b becomes 1L. 0.5 makes ratio float,
            // so 2 becomes 2f. The text "x" keeps the name column as string, so 7 stays "7". The
            // all-empty blank column stays string with "".
            reader.Initialize(Text("id,count,big,ratio,name,blank", "a,\"1,234\",5000000000,0.5,x,", "b,,1,2,7,"));
            Assert.Equal(new[] { typeof(int), typeof(long), typeof(float), typeof(string), typeof(string) }, reader.Columns.Select(c => c.Type));
            Assert.True(reader.MoveNext());
            Assert.Equal(new object[] { 1234, 5000000000L, 0.5f, "x", "" }, reader.Current.ColumnValues);
            Assert.True(reader.MoveNext());
            Assert.Equal(new object[] { null, 1L, 2f, "7", "" }, reader.Current.ColumnValues);
        }

        [Fact]
        public void InvalidRows_RaiseInvalidRowRead()
        {
            var reader = new SampleFilenameTextTableReader();
            var errors = new List<RowValidationEventArgs>();
            reader.InvalidRowRead += errors.Add;
            // "\tP2" has no ID, so it is reported as an Error and skipped. "c.CEL" has too few
            // fields, so it is reported as a Warning and kept, with plate set to null. RowIndex 1
            // is the second data line.
            Read(reader, "Sample Filename\tplate", "a.CEL\tP1", "\tP2", "c.CEL");

            Assert.Equal(new[] { "a.CEL", "c.CEL" }, reader.Rows.Select(r => r.ID));
            Assert.Null(Value(reader, 1, "plate"));
            Assert.Equal(2, errors.Count);
            Assert.Equal(1, errors[0].RowIndex);
            Assert.Equal(RowValidationErrorType.MissingID, errors[0].ErrorType);
            Assert.Equal(RowValidationSeverity.Error, errors[0].Severity);
            Assert.Equal(RowValidationErrorType.WrongColumnCount, errors[1].ErrorType);
            Assert.Equal(RowValidationSeverity.Warning, errors[1].Severity);
        }

        [Fact]
        public void CustomTable_KeepsNamedColumnsInItsOrder_WritesAndReadsBack()
        {
            var calls = new CNRegionRefCallsTableReader();
            // The ID is taken from sample_name, and only CN_Region and CN_State are kept, in that
            // order; the other column is dropped.
            calls.Initialize(Text("CN_State\tother\tsample_name\tCN_Region", "2\tx\tS1\tR1", "3\ty\tS2\tR2"));
            Assert.Equal(new object[] { "R1", "2" }, calls.Rows[0].ColumnValues);

            // Initialize with no stream starts an empty table that CreateRow appends to and
            // DeleteRow removes rows from by ID.
            var output = new CustomTableReader("cel_files", new[] { "CN_Region", "CN_State" }, null);
            output.Initialize();
            foreach (var row in calls.Rows)
                output.CreateRow(row.ID + ".CEL", row.ColumnValues);
            output.DeleteRow("S1.CEL");

            var stream = new MemoryStream();
            TextTableWriter.Write(stream, output);
            // Carriage returns are removed so the expected text holds whatever line ending the
            // writer uses.
            Assert.Equal("cel_files\tCN_Region\tCN_State\nS2.CEL\tR2\t3\n", Encoding.UTF8.GetString(stream.ToArray()).Replace("\r", ""));

            stream.Position = 0;
            // When reading back with only CN_State named, that column alone is kept.
            var back = new CustomTableReader("cel_files", new[] { "CN_State" }, null);
            back.Initialize(stream);
            Assert.Equal("S2.CEL", back.Rows.Single().ID);
            Assert.Equal(new object[] { "3" }, back.Rows.Single().ColumnValues);
        }

        [Fact]
        public void MergedAndFilteredTables()
        {
            var first = Read(new SampleFilenameTextTableReader(), "Sample Filename\tplate", "a.CEL\tP1", "b.CEL\tP1");
            var second = Read(new CelFilesTextTableReader(), "cel_files\tcolor\tplate", "b.CEL\tred\t", "c.CEL\tblue\tP2");
            var merged = new MergedTableReader();
            // IDs are united in first-seen order, and the ID column name comes from the first
            // reader. Columns are plate, then color. b.CEL keeps P1 from the first table even
            // though the second table's plate field is blank.
            merged.Initialize(new ITableReader[] { first, second });
            Assert.Equal(new[] { "a.CEL", "b.CEL", "c.CEL" }, merged.Rows.Select(r => r.ID));
            Assert.Equal(new object[] { "P1", "red" }, merged.Rows[1].ColumnValues);
            Assert.Equal("Sample Filename", merged.IDColumnName);

            var copy = new SampleFilenameWithAlternativeNameTextTableReader();
            // This reader is initialized from another reader instead of a stream.
            copy.Initialize(merged);
            Assert.Equal(new object[] { "P2", "blue" }, copy.Rows[2].ColumnValues);

            // The merged reader is reset before the filter reads it again. The filter keeps only
            // requested IDs that exist, so x.CEL produces no row.
            merged.Reset();
            var filter = new IDFilterTableReader();
            filter.Initialize(merged, new HashSet<string> { "c.CEL", "x.CEL" });
            Assert.Equal(new[] { "c.CEL" }, filter.Rows.Select(r => r.ID));
        }

        [Fact]
        public void PlateCNMetrics_CountsSamplesAndControlsPerPlate()
        {
            var report = new[]
            {
                "cel_files\tzensaro-plate-barcode\tcall_rate\tMAPD\tWavinessSD\tCN passes QC\tControl chosen\tNumber of controls for CN tuning\tCN tuned using controls",
                "a.CEL\tP1\t99.5\t0.2\t0.1\tyes\tyes\t2\tyes",
                "b.CEL\tP1\t98\t0.4\t0.1\tno\tyes\t2\tyes",
                "c.CEL\tP2\t97\t0.3\t0.1\tno\tno\t0\tno"
            };
            var reader = new PlateSummaryCNMetricsTableReader();
            // The IDs are plate barcodes, one row per plate. For P1 the counts are 2 samples, 1
            // failing CN QC (b.CEL is "no") and 1 passing.
            reader.Initialize(Text(report), "0.35", null);
            Assert.Equal(new[] { "P1", "P2" }, reader.Rows.Select(r => r.ID));
            Assert.Equal(new object[] { 2, 1, 1, 2, 1, "2", "yes" }, reader.Rows[0].ColumnValues);
            Assert.Equal("Number of samples failing CNQC", reader.Columns[1].DisplayName);

            // Drops the field at index 5, "CN passes QC", from every line including the header.
            var withoutQcColumn = report.Select(l => string.Join("\t", l.Split('\t').Where((_, i) => i != 5))).ToArray();
            reader.Initialize(Text(withoutQcColumn), "0.35", null);
            // Without that column the expected counts follow from MAPD against 0.35: b at 0.4
            // fails, while a at 0.2 and c at 0.3 pass.
            Assert.Equal(new object[] { 1, 0, 1 }, reader.Rows[1].ColumnValues.Take(3));
            Assert.Equal(new object[] { 2, 1, 1 }, reader.Rows[0].ColumnValues.Take(3));
        }

        [Fact]
        public void DuplicateColumnFilter_JoinsByIdAndDropsRepeatedColumns()
        {
            var plates = Read(new PlateSummaryFilteredCRTableReader(), "plate_barcode\tplate_qc_result", "P1\tPass");
            var more = Read(new PlateSummaryFilteredCRTableReader(), "plate_barcode\tplate_qc_result\tnote", "P2\tFail\tn2", "P1\tPass\tn1");
            var reader = new DuplicateColumnFilterReader();
            // Rows are joined by plate barcode. The second table's repeated plate_qc_result is
            // dropped. The last list gives a display-name prefix for each reader, so the second
            // table's note becomes "F note".
            reader.Initialize(new List<ITableReader> { plates, more }, null, new List<string> { null, "F " });

            Assert.Equal(new[] { "plate_qc_result", "note" }, reader.Columns.Select(c => c.Name));
            Assert.Equal("F note", reader.Columns[1].DisplayName);
            Assert.Equal(new object[] { "Pass", "n1" }, reader.Rows[0].ColumnValues);
            // Rows follow the first table's IDs and then new IDs from the second table, so P1
            // comes before P2 even though the second table lists P2 first.
            Assert.Equal(new[] { "P1", "P2" }, reader.AsEnumerable().Select(r => r.ID));
        }
    }
}
