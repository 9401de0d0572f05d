/*
 * Builds the concordance table view on top of BaseTableVM. After base initialization, OnInitialize
 * adds columns built from the loaded rows: base and reference sample names, the percent column,
 * and a Results column that rates each percent against the thresholds. The Results retriever and a
 * lazily made background converter are kept in fields. UpdateResultsValues and UpdateResultsColors
 * push new thresholds and colors into them and do nothing until those exist. The default view
 * lists only the columns whose keys appear in DefaultColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using DataAccess.Interfaces;
using DataAccess.Services;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;

namespace AGATHA_ResultViews.Concordance
{
    internal class ConcordanceTableVM : BaseTableVM
    {
        /// <summary>
        /// Any column whose key is not in this list gets no setting in the default view.
        /// </summary>
        private static readonly string[] DefaultColumns = new string[] { "IndexID", "Base", "Reference", "Concordance", "Results" };

        /// <summary>
        /// Stays null until OnInitialize runs, or if the Results retriever does not implement
        /// IThresholdValueRetriever; UpdateResultsValues skips all work while it is null.
        /// </summary>
        private IThresholdValueRetriever _thresholdValueRetriever;

        /// <summary>
        /// Created on the first GetCellBackgroundConverter call for the Results column, so
        /// UpdateResultsColors has nothing to change before that.
        /// </summary>
        private Table.CellBackgroundConverter.ValuesHighlightConverter<string> _resultsBackgroundConverter;

        public ConcordanceTableVM(ITableReader concordanceTableReader, IAnalysisResult analysisResult,
            IDialogService dialogService, IConfigurationService configurationService, ConcordanceSettings concordanceSettings)
            : base(concordanceTableReader, analysisResult, dialogService, configurationService, concordanceSettings)
        {

        }

        protected override string TableKey => "Viewer.ConcordanceTable";

        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            TableViewSettingVM tableViewSetting = new TableViewSettingVM("Default View", true);
            tableViewSetting.ColumnSettings.AddRange(this.AllColumns
                .Where(column => Array.IndexOf(DefaultColumns, column.ColumnKey) >= 0)
                .Select(column => new ColumnSetting(column.ColumnKey, column.ColumnOrderIndex,
                    DesiredWidth(column), true, ColumnSortDirection.None, ColumnFilterMode.Or)));
            yield return tableViewSetting;
        }

        protected override void OnInitialize(bool showInitializeProgress)
        {
            base.OnInitialize(showInitializeProgress);

            // Values[0] and Values[1] hold the base and reference names in the order
            // ConcordanceTableReader writes them; inserting at 1 and 2 places these columns right
            // after the column at position 0.
            string[] baseSamples = FullCollection.Select(row => row.Values[0].ToString()).ToArray();
            this.AllColumns.Insert(1, new SampleNameColumnVM("Base", "Base Sample", DialogService, AnalysisResult, baseSamples));

            string[] refSamples = FullCollection.Select(row => row.Values[1].ToString()).ToArray();
            this.AllColumns.Insert(2, new SampleNameColumnVM("Reference", "Reference Sample", DialogService, AnalysisResult, refSamples));

            // Cast<float> needs each value in this slot to be a boxed float, which
            // ConcordancePercent is; any other type would throw here.
            float[] concordanceArray = FullCollection.Select(row => row.Values[ConcordanceTableReader.ConcordanceIndex]).Cast<float>().ToArray();
            this.AllColumns.Add(new ConcordanceColumnVM("Concordance", "%Concordance", DialogService, AnalysisResult, concordanceArray, 80));

            ResultColumnVM resultColumnVm = new ResultColumnVM(DialogService, AnalysisResult, FullCollection, ConcordanceTableReader.ConcordanceIndex);
            // The thresholds are copied in at once, because the retriever's own values start at 0
            // and would otherwise rate every positive percent High.
            this._thresholdValueRetriever = resultColumnVm.GetStringValueRetriever() as IThresholdValueRetriever;
            if (this._thresholdValueRetriever != null)
            {
                _thresholdValueRetriever.LowThreshold = this.LowThreshold;
                _thresholdValueRetriever.HighThreshold = this.HighThreshold;
            }
            this.AllColumns.Add(resultColumnVm);
        }

        public override Table.CellBackgroundConverter.CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            if (column.ColumnKey.Equals("Results"))
            {
                // Built once and reused, so UpdateResultsColors can swap its brushes in place
                // instead of replacing the converter.
                if (_resultsBackgroundConverter == null)
                {
                    // These keys must match the exact strings the Results retriever returns, or
                    // those cells get no mapped color.
                    Dictionary<string, Color> resultToColorMapping = new Dictionary<string, Color>
                    {
                        { "Low", LowColor },
                        { "Marginal", MiddleColor },
                        { "High", HighColor }
                    };
                    this._resultsBackgroundConverter = new Table.CellBackgroundConverter.ValuesHighlightConverter<string>(column.GetStringValueRetriever(), resultToColorMapping);
                }
                return _resultsBackgroundConverter;
            }
            return base.GetCellBackgroundConverter(column);
        }

        protected override void UpdateResultsValues()
        {
            // Before initialization there is no retriever to update, and the base update is
            // skipped as well.
            if (this._thresholdValueRetriever == null)
                return;

            this._thresholdValueRetriever.LowThreshold = this.LowThreshold;
            this._thresholdValueRetriever.HighThreshold = this.HighThreshold;

            base.UpdateResultsValues();
        }

        protected override void UpdateResultsColors()
        {
            // Until the Results converter exists there are no brushes to change, and the base
            // update is skipped too.
            if (_resultsBackgroundConverter == null)
                return;

            this._resultsBackgroundConverter.UpdateBrush("Low", this.LowColor);
            this._resultsBackgroundConverter.UpdateBrush("Marginal", this.MiddleColor);
            this._resultsBackgroundConverter.UpdateBrush("High", this.HighColor);

            base.UpdateResultsColors();
        }
    }
}
