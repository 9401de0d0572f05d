using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_ResultViews.Analysis;
using AGATHA_ResultViews.BoxPlot;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.PlateView;
using AGATHA_ResultViews.ScatterPlot;
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using DataAccess.Constants;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.SampleTable
{
    /// <summary>
    /// The sample table tab: the sample table, its imports (ARR files, sample attribute files), the
    /// plate selection and the graphs made from its columns. The commands with setters are given
    /// by the analysis view model, which owns the jobs behind them.
    /// </summary>
    public class SampleTableTabVM : TableTabVM, ISampleTableTabVM
    {
        private readonly AnalysisResultVM _analysisVM;
        private SampleTableVM _table;

        public SampleTableTabVM(AnalysisResultVM analysisVM, IAnalysisResult analysisResult, IDialogService dialogService,
            IConfigurationService configurationService, ILibraryService libraryService, ILoggingService loggingService,
            IDirectoryService directoryService, IFileService fileService)
            : base("Sample Table", analysisResult, dialogService, configurationService, libraryService, loggingService, directoryService, fileService)
        {
            _analysisVM = analysisVM;

            DialogService.Message = "Loading Sample Table";
            _table = new SampleTableVM(analysisResult, dialogService, configurationService);
            _table.Initialize(true);
            DialogService.Message = null;

            ImportArrCommand = new GenericCommand(ImportArr, true);
            ImportSampleAttrCommand = new GenericCommand(ImportSampleAttributes, true);
            SelectByPlateCommand = new GenericCommand(SelectByPlate, true);
            ShowBoxPlotCommand = new GenericCommand(() => ShowGraph(GraphType.BoxPlot), true);
            ShowScatterPlotCommand = new GenericCommand(() => ShowGraph(GraphType.ScatterPlot), true);
            ShowPlateViewCommand = new GenericCommand(() => ShowGraph(GraphType.PlateView), true);
        }

        public ISampleTableVM Table => _table;

        public ICommand ImportArrCommand { get; }

        public ICommand ImportSampleAttrCommand { get; }

        /// <summary>
        /// The reanalysis, sample rescue, report and PCA jobs belong to the analysis view model,
        /// which assigns these commands.
        /// </summary>
        public ICommand ReanalyzeCommand { get; internal set; }

        public ICommand SampleRescueCommand { get; internal set; }

        public ICommand SelectReportCommand { get; internal set; }

        public ICommand ShowPcaCommand { get; internal set; }

        public ICommand RevertAllCommand { get; set; }

        public ICommand RevertSelectedCommand { get; set; }

        public ICommand SelectByPlateCommand { get; }

        public ICommand ShowBoxPlotCommand { get; }

        public ICommand ShowPlateViewCommand { get; }

        public ICommand ShowScatterPlotCommand { get; }

        public ICommand ShowCNSegmentsCommand { get; set; }

        public ICommand ShowWholeGenomeViewCommand { get; set; }

        public ICommand ShowConcordanceCommand { get; set; }

        public ICommand ShowLOHSegmentsCommand { get; set; }

        public ICommand ShowBAlleleFrequencyTestCommand { get; set; }

        public ICommand CreateCNReferenceCommand { get; set; }

        /// <summary>
        /// Adds to the selection every sample on a plate that a selected sample is on.
        /// </summary>
        private void SelectByPlate()
        {
            var barcodeColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.PlateBarcode);
            if (barcodeColumn == null || _table.Collection.SelectionCount == 0)
            {
                DialogService.ShowMessage("Select the samples of the plates to select first.", "Select by Plate", DialogButtons.OK);
                return;
            }
            var barcodes = barcodeColumn.GetStringValueRetriever();
            var plates = new HashSet<string>(_table.Collection.SelectedRows
                .Select(r => barcodes.TryGetValue(r, out var barcode) ? barcode : null)
                .Where(b => !string.IsNullOrEmpty(b)));
            _table.Collection.SetSelection(_table.Collection.Where(r => barcodes.TryGetValue(r, out var barcode) && plates.Contains(barcode)).ToList());
            _table.ScrollToSelection();
        }

        /// <summary>
        /// Adds the columns of a sample attribute file (tab-separated text, or CSV), keyed by the
        /// sample file name, to the table.
        /// </summary>
        private void ImportSampleAttributes()
        {
            if (!DialogService.ShowSelectFileDialog("Import Sample Attributes", new[] { "*.txt;*.csv" }, out var fileName) || string.IsNullOrEmpty(fileName))
                return;

            try
            {
                ITableReader reader;
                if (Path.GetExtension(fileName).Equals(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    var csvReader = Bootstrapper.Resolve<ICSVTempAttributeFileTableReader>();
                    csvReader.Initialize(File.OpenRead(fileName));
                    reader = csvReader;
                }
                else
                {
                    var textReader = Bootstrapper.Resolve<ISampleFilenameTempAttributeFileTableReader>();
                    textReader.Initialize(File.OpenRead(fileName));
                    reader = textReader;
                }
                using (reader)
                {
                    _table.AddOrReplaceColumns(reader);
                }
            }
            catch (Exception ex)
            {
                DialogService.ShowMessage(ex.Message, "Import Sample Attributes");
            }
        }

        /// <summary>
        /// Adds the user attributes of the ARR files in the chosen file's folder: the ARR file of
        /// each sample is the one named like its CEL file, the others are searched for the arrays
        /// not found.
        /// </summary>
        private void ImportArr()
        {
            if (!DialogService.ShowSelectFileDialog("Import ARR Files", new[] { "*.arr" }, out var fileName) || string.IsNullOrEmpty(fileName))
                return;

            var arrayIdColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.ArrayID);
            if (arrayIdColumn == null)
            {
                DialogService.ShowMessage("The samples of this batch have no array IDs.", "Import ARR Files", DialogButtons.OK);
                return;
            }

            var folder = Path.GetDirectoryName(fileName);
            var arrayIds = arrayIdColumn.GetStringValueRetriever();
            var barcodeColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.PlateBarcode)?.GetStringValueRetriever();
            var wellColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.WellPosition)?.GetStringValueRetriever();
            var samples = _table.FullCollection
                .Where(r => arrayIds.TryGetValue(r, out _))
                .Select(r =>
                {
                    arrayIds.TryGetValue(r, out var arrayId);
                    string barcode = null, well = null;
                    barcodeColumn?.TryGetValue(r, out barcode);
                    wellColumn?.TryGetValue(r, out well);
                    return new SampleInfo(Path.Combine(folder, r.ID), barcode, well, r.ID, arrayId);
                })
                .ToList();

            try
            {
                using (var reader = Bootstrapper.Resolve<IARRTableReader>())
                {
                    reader.Initialize(samples);
                    if (reader.Columns.Length == 0)
                    {
                        DialogService.ShowMessage("No user attributes of these samples were found in the ARR files.", "Import ARR Files", DialogButtons.OK);
                        return;
                    }
                    _table.AddOrReplaceColumns(reader);
                }
            }
            catch (Exception ex)
            {
                DialogService.ShowMessage(ex.Message, "Import ARR Files");
            }
        }

        /// <summary>
        /// Asks for the columns of the graph and adds the graph as a new tab of the analysis.
        /// </summary>
        private void ShowGraph(GraphType graphType)
        {
            var dialog = new CreateGraphDialog(graphType, _table, ConfigurationService, AnalysisResult);
            if (!DialogService.ShowDialog(GraphHelper.GetDefaultGraphName(graphType), dialog, DialogButtons.OKCancel, 350, 200))
                return;
            dialog.SaveDialogConfiguration();

            GraphTabVM tab = null;
            switch (graphType)
            {
                case GraphType.BoxPlot:
                    tab = new BoxPlotVM(_table, dialog.ColumnX, dialog.ColumnY, DialogService, false);
                    break;
                case GraphType.ScatterPlot:
                    tab = new ScatterPlotVM(_table, dialog.ColumnX, dialog.ColumnY, DialogService, false);
                    break;
                case GraphType.PlateView:
                    var wellColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.WellPosition);
                    var barcodeColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.PlateBarcode);
                    if (wellColumn == null || barcodeColumn == null)
                    {
                        DialogService.ShowMessage("A plate view needs the plate barcode and well position columns.", "Plate View", DialogButtons.OK);
                        return;
                    }
                    tab = new PlateTabVM(_table, dialog.ColumnX, wellColumn, barcodeColumn, DialogService, false, dialog.UsePlateName);
                    break;
            }
            if (tab == null) return;

            tab.TabIndex = 1;
            tab.CanBeRemoved = true;
            _analysisVM.TabCollection.Add(tab);
            tab.IsActive = true;
        }

        protected override FrameworkElement CreateView()
        {
            return new SampleTableTabView();
        }

        protected override void OnDispose()
        {
            if (_table != null)
            {
                _table.Dispose();
                _table = null;
            }
            base.OnDispose();
        }
    }
}
