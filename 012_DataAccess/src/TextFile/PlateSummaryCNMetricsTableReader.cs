/*
 * Reads the whole CN report once in Initialize, gathers its rows into one PlateCounts per barcode,
 * then adds one row per plate in first-seen order, holding seven values. Report columns are found
 * by name, and a missing column yields -1 and so null cells. The MAPD and waviness limits are used
 * only when the report has no CN passes QC column. Initialize calls Clear before anything else, so
 * a later call replaces the earlier rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.Constants;
using DataAccess.Interfaces;

namespace DataAccess.TextFile
{
    /// <summary>
    /// Sums a per-sample copy-number QC report (e.g. CNData\AxiomCN.report.txt) up by plate, keyed
    /// by plate barcode, with the counts that the workflow writes to CNQC_Plate_QCSummary.txt: files
    /// analyzed, samples failing and passing CN QC, controls analyzed and failing, and the tuning
    /// columns of the plate's first sample. A sample passes or fails by its "CN passes QC" cell
    /// holding "yes" or "no"; a report without that column compares MAPD and WavinessSD with the
    /// given maximums instead (a null maximum does not limit).
    /// </summary>
    public class PlateSummaryCNMetricsTableReader : ListTableReader, IPlateSummaryCNMetricsTableReader
    {
        /// <summary>
        /// Running totals for one plate; the two tuning strings come from the first row seen for
        /// that plate and are never updated.
        /// </summary>
        private class PlateCounts
        {
            public int Files, Failing, Passing, Controls, ControlsFailing;
            public string ControlsForTuning, TunedUsingControls;
        }

        public void Initialize(Stream stream, string mapdThreshold, string wavinessSDThreshold)
        {
            Clear();
            IDColumnName = PlateTableColumnKeys.PlateBarcode;
            // Column order here must match the value array built for each row at the end: value i
            // fills column i.
            Columns = new ITableColumn[]
            {
                new ListTableColumn(AxiomCnReportColumnKeys.PlateCNQCNumFilesAnalyzed_Display, null, typeof(int), 0),
                new ListTableColumn(AxiomCnReportColumnKeys.PlateNumberofSamplesFailingCNQC_Display, null, typeof(int), 1),
                new ListTableColumn(AxiomCnReportColumnKeys.PlateNumberofSamplesPassingCNQC_Display, null, typeof(int), 2),
                new ListTableColumn(AxiomCnReportColumnKeys.PlateNumberofControlsAnalyzedCNQC_Display, null, typeof(int), 3),
                new ListTableColumn(AxiomCnReportColumnKeys.PlateNumberofControlsFailingCNQC_Display, null, typeof(int), 4),
                new ListTableColumn(AxiomCnReportColumnKeys.PlateNumberofControlsforCNtuning_Display, null, typeof(string), 5),
                new ListTableColumn(AxiomCnReportColumnKeys.PlateCNtunedusingcontrols_Display, null, typeof(string), 6)
            };

            float mapdMax, wavinessMax;
            // A threshold that does not parse turns its limit off, so that metric can never fail a
            // sample.
            var hasMapdMax = Utils.TryParseFloat(mapdThreshold, out mapdMax);
            var hasWavinessMax = Utils.TryParseFloat(wavinessSDThreshold, out wavinessMax);

            var plates = new Dictionary<string, PlateCounts>();
            // The dictionary does not keep insertion order, so the first-seen order of barcodes is
            // kept in this list for the output rows.
            var order = new List<string>();
            // MetricsAsNumbers is left unset, so MAPD and WavinessSD arrive as strings and are
            // parsed below.
            using (var report = new CNReportTextTableReader())
            {
                report.Initialize(stream);
                // Gives a column's index by exact name, or -1 when the report lacks that column;
                // text then maps -1 to null.
                Func<string, int> index = name => report.Columns.FirstOrDefault(c => c.Name == name)?.ColumnIndex ?? -1;
                var plateIndex = index(ParameterKeys.PLATE_BARCODE);
                var passesQcIndex = index(AxiomCnReportColumnKeys.CNpassesQC);
                var controlChosenIndex = index(AxiomCnReportColumnKeys.Controlchosen);
                var mapdIndex = index(AxiomCnReportColumnKeys.MAPD);
                var wavinessIndex = index(AxiomCnReportColumnKeys.WavinessSD);
                var tuningIndex = index(AxiomCnReportColumnKeys.NumberofcontrolsforCNtuning);
                var tunedIndex = index(AxiomCnReportColumnKeys.CNtunedusingcontrols);
                // A cell that is not a string, such as a float rate column, reads as null here.
                Func<object[], int, string> text = (values, i) => i < 0 ? null : values[i] as string;

                while (report.MoveNext())
                {
                    var values = report.Current.ColumnValues;
                    // Rows without a plate barcode column or cell are gathered under the empty
                    // barcode.
                    var barcode = text(values, plateIndex) ?? string.Empty;
                    PlateCounts plate;
                    if (!plates.TryGetValue(barcode, out plate))
                    {
                        plate = new PlateCounts { ControlsForTuning = text(values, tuningIndex) ?? string.Empty, TunedUsingControls = text(values, tunedIndex) ?? string.Empty };
                        plates.Add(barcode, plate);
                        order.Add(barcode);
                    }

                    bool passes, fails;
                    if (passesQcIndex >= 0)
                    {
                        var passesQc = text(values, passesQcIndex) ?? string.Empty;
                        // Both tests are substring matches: a cell "no" adds to Failing only, and
                        // an empty cell adds to neither count.
                        passes = passesQc.Contains("yes");
                        fails = passesQc.Contains("no");
                    }
                    else
                    {
                        float mapd, waviness;
                        // Example: with a MAPD limit of 0.35 and no waviness limit, a MAPD of 0.30
                        // passes; a MAPD cell that does not parse fails whenever the MAPD limit is
                        // set.
                        passes = (!hasMapdMax || (Utils.TryParseFloat(text(values, mapdIndex), out mapd) && mapd <= mapdMax)) &&
                                 (!hasWavinessMax || (Utils.TryParseFloat(text(values, wavinessIndex), out waviness) && waviness <= wavinessMax));
                        fails = !passes;
                    }

                    var chosen = text(values, controlChosenIndex) ?? string.Empty;
                    // A sample counts as a control when its Controlchosen cell contains "1" or
                    // "yes" anywhere.
                    var isControl = chosen.Contains("1") || chosen.Contains("yes");

                    // Every row counts as an analyzed file, whether it passes, fails or neither.
                    plate.Files++;
                    if (passes) plate.Passing++;
                    if (fails) plate.Failing++;
                    if (isControl)
                    {
                        plate.Controls++;
                        // A failing control counts both in Failing and in ControlsFailing.
                        if (fails) plate.ControlsFailing++;
                    }
                }
            }

            foreach (var barcode in order)
            {
                var plate = plates[barcode];
                // RowList.Count before the add gives each plate row its 0-based index.
                RowList.Add(new TableRow(barcode, new object[] { plate.Files, plate.Failing, plate.Passing, plate.Controls, plate.ControlsFailing, plate.ControlsForTuning, plate.TunedUsingControls }, RowList.Count));
            }
        }
    }
}
