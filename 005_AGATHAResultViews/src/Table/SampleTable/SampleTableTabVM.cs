/*
 * Builds the sample table once at construction and wires the tab's commands to it. Imports read a
 * file into a table reader and merge its columns into the table by sample ID. Graphs and PCA read
 * the table's columns and rows and add a removable tab to the analysis view model's tab
 * collection. Reanalyze and Sample Rescue write the selected sample IDs to a setup init file.
 * OnDispose disposes the table and clears the reference, so the table must not be used after the
 * tab is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_Resources.FindDownloadedFiles;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.Analysis;
using AGATHA_ResultViews.BoxPlot;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.PcaGraph;
using AGATHA_ResultViews.PcaGraph.Data;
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
        /// <summary>
        /// Owner of the tab collection; graph and PCA tabs are added to it and activated through
        /// it.
        /// </summary>
        private readonly AnalysisResultVM _analysisVM;
        private SampleTableVM _table;

        /// <summary>
        /// The progress message is set only around the synchronous table load, and cleared right
        /// after it.
        /// </summary>
        public SampleTableTabVM(AnalysisResultVM analysisVM, IAnalysisResult analysisResult, IDialogService dialogService,
            IConfigurationService configurationService, ILibraryService libraryService, ILoggingService loggingService,
            IDirectoryService directoryService, IFileService fileService)
            : base("Sample Table", analysisResult, dialogService, configurationService, libraryService, loggingService, directoryService, fileService)
        {
            _analysisVM = analysisVM;

            DialogService.Message = "Loading Sample Table";
            _table = new SampleTableVM(analysisResult, dialogService, configurationService);
            // Passing true wraps the load in BeginProcess/EndProcess of the dialog service.
            _table.Initialize(true);
            DialogService.Message = null;

            ImportArrCommand = new GenericCommand(ImportArr, true);
            ImportSampleAttrCommand = new GenericCommand(ImportSampleAttributes, true);
            SelectByPlateCommand = new GenericCommand(SelectByPlate, true);
            ShowBoxPlotCommand = new GenericCommand(() => ShowGraph(GraphType.BoxPlot), true);
            ShowScatterPlotCommand = new GenericCommand(() => ShowGraph(GraphType.ScatterPlot), true);
            ShowPlateViewCommand = new GenericCommand(() => ShowGraph(GraphType.PlateView), true);
            // The PCA command exists only when the batch holds the copy-number HMM part; otherwise
            // ShowPcaCommand stays null.
            if (analysisResult.PartExists(@"CNData\AxiomHMM.cnv.a5"))
                ShowPcaCommand = new GenericCommand(ShowPca, true);

            // The main program's New Analysis tab takes over the selected samples: to reanalyze
            // them, or to rescue them with the dual workflow of the batch's configuration.
            ReanalyzeCommand = new GenericCommand(() => HandToAnalysisSetup("Reanalyze", "Reanalyze", analysisResult.WorkflowMode), true);
            // Sample Rescue is offered only when the batch's configuration has a dual workflow; a
            // missing configuration or workflow list also leaves the command null.
            var dualWorkflow = analysisResult.GetAnalysisConfiguration()?.Workflows?.FirstOrDefault(w => w.WorkflowName == WorkflowInfoConstants.WorkflowDual);
            if (dualWorkflow != null)
                SampleRescueCommand = new GenericCommand(() => HandToAnalysisSetup("Sample Rescue", "SampleRescue", dualWorkflow), true);
        }

        public ISampleTableVM Table => _table;

        public ICommand ImportArrCommand { get; }

        public ICommand ImportSampleAttrCommand { get; }

        public ICommand ReanalyzeCommand { get; }

        public ICommand SampleRescueCommand { get; }

        /// <summary>
        /// Nothing assigns it and no view binds it, so it stays null.
        /// </summary>
        public ICommand SelectReportCommand { get; }

        public ICommand ShowPcaCommand { get; }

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
            // Without a plate barcode column, or with nothing selected, there is no plate to
            // expand to, so the user is told and nothing changes.
            var barcodeColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.PlateBarcode);
            if (barcodeColumn == null || _table.Collection.SelectionCount == 0)
            {
                DialogService.ShowMessage("Select the samples of the plates to select first.", "Select by Plate", DialogButtons.OK);
                return;
            }
            // Rows with no barcode, or an empty one, add no plate to the set.
            var barcodes = barcodeColumn.GetStringValueRetriever();
            var plates = new HashSet<string>(_table.Collection.SelectedRows
                .Select(r => barcodes.TryGetValue(r, out var barcode) ? barcode : null)
                .Where(b => !string.IsNullOrEmpty(b)));
            // Only rows in Collection, the rows shown after filtering, are considered, so a
            // filtered-out sample on the same plate is not selected. For example, with one
            // selected row on plate P1, every shown row whose barcode is P1 becomes selected.
            _table.Collection.SetSelection(_table.Collection.Where(r => barcodes.TryGetValue(r, out var barcode) && plates.Contains(barcode)).ToList());
            _table.ScrollToSelection();
        }

        /// <summary>
        /// Adds the columns of a sample attribute file (tab-separated text, or CSV), keyed by the
        /// sample file name, to the table.
        /// </summary>
        private void ImportSampleAttributes()
        {
            // A cancelled dialog or an empty name leaves the table untouched.
            if (!DialogService.ShowSelectFileDialog("Import Sample Attributes", new[] { "*.txt;*.csv" }, out var fileName) || string.IsNullOrEmpty(fileName))
                return;

            try
            {
                ITableReader reader;
                // The extension picks the reader: .csv in any case goes to the CSV reader, every
                // other name to the tab-separated sample-file-name reader.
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
                // The using disposes the reader once its columns are merged, also when merging
                // throws.
                using (reader)
                {
                    _table.AddOrReplaceColumns(reader);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from opening the file to merging, is reported by its message and
                // leaves the table as it was before the merge.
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

            // Without an array ID column no sample can be matched to an ARR file, so the import
            // stops here.
            var arrayIdColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.ArrayID);
            if (arrayIdColumn == null)
            {
                DialogService.ShowMessage("The samples of this batch have no array IDs.", "Import ARR Files", DialogButtons.OK);
                return;
            }

            // Only the folder of the chosen file is used; the file itself is just a way to point
            // at the folder.
            var folder = Path.GetDirectoryName(fileName);
            var arrayIds = arrayIdColumn.GetStringValueRetriever();
            var barcodeColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.PlateBarcode)?.GetStringValueRetriever();
            var wellColumn = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == SampleTableColumnKeys.WellPosition)?.GetStringValueRetriever();
            // FullCollection is used, so filtered-out samples are included; rows without an array
            // ID are left out.
            var samples = _table.FullCollection
                .Where(r => arrayIds.TryGetValue(r, out _))
                .Select(r =>
                {
                    arrayIds.TryGetValue(r, out var arrayId);
                    string barcode = null, well = null;
                    barcodeColumn?.TryGetValue(r, out barcode);
                    wellColumn?.TryGetValue(r, out well);
                    // The sample's path is the chosen folder joined with the row ID; barcode and
                    // well stay null when their columns are missing.
                    return new SampleInfo(Path.Combine(folder, r.ID), barcode, well, r.ID, arrayId);
                })
                .ToList();

            try
            {
                using (var reader = Bootstrapper.Resolve<IARRTableReader>())
                {
                    reader.Initialize(samples);
                    // When the ARR files give no attribute for any of these samples the user is
                    // told; the using still disposes the reader on this return.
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
            // Cancelling the dialog adds no tab; the dialog's choices are saved only after OK.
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
                // A plate view places samples by well and groups them by plate, so both columns
                // must exist; otherwise no tab is made.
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
            // A graph type without a case leaves tab null and nothing is added.
            if (tab == null) return;

            tab.TabIndex = 1;
            tab.CanBeRemoved = true;
            _analysisVM.TabCollection.Add(tab);
            // The tab is activated after it is added, so the collection already holds it when it
            // becomes active.
            tab.IsActive = true;
        }

        /// <summary>
        /// Runs PCA on the copy-number segments of the selected or of all samples and opens the
        /// 3-D plot of the samples in a removable tab of the analysis.
        /// </summary>
        private void ShowPca()
        {
            // The dialog is given the selection count so it can offer running on the selection or
            // on all samples.
            var dialog = new RunPcaDialogViewModel(_table.Collection.SelectionCount);
            if (!DialogService.ShowDialog("PCA", dialog.View, DialogButtons.OkCancel, 300, 150, true, true, false))
                return;

            // The All option takes the rows of Collection, the shown rows after filtering, not
            // every sample in the batch.
            var rows = dialog.RunningOption == PcaRunningOptions.All ? _table.Collection.ToList() : _table.Collection.SelectedRows.ToList();
            if (rows.Count < 1)
            {
                DialogService.ShowMessage("Sample(s) must be selected.", "PCA", DialogButtons.Ok);
                return;
            }

            // Each sample with its computed sex, which sets the copy number expected on the sex
            // chromosomes.
            var sex = _table.AllColumns.FirstOrDefault(c => c.ColumnKey == "computed_sex")?.GetStringValueRetriever();
            var samples = rows.Select(r =>
            {
                string value = null;
                sex?.TryGetValue(r, out value);
                return new KeyValuePair<string, string>(r.ID, value);
            }).ToList();

            var cancellation = new System.Threading.CancellationTokenSource();
            var progress = new ProgressReporter(DialogService, cancellation);
            // The handler turns the dialog's cancelling flag into a token cancellation; it is
            // detached in the finally of the completion callback.
            Action cancel = () => { if (DialogService.IsCancelling) cancellation.Cancel(); };
            var pca = new PrincipleComponentAnalysis();
            ExtractSegmentCopyNumberData extract = null;
            DialogService.IsCancellingChanged += cancel;
            DialogService.IsCancellable = true;
            // The process, the cancellable flag and the handler set here are all reset in that
            // same finally, whether the run succeeded, failed or was cancelled.
            DialogService.BeginProcess(true);

            TaskHelper.RunAsync(() =>
            {
                extract = new ExtractSegmentCopyNumberData(progress,
                    Path.Combine(LibraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName), AnalysisResult.ChipType + ".specialSNPs"),
                    LibraryService.GetAnnotationFile(AnalysisResult), cancellation.Token);
                // Reads the segments of the requested samples from the batch's CN data file and
                // waits for them on the worker thread, then computes the components on the same
                // thread.
                var data = extract.ExtractData(Path.Combine(AnalysisResult.FilePath, @"CNData\AxiomHMM.cnv.a5"), samples).Result;
                pca.ComputePCA(data, progress, cancellation.Token);
            },
            ex =>
            {
                try
                {
                    if (ex != null)
                    {
                        // A failure after the user cancelled is not reported; any other failure is
                        // shown, and no tab is made in either case.
                        if (!cancellation.IsCancellationRequested)
                            DialogService.ShowMessage("An error occurred while running PCA: " + ex.Message, "PCA", DialogButtons.Ok);
                        return;
                    }

                    // The points follow the samples that the file holds, in the order asked for.
                    var graph = new PcaGraphControlViewModel(_table);
                    // Rows are kept only when the file had data for their sample, so the row list
                    // lines up with the computed sample points.
                    graph.SetPoints(rows.Where(r => extract.LoadedSamples.Contains(r.ID)).ToList(), pca.GenerateSamplePoints(), null);
                    var tab = new PcaGraphTabVM(graph, pca, DialogService) { CanBeRemoved = true, TabIndex = 1 };
                    _analysisVM.TabCollection.Add(tab);
                    _analysisVM.ActivateTab(tab);
                }
                finally
                {
                    DialogService.IsCancellingChanged -= cancel;
                    DialogService.Message = null;
                    DialogService.EndProcess(true);
                    DialogService.IsCancellable = false;
                    DialogService.IsCancelling = false;
                    DialogService.ShowProgress = false;
                }
            });
        }

        /// <summary>
        /// Writes the selected samples to the setup init file that the main program's New Analysis
        /// tab watches; the tab fills itself from it (source "SampleRescue" marks a sample rescue).
        /// </summary>
        private void HandToAnalysisSetup(string title, string source, WorkflowMode workflowMode)
        {
            // Nothing is written without a selection.
            if (_table.Collection.SelectionCount < 1)
            {
                DialogService.ShowMessage("Sample(s) must be selected.", title, DialogButtons.Ok);
                return;
            }

            try
            {
                // The analysis configuration path is a new file name under a fresh temp path; the
                // sample IDs are written in selection order.
                SetupInitFile.Write(ConfigurationService.AnalysisSetupInitFilePath, AnalysisResult,
                    Path.Combine(ConfigurationService.GetNewTempFilePath(), "AnalysisConfiguration.analysis_settings"),
                    workflowMode, source, _table.Collection.SelectedRows.Select(r => r.ID));
            }
            catch (Exception ex)
            {
                // A failed write is reported by its message; the New Analysis tab then gets
                // nothing.
                DialogService.ShowMessage(ex.Message, title, DialogButtons.Ok);
            }
        }

        protected override FrameworkElement CreateView()
        {
            return new SampleTableTabView();
        }

        /// <summary>
        /// The table is disposed before the base class, and the reference is cleared so the table
        /// is disposed only once.
        /// </summary>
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
