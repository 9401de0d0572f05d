/*
 * Checks the result viewer's table logic on a batch written to a fresh temp folder. CreateBatch
 * fills an AnalysisResult with a QC results text file and a binary probeset summary table.
 * ReadRows turns a table reader's records into RowVMs plus one column's values, and Apply
 * refreshes a column's filter and keeps the IDs of the rows it passes. The tests put filters,
 * sorters, saved view settings and probeset lists on those rows, while the last two build RowVMs
 * directly for selection and joined lookups. The folder is made in the constructor and deleted
 * with its contents in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA.Tests.AxiomAPTAnalysisBLTests;
using AGATHA_Library;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Binary;
using DataAccess.Interfaces;
using DataAccess.Services;
using Xunit;

namespace AGATHA.Tests.AGATHAResultViews
{
    /// <summary>
    /// The table logic of the result viewer over a batch the test writes. The table view models
    /// themselves build their columns with a header width measured by WPF text layout, which does
    /// not load here; the tests therefore take the rows and columns from the same readers the
    /// tables read (AnalysisResult.GetSampleTableReader / GetSNPSummaryTableReader) and put them in
    /// the viewer's row and column model, as TableVM does.
    /// </summary>
    public class TableTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" form keeps each test's folder apart from those of other runs.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "agatha-table-" + Guid.NewGuid().ToString("N"));
        private readonly string _batch;

        public TableTests()
        {
            // Only the path of the batch folder is set here, and the constructor creates just its
            // parent; CreateBatch hands this path to the workflow as both suitcase and output
            // path.
            _batch = Path.Combine(_dir, "Batch1");
            Directory.CreateDirectory(_dir);
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>Probeset summary rows to write with the binary table writer.</summary>
        private class SummaryTable : ListTableReader
        {
            /// <summary>
            /// Each row array holds the probeset ID first and then one value per column, in column
            /// order: { "AX-3", 99.5f, 10 } gives ID "AX-3" and values [99.5f, 10]. RowList.Count,
            /// read before the add, numbers the rows 0, 1, 2 in the order given.
            /// </summary>
            public SummaryTable(params object[][] rows)
            {
                IDColumnName = "probeset_id";
                // The column indexes 0 and 1 are the positions of CR and n_AA in each row's value
                // array, so they must follow the order of the values passed to the constructor.
                Columns = new ITableColumn[] { new TableColumn<float>("CR", "CR", 0), new TableColumn<int>("n_AA", "n_AA", 1) };
                foreach (var row in rows)
                    RowList.Add(new TableRow((string)row[0], row.Skip(1).ToArray(), RowList.Count));
            }
        }

        /// <summary>A float column of fixed width, so no header text is measured.</summary>
        private class FloatColumn : FloatNormalColumnVM
        {
            /// <summary>
            /// The values come in already read, one per row, instead of being loaded from the
            /// batch; key fills both of the first two base arguments.
            /// </summary>
            public FloatColumn(string key, IAnalysisResult result, float[] values) : base(key, key, null, result, values) { }
            public override double DefaultWidth => 60;
        }

        /// <summary>A string column of fixed width, so no header text is measured.</summary>
        private class StringColumn : StringNormalColumnVM
        {
            /// <summary>
            /// Unlike FloatColumn this passes no analysis result; the joined-barcode test needs
            /// only the values.
            /// </summary>
            public StringColumn(string key, string[] values) : base(key, key, null, null, values) { }
            public override double DefaultWidth => 60;
        }

        /// <summary>
        /// Returns an AnalysisResult whose files are written and whose info is saved; the caller
        /// disposes it, as each test does with using.
        /// </summary>
        private IAnalysisResult CreateBatch()
        {
            // The fake's Values dictionary supplies the workflow settings below, with both paths
            // pointing at the batch folder.
            var wf = Fake<IWorkflowInfo>.Create(out var fake);
            fake.Values = new ConcurrentDictionary<string, object>
            {
                ["SuitcaseFilePath"] = _batch, ["OutputPath"] = _batch, ["BatchName"] = "Batch1",
                ["ChipType"] = "Axiom_Test", ["ArrayTypeName"] = "Axiom_Test", ["ArrayTypePackageName"] = "Axiom_Test.r1",
                ["WorkflowMode"] = WorkflowMode.FromLegacy(WorkflowType.automated_qc),
                ["WorkflowGuid"] = Guid.NewGuid(), ["BatchId"] = Guid.NewGuid(), ["Profile"] = "Default",
            };
            var result = AnalysisResult.Create(wf);
            // Four samples, tab separated under a header, in the unsorted order s10, s9, s2, ctrl;
            // the sample table reader returns them in this order, and the sorting asserts
            // rearrange it.
            using (var writer = new StreamWriter(result.GetNewDestinationStream(@"QC\Geno-qcResults.txt")))
                writer.Write("cel_files\taxiom_dishqc_DQC\ns10.CEL\t0.95\ns9.CEL\t0.71\ns2.CEL\t0.88\nctrl.CEL\t0.90\n");
            // The binary table takes two streams, data and header; both are disposed only after
            // Write has returned.
            var data = result.GetNewDestinationStream(@"AxiomAnalysisSuiteData\SNPSummaryTable.bin");
            var header = result.GetNewDestinationStream(@"AxiomAnalysisSuiteData\SNPSummaryTable.header.bin");
            // Rows go in as AX-3, AX-1, AX-2 with CR 99.5, 97.0 and 100; the probeset test reads
            // them back in this order, so cr[1] is 97.0.
            new BinaryTableWriter(new SummaryTable(
                new object[] { "AX-3", 99.5f, 10 }, new object[] { "AX-1", 97.0f, 4 }, new object[] { "AX-2", 100f, 0 }), data, header).Write();
            data.Dispose();
            header.Dispose();
            // SaveInfo runs after both tables are written and their streams closed.
            result.SaveInfo();
            return result;
        }

        /// <summary>The rows of a reader as TableVM keeps them, with the values of one column.</summary>
        private static RowVM[] ReadRows(ITableReader reader, string columnName, out object[] values)
        {
            // Single throws unless exactly one column has this name; its ColumnIndex picks the
            // same position from every record.
            var index = reader.Columns.Single(c => c.Name == columnName).ColumnIndex;
            var rows = new List<RowVM>();
            var columnValues = new List<object>();
            while (reader.MoveNext())
            {
                // The row index is the running count, so rows are numbered 0 to n-1 in reader
                // order; Values gets an array copy of the record's values.
                rows.Add(new RowVM(reader.Current.ID, rows.Count) { Values = reader.Current.ColumnValues.ToArray() });
                columnValues.Add(reader.Current.ColumnValues[index]);
            }
            // values[i] belongs to rows[i], so a column can be built from them in row order.
            values = columnValues.ToArray();
            return rows.ToArray();
        }

        /// <summary>
        /// Rebuilds the column's current filter from its Filters list and keeps, in input order,
        /// the IDs of rows it accepts; the tests add filters first and call this afterwards.
        /// </summary>
        private static string[] Apply(ColumnVM column, IEnumerable<RowVM> rows)
        {
            column.UpdateFilter(false);
            return rows.Where(r => column.CurrentFilter.Filter(r)).Select(r => r.ID).ToArray();
        }

        [Fact]
        public void SampleTable_FromBatch_FiltersByTextAndNumberRange_AndSortsAlphanumerically()
        {
            using (var result = CreateBatch())
            {
                // The DQC values come back as boxed floats, which is why Cast<float> can unbox
                // them further down.
                var rows = ReadRows(result.GetSampleTableReader(), "axiom_dishqc_DQC", out var dqcText);
                Assert.Equal(new[] { "s10.CEL", "s9.CEL", "s2.CEL", "ctrl.CEL" }, rows.Select(r => r.ID));

                var id = new IDColumnVM("Sample Filename", "SampleID", null, result);
                // Names sort with their numbers compared by value, so s2 comes before s9 and s9
                // before s10, where ordinal order would give s10, s2, s9; "ctrl" comes before all
                // of them.
                var ascending = rows.OrderBy(r => r, new TableSorter(id, ColumnSortDirection.Ascending)).Select(r => r.ID);
                Assert.Equal(new[] { "ctrl.CEL", "s2.CEL", "s9.CEL", "s10.CEL" }, ascending);
                var descending = rows.OrderBy(r => r, new TableSorter(id, ColumnSortDirection.Descending)).Select(r => r.ID);
                Assert.Equal(new[] { "s10.CEL", "s9.CEL", "s2.CEL", "ctrl.CEL" }, descending);

                // Neither filter matches both s10.CEL and ctrl.CEL, yet both pass: without
                // FilterMode set, a row passes when any filter matches. Matching ignores case,
                // since "S1" finds s10.CEL and "ctrl.cel" equals ctrl.CEL.
                id.Filters.Add(new StringFilterVM(null, StringFilterVM.ContainsMode, "S1"));
                id.Filters.Add(new StringFilterVM(null, StringFilterVM.EqualsMode, "ctrl.cel"));
                Assert.Equal(new[] { "s10.CEL", "ctrl.CEL" }, Apply(id, rows));

                var dqc = new FloatColumn("axiom_dishqc_DQC", result, dqcText.Cast<float>().ToArray());
                // And mode needs every filter: s10 at 0.95 fails < 0.9, s9 at 0.71 fails >= 0.8
                // and ctrl at 0.90 fails the strict < 0.9, leaving only s2 at 0.88.
                dqc.FilterMode = ColumnFilterMode.And;
                dqc.Filters.Add(new NumberFilterVM(SupportedColumnValueType.Float) { SelectedMode = NumberFilterVM.GreaterOrEqualMode, FilterString = "0.8" });
                dqc.Filters.Add(new NumberFilterVM(SupportedColumnValueType.Float) { SelectedMode = NumberFilterVM.LessMode, FilterString = "0.9" });
                Assert.Equal(new[] { "s2.CEL" }, Apply(dqc, rows));
            }
        }

        [Fact]
        public void SavedTableView_RestoresColumnsAndFilters()
        {
            using (var result = CreateBatch())
            {
                var rows = ReadRows(result.GetSampleTableReader(), "axiom_dishqc_DQC", out _);
                // The hidden state and order index set here are what the saved column setting must
                // carry through the text round trip.
                var id = new IDColumnVM("Sample Filename", "SampleID", null, result) { IsVisible = false, ColumnOrderIndex = 3 };
                id.Filters.Add(new StringFilterVM(null, StringFilterVM.NotContainMode, "ctrl"));
                id.UpdateFilter(false);

                var view = new TableViewSettingVM("Mine", false);
                view.ColumnSettings.Add(new ColumnSetting(id));
                view.FilterSettings.AddRange(id.Filters.Select(f => FilterSetting.CreateFilterSetting(id, f)));
                // The view is written out with ToString and read back with Parse, so everything
                // checked below has gone through that text form.
                var saved = TableViewSettingVM.Parse(view.ToString());

                Assert.Equal("Mine", saved.Name);
                Assert.False(saved.IsDefault);
                var column = saved.ColumnSettings.Single();
                Assert.Equal(("SampleID", 3, false), (column.ColumnKey, column.ColumnOrderIndex, column.IsVisible));

                // This fresh column gets its filters only from the parsed settings; without them
                // Apply would keep all four rows instead of three.
                var restored = new IDColumnVM("Sample Filename", "SampleID", null, result);
                foreach (var filter in saved.FilterSettings)
                    restored.Filters.Add(filter.CreateFilterVM(restored, result, null));
                Assert.Equal(new[] { "s10.CEL", "s9.CEL", "s2.CEL" }, Apply(restored, rows));
                // TryParse returns false for this short text instead of throwing.
                Assert.False(TableViewSettingVM.TryParse("Mine|True", out _));
            }
        }

        [Fact]
        public void ProbesetList_SavedImportedExportedAndRemoved_FiltersTheProbesetTable()
        {
            using (var result = CreateBatch())
            {
                var rows = ReadRows(result.GetSNPSummaryTableReader(), "CR", out var cr);
                Assert.Equal(new[] { "AX-3", "AX-1", "AX-2" }, rows.Select(r => r.ID));
                Assert.Equal(97.0f, cr[1]);

                // Save: the tab stores the IDs of the shown rows under "snpLists/<name>". (A
                // genotyping batch has a SNPolisher folder; the list names are read from it too.)
                Directory.CreateDirectory(Path.Combine(result.FilePath, "SNPolisher"));
                // The list is stored under the mixed-case name "snpLists/Mine.ps" with two of the
                // three IDs.
                result.SNPListManager.CreateOrUpdateSnpList("snpLists/Mine.ps", new HashSet<string> { "AX-3", "AX-2" });
                var id = new IDColumnVM("probeset_id", "probeset_id", null, result);
                // The name is given in lower case and FilterString comes back in the stored
                // spelling, so list names are matched ignoring case.
                var inList = new ProbesetFilterVM(result, null, StringFilterVM.InProbesetListMode, "snplists/mine.ps");
                Assert.Equal("snpLists/Mine.ps", inList.FilterString);
                id.Filters.Add(inList);
                // Only rows whose IDs are in the list pass, in row order: AX-3 and AX-2, not AX-1.
                Assert.Equal(new[] { "AX-3", "AX-2" }, Apply(id, rows));

                // Import: a file's probeset IDs become the list named after the file.
                var import = Path.Combine(_dir, "picked.txt");
                // A "probeset_id" header line followed by the one ID.
                File.WriteAllLines(import, new[] { "probeset_id", "AX-1" });
                result.SNPListManager.CreateOrUpdateSnpList("snpLists/picked.txt", SNPList.LoadValues(File.OpenRead(import)));
                id.Filters.Clear();
                // NotInProbesetListMode inverts the match: AX-1, the only imported ID, is dropped.
                id.Filters.Add(new ProbesetFilterVM(result, null, StringFilterVM.NotInProbesetListMode, "snpLists/picked.txt"));
                Assert.Equal(new[] { "AX-3", "AX-2" }, Apply(id, rows));

                // Export writes the list to the chosen file.
                var export = Path.Combine(_dir, "export.ps");
                result.SNPListManager.ExportSnpList(export, "snpLists/Mine.ps");
                // The first line of the exported file is skipped and the rest sorted, so the test
                // relies neither on that line nor on the order of IDs.
                Assert.Equal(new[] { "AX-2", "AX-3" }, File.ReadAllLines(export).Skip(1).OrderBy(v => v));

                // Remove: a filter on a removed list is no longer valid and matches nothing.
                result.SNPListManager.RemoveSnpListName("snpLists/Mine.ps");
                // The filter made earlier reports the removal through IsValid without being
                // rebuilt.
                Assert.False(inList.IsValid);
                id.Filters.Clear();
                id.Filters.Add(new ProbesetFilterVM(result, null, StringFilterVM.InProbesetListMode, "snpLists/Mine.ps"));
                // A new filter on the removed name passes no row at all, rather than all rows.
                Assert.Empty(Apply(id, rows));
            }
        }

        [Fact]
        public void RowCollection_SelectionRaisesItsEventsAndSurvivesAReset()
        {
            var rows = Enumerable.Range(0, 4).Select(i => new RowVM("r" + i, i)).ToArray();
            var collection = new RowCollection();
            collection.Reset(rows);
            var changes = new List<bool>();
            // Records HasSelection from each event from here on; the Reset above is not counted.
            collection.RowsSelectionChanged += (s, e) => changes.Add(e.HasSelection);

            // rows[1] is given twice; the check below shows it is kept once.
            collection.SetSelection(new[] { rows[1], rows[1], rows[3] });
            // rows[3] is already selected and keeps its place; only rows[0] is appended, giving 1,
            // 3, 0.
            collection.AddToSelection(new[] { rows[3], rows[0] });
            Assert.Equal(new[] { rows[1], rows[3], rows[0] }, collection.SelectedRows);
            collection.Unselect(rows[3]);
            // The new row set holds only rows[2], yet rows[1] and rows[0] stay selected, so the
            // count is 2.
            collection.Reset(new[] { rows[2] });
            Assert.Equal(2, collection.SelectionCount);
            Assert.True(rows[0].IsSelected && !rows[3].IsSelected);
            collection.ClearSelection();
            // Five calls follow the subscription but four events arrive; only the last, from
            // ClearSelection, reports no selection.
            Assert.Equal(new[] { true, true, true, false }, changes);
        }

        [Fact]
        public void JoinedBarcode_ARowWithoutCelFileHasNone_TheOthersTakeTheirSamplesBarcode()
        {
            // As the CN plot joins the plate barcode from the sample table through cel_files.
            var samples = new[] { new RowVM("a.CEL", 0), new RowVM("b.CEL", 1) };
            var barcode = new StringColumn("zensaro-plate-barcode", new[] { "P1", "P2" });
            var celFiles = new StringColumn("cel_files", new[] { "b.CEL", null, "a.CEL" });
            // Joins through two retrievers: the first gives a row's cel file, the second a
            // sample's barcode.
            var joined = new JoinedRowValueRetriever<string>(samples, celFiles.GetStringValueRetriever(), barcode.GetStringValueRetriever());

            // Trace: seg0 has "b.CEL", sample index 1, so "P2"; seg1 has null, so TryGetValue
            // fails and "none" is used; seg2 has "a.CEL", index 0, so "P1".
            var found = Enumerable.Range(0, 3).Select(i => joined.TryGetValue(new RowVM("seg" + i, i), out var value) ? value : "none");
            Assert.Equal(new[] { "P2", "none", "P1" }, found);
        }
    }
}
