/*
 * Builds and drives the tab set for one opened analysis result. The constructor checks which parts
 * the result contains, such as genotype binaries, copy-number text and HDF5 files, and QC outputs.
 * For each part found, it asks the inner factory for the matching tab view models, wires their
 * commands to handlers in this class, and restores graph tabs from the serialized
 * "Viewer.GraphTabSettings" setting. Long-running handlers use TaskHelper.RunAsync with a
 * background action and a completion callback; the DialogService progress, cancel and message
 * flags are shared state that each handler sets before starting and resets on completion. Handlers
 * that edit calls (change by text, revert, OTV) finish in OnCallsChanged, and reanalysis
 * disconnects the result, runs a workflow, reconnects and then reloads the tables and graphs.
 * OnDispose writes the graph tab settings back to the result so the next constructor run can read
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AGATHA_Library.Comparers;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using Zensaro.Data.Hdf5;
using Zensaro.Data.Hdf5.Hdf5Editor;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Hdf5;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;
using Unity;
using Unity.Injection;
using Unity.Resolution;
using AGATHA_ResultViews.Concordance;
using AGATHA_ResultViews.Dialogs.CreateCNReference;
using DataAccess;
using AGATHA_ResultViews.BoxPlot;
using AGATHA_ResultViews.CNPlot;
using AGATHA_ResultViews.CNPlot.MegaRegion;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.ExternalTools;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.PlateView;
using AGATHA_ResultViews.ReanalyzeSNPs;
using AGATHA_ResultViews.ScatterPlot;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Summary;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Annotation;
using AGATHA_ResultViews.Table.BAlleleFrequency;
using AGATHA_ResultViews.Table.CNDiscoveryLohSegments;
using AGATHA_ResultViews.Table.CNDiscoverySegments;
using AGATHA_ResultViews.Table.CNRegionQC;
using AGATHA_ResultViews.Table.CNSegments;
using AGATHA_ResultViews.Table.CNSummary;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.JalbeLixGenomicAnnotation;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_ResultViews.Table.SNPSummary;
using AGATHA_ResultViews.Table.WholeGenomeView;
using AGATHA_ResultViews.ClusterGraph;

namespace AGATHA_ResultViews.Analysis
{
    /// <summary>
    /// Owns the tab view models for a single result. Some tab fields stay null when the result
    /// lacks the files those tabs need, so every handler checks for null first.
    /// </summary>
    public class AGATHAAnalysisResultVM : AnalysisResultVM
    {
        private readonly IDirectoryService _directoryService;
        private readonly IFileService _fileService;
        /// <summary>
        /// Creates the tab view models. It is given the result and this view model in the
        /// constructor before any of its Get methods are called.
        /// </summary>
        private readonly IAGATHAAnalysisResultVMInnerFactory _innerFactory;
        /// <summary>
        /// Null when the genotype binary or its index is missing from the result. Every SNP-related
        /// command, the cluster graph and reanalysis depend on it being set.
        /// </summary>
        private readonly SNPSummaryTabVM _snpSummaryTab;
        private readonly ISampleTableTabVM _sampleTab;
        private readonly CNSummaryTableTabVM _cnSummaryTab;
        private readonly CNRegionQCTableTabVM _cnRegionQcTab;
        /// <summary>
        /// Created only when the result has an open SNP data reader and a SNP summary tab.
        /// Otherwise it stays null and the cluster-graph parts of LoadGraphSettings and
        /// ReanalyzeSnp are skipped or return early.
        /// </summary>
        private readonly ClusterGraphVM _clusterGraphTab;
        /// <summary>
        /// Set only while ReanalyzeSnp runs its background action. It is read by
        /// RecalculateFilteredCR and the cancel handler, and it is deleted and cleared in that
        /// method's completion callback.
        /// </summary>
        private IWorkflowInfo _workflowInfo;
        /// <summary>
        /// Set by CreateCNPlotTab and cleared to null by CnPlotTab_TabClosed.
        /// SaveCnPlotReferenceNormals does nothing while it is null.
        /// </summary>
        private CNPlotVM _cnPlotTab;

        public AGATHAAnalysisResultVM(IDialogService dialogService, IConfigurationService configurationService,
            ILoggingService loggingService, ILibraryService libraryService, IAnalysisResult analysisResult,
            IDirectoryService directoryService, IFileService fileService, IWorkflowService workflowService,
            IAGATHAAnalysisResultVMInnerFactory innerFactory)
            : base(dialogService, configurationService, loggingService, libraryService, workflowService, analysisResult)
        {
            _directoryService = directoryService;
            _fileService = fileService;
            _innerFactory = innerFactory;

            // These two assignments come before the first factory Get call. Every tab the factory
            // builds below is therefore created after the factory holds this result and this view
            // model.
            _innerFactory.AnalysisResult = analysisResult;
            _innerFactory.AnalysisResultVM = this;

            // The sample tab is created first because most later tabs and commands take its Table
            // as input.
            _sampleTab = _innerFactory.GetSampleTableTabVM();

            if (HasCNTextFiles)
            {
                _cnSummaryTab = _innerFactory.GetCNSummaryTableTabVM(_sampleTab.Table);
                _cnSummaryTab.ShowMegaRegionCommand =
                    new GenericCommand(OnShowMegaRegionCnPlot, true);

                _sampleTab.ShowCNSegmentsCommand = new GenericCommand(OnShowCnSegments, true);
            }
            // The region QC tab shares OnShowMegaRegionCnPlot with the CN summary tab. That
            // handler picks whichever of the two tables is active.
            if (HasCNRegionsTextFiles)
            {
                _cnRegionQcTab = _innerFactory.GetCNRegionQCTableTabVM();
                _cnRegionQcTab.ShowMegaRegionCommand =
                    new GenericCommand(OnShowMegaRegionCnPlot, true);
            }

            if (IsCNDiscoveryWorkflowWithCNVFile)
                _sampleTab.ShowCNSegmentsCommand = new GenericCommand(OnShowCNDiscoverySegments, true);
            // HasLOHSegments opens an HDF5 file to look for a "loh_segment" group. It is read only
            // once here.
            if (HasLOHSegments)
                _sampleTab.ShowLOHSegmentsCommand = new GenericCommand(OnShowLohDiscoverySegments, true);
            if (IsCopyNumberEnabledArray)
                _sampleTab.ShowWholeGenomeViewCommand = new GenericCommand(OnShowWholeGenomeViewCommand, true);
            if (HasCNReferenceNormals)
                _sampleTab.CreateCNReferenceCommand = new GenericCommand(OnCreateCNReference, true);

            // Both the genotype binary and its index text must be present. If either is missing,
            // the result gets no SNP summary tab, no cluster graph and no call-editing commands.
            var genotypeFilesExist =
                AnalysisResult.PartExists(
                    @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin")
                    &&
                    AnalysisResult.PartExists(
                        @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.index.txt");

            if (genotypeFilesExist)
            {
                _snpSummaryTab = _innerFactory.GetSNPSummaryTabVM(_sampleTab);
            }
            else
            {
                // remove old SNPSummaryTable file in case user wants to rerun SNPQC
                _fileService.Delete(Path.Combine(AnalysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\SNPSummaryTable.header.bin"));
                // Removing both cached table files forces them to be rebuilt. ReanalyzeSnp removes
                // the same two parts after a successful regenerate or supplemental run.
                _fileService.Delete(Path.Combine(AnalysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\SNPSummaryTable.bin"));
            }

            // _snpSummaryTab may be null here when the genotype files are absent. The summary view
            // model receives that null as it is.
            var summaryTab = _innerFactory.GetSummaryVM(_sampleTab, _snpSummaryTab);

            // The cluster graph and all call-editing commands need both an open SNP data reader
            // and the SNP summary tab. Without either, these command properties on the tabs are
            // left as they were.
            if (analysisResult.CurrentSNPDataReader != null && _snpSummaryTab != null)
            {
                var clusterModels = _innerFactory.GetClusterModelsVM();
                _clusterGraphTab = _innerFactory.GetClusterGraphVM(_snpSummaryTab.Table, _sampleTab.Table, clusterModels, true);
                _clusterGraphTab.TabIndex = 1;
                // This links the cluster models and the graph in both directions. The graph is
                // built from the models, and the models then get a reference back to the graph.
                clusterModels.SetClusterGraphVM(_clusterGraphTab);
                // Calls edited inside the cluster graph arrive through
                // _clusterGraphTab_CallsChanged. That handler tells OnCallsChanged not to reload
                // the graph that raised the event.
                _clusterGraphTab.CallsChanged += _clusterGraphTab_CallsChanged;

                _snpSummaryTab.Table?.ExportCommands.Add(new NamedGenericCommand("Cluster Plots to PDF", _clusterGraphTab.GeneratePDFReport));
                _snpSummaryTab.RevertAllCommand = new GenericCommand(() => RevertSnPs(false));
                _snpSummaryTab.RevertSelectedCommand = new GenericCommand(() => RevertSnPs(true));
                _snpSummaryTab.ChangeCallByTextCommand = new GenericCommand(ChangeCallByTxt);
                // Both branches build the same regenerate mode. When the stored configuration has
                // a Workflows list, the mode is also flagged as having workflow keys before
                // ReanalyzeSnp runs.
                _snpSummaryTab.RegenerateCommand = new GenericCommand(() =>
                {
                    WorkflowMode mode;

                    if (AnalysisResult.GetAnalysisConfiguration().Workflows != null)
                    {
                        mode = WorkflowMode.FromLegacy(WorkflowType.WorkflowRegenerateSNPMetrics);
                        mode.HasWorkflowKeys = true;
                    }
                    else
                    {
                        mode = WorkflowMode.FromLegacy(WorkflowType.WorkflowRegenerateSNPMetrics);
                    }
                    ReanalyzeSnp(mode);
                });
                _snpSummaryTab.SupplementalCommand = new GenericCommand(() => ReanalyzeSnp(WorkflowMode.FromLegacy(WorkflowType.WorkflowSupplementalCalls)));
                _snpSummaryTab.OTVCommand = new GenericCommand(() => ReanalyzeSnp(WorkflowMode.FromLegacy(WorkflowType.WorkflowOTVCalls)));

                _sampleTab.RevertAllCommand = new GenericCommand(() => RevertSamples(false));
                _sampleTab.RevertSelectedCommand = new GenericCommand(() => RevertSamples(true));

                _sampleTab.ShowConcordanceCommand = new GenericCommand(OnShowConcordance);

                _sampleTab.ShowBAlleleFrequencyTestCommand = new GenericCommand(OnShowBAlleleFrequencyTest);
            }

            // The order of adds sets the initial tab order. Summary and samples come first, then
            // SNP, CN summary, region QC, external tools and the BAC test, and after those the
            // default graphs, cluster graph, CN plot and any restored custom graphs.
            TabCollection.Add(summaryTab);
            TabCollection.Add(_sampleTab);

            if (_snpSummaryTab != null)
            {
                TabCollection.Add(_snpSummaryTab);
                _snpSummaryTab.AlternateProbesetIdImported += OnAlternateProbesetIdImported;
            }

            if (_cnSummaryTab != null)
                TabCollection.Add(_cnSummaryTab);
            if (_cnRegionQcTab != null)
                TabCollection.Add(_cnRegionQcTab);

            // The factory may return null for the given tag. In that case no external tools tab is
            // added.
            var externalTools = _innerFactory.GetExternalToolsVM(GetAppTag());
            if (externalTools != null)
                TabCollection.Add(externalTools);

            // The batch allele consistency tab appears at load only when an earlier run left its
            // QC text in the result. OnShowBAlleleFrequencyTest adds the same tab after a new run.
            if (AnalysisResult.PartExists(@"QC\BAC_test.txt"))
            {
                var bAlleleFrequencyTestVm = _innerFactory.GetBAlleleFrequencyTestTabVM();
                TabCollection.Add(bAlleleFrequencyTestVm);
            }

            // The saved list is read once and passed to both loaders. An empty list means the
            // result has never been closed with saved tabs, so every default graph is created.
            var graphSettings = GraphSettings.Deserialize(AnalysisResult.GetSetting("Viewer.GraphTabSettings"));

            // Default graphs must be added before LoadGraphSettings runs. That method finds
            // default tabs and the cluster graph already in TabCollection and applies saved
            // settings to them, rather than creating them.
            LoadDefaultGraphs(graphSettings);
            LoadGraphSettings(graphSettings);
        }

        /// <summary>
        /// Raised when the SNP summary tab imports alternate probeset IDs. The cluster graph then
        /// redraws its current SNP with the new IDs.
        /// </summary>
        private void OnAlternateProbesetIdImported(object sender, EventArgs e)
        {
            if (_clusterGraphTab != null)
                _clusterGraphTab.UpdateCurrentSNPDisplay();
        }

        /// <summary>
        /// Returns the tag that picks the external tools set. The two copy-number workflow names
        /// give "AC-CN" and every other workflow gives "AC".
        /// </summary>
        private string GetAppTag()
        {
            if (AnalysisResult.WorkflowMode.WorkflowName == "copy_number_discovery"
                || AnalysisResult.WorkflowMode.WorkflowName == "copy_number_fixed")
            {
                return "AC-CN";
            }
            return "AC";
        }

        /// <summary>
        /// True when all three CN text files of either the first or the second file family exist.
        /// Two files from one family and one from the other gives false.
        /// </summary>
        bool HasCNTextFiles
        {
            get
            {
                return (AnalysisResult.PartExists(@"CNData\AxiomCN.cnregions.summary.txt")
                        && AnalysisResult.PartExists(@"CNData\AxiomCN.report.txt")
                        && AnalysisResult.PartExists(@"CNData\AxiomCN.cnregioncalls.txt")) ||
                       (AnalysisResult.PartExists(@"CNData\AxiomCNVMix.cnregions.summary.txt")
                        && AnalysisResult.PartExists(@"CNData\AxiomCNVMix.report.txt")
                        && AnalysisResult.PartExists(@"CNData\AxiomCNVMix.cnregioncalls.txt"));
            }
        }

        /// <summary>
        /// Gates the region QC tab in the constructor.
        /// </summary>
        bool HasCNRegionsTextFiles
        {
            get
            {
                return AnalysisResult.PartExists(@"CNData\CNVmixUtil.cnregions.qc.txt");
            }
        }

        /// <summary>
        /// Gates the create-reference command, the step-2 prompt in OnClose and the
        /// reference-normal handling of the CN plot.
        /// </summary>
        bool HasCNReferenceNormals
        {
            get
            {
                return AnalysisResult.PartExists(@"AxiomAnalysisSuiteData\CN_reference_normal.a5");
            }
        }

        bool IsFixedRegionWorkflow
        {
            get
            {
                return AnalysisResult.WorkflowMode.WorkflowName == "copy_number_fixed";
            }
        }

        /// <summary>
        /// True only for the discovery workflow when the HMM CNV HDF5 part exists. A fixed-region
        /// result with that file still gives false.
        /// </summary>
        bool IsCNDiscoveryWorkflowWithCNVFile
        {
            get
            {
                return AnalysisResult.WorkflowMode.WorkflowName == "copy_number_discovery"
                    && AnalysisResult.PartExists(@"CNData\AxiomHMM.cnv.a5");
            }
        }

        /// <summary>
        /// Opens the workflow's CNV HDF5 file to check for a "loh_segment" data group. The
        /// discovery workflow checks the HMM file, and the fixed-region workflow checks whichever
        /// of the two fixed-region files exists; any other workflow, or a missing file, gives
        /// false.
        /// </summary>
        bool HasLOHSegments
        {
            get
            {
                if (AnalysisResult.WorkflowMode.WorkflowName == "copy_number_discovery")
                {
                    if (!AnalysisResult.PartExists(@"CNData\AxiomHMM.cnv.a5"))
                        return false;

                    string filepath = Path.Combine(AnalysisResult.FilePath, @"CNData\AxiomHMM.cnv.a5");

                    // The reader is disposed after the check, so the file is not held open for the
                    // rest of the session.
                    using (var reader = _innerFactory.GetHdf5SegmentCopyNumberReader())
                    {
                        reader.Open(filepath);
                        return reader.ContainsDataGroup("loh_segment");
                    }
                }
                else if (AnalysisResult.WorkflowMode.WorkflowName == "copy_number_fixed")
                {
                    if (!AnalysisResult.AnyPartExists(@"CNData\AxiomCN.cnv.a5", @"CNData\AxiomCNVMix.cnv.a5"))
                        return false;

                    string filepath = AnalysisResult.FirstFilenameThatExists(@"CNData\AxiomCN.cnv.a5",
                                                                            @"CNData\AxiomCNVMix.cnv.a5");

                    using (var reader = _innerFactory.GetHdf5SegmentCopyNumberReader())
                    {
                        reader.Open(filepath);
                        return reader.ContainsDataGroup("loh_segment");
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Based only on the HMM CNV file existing, so it can be true for any workflow. It gates
        /// the whole-genome view command.
        /// </summary>
        bool IsCopyNumberEnabledArray
        {
            get
            {
                return AnalysisResult.PartExists(@"CNData\AxiomHMM.cnv.a5");
            }
        }

        /// <summary>
        /// Runs concordance between the selected samples and the SNP table. A modal dialog collects
        /// settings, the comparison runs in the background, and on success the result is added as a
        /// new removable tab.
        /// </summary>
        private void OnShowConcordance()
        {
            if (_sampleTab == null || _snpSummaryTab == null)
                return;

            if (_sampleTab.Table == null || _snpSummaryTab.Table == null)
                return;

            var defaultConcordanceSettings = new ConcordanceSettings(AnalysisResult);

            // This is a static property. It is set before the dialog is built so the threshold
            // controls inside it use this view model's dialog service.
            ThresholdValuesControl.DialogService = DialogService;
            var concordanceDialog = new CreateConcordanceDialog(DialogService,
                                                                AnalysisResult.PartExists(@"QC\AxiomSS1.calls.txt"),
                                                                defaultConcordanceSettings)
            {
                SelectedSamplesCount = _sampleTab.Table.Collection.SelectionCount
            };
            System.Windows.Size size = concordanceDialog.GetDesiredSize();
            if (!DialogService.ShowDialog("Concordance", concordanceDialog, DialogButtons.OkCancel, size.Width,
                size.Height, true, true, false))
            {
                return;
            }

            // Declared outside the lambdas so the completion callback can see what the background
            // action produced. It stays null if RunConcordance threw.
            ConcordanceTabViewModel concordance = null;

            var viewModel = (CreateConcordanceDialogViewModel) concordanceDialog.DataContext;
            // The chosen settings are stored on the result before the run starts. They are kept
            // even when the run fails or is cancelled.
            viewModel.ConcordanceSettings.SetSettings(AnalysisResult);

            TaskHelper.RunAsync(() =>
            {
                DialogService.Progress = 0;
                // The progress bar is hidden when signature SNPs are compared. Only the busy state
                // is shown in that mode.
                DialogService.ShowProgress = !viewModel.CompareSignatureSNPs;
                DialogService.IsCancellable = true;
                DialogService.IsCancelling = false;
                DialogService.BeginProcess(true);

                concordance = ConcordanceTabViewModel.RunConcordance(DialogService, ConfigurationService,
                                                                     AnalysisResult, viewModel.ConcordanceSettings,
                                                                     _sampleTab.Table,
                                                                     _snpSummaryTab.Table);
                DialogService.Progress = 1;
            },
            ex =>
            {
                try
                {
                    // A user cancel disposes any partial result instead of adding it. Because
                    // cancel is checked first, an exception raised during a cancelled run shows no
                    // message.
                    if (DialogService.IsCancelling)
                        concordance?.Dispose();
                    else if (ex != null)
                    {
                        DialogService.ShowMessage("An error occurred while running concordance: " + ex.Message, null,
                            DialogButtons.Ok, false);
                    }
                    else if (concordance != null)
                    {
                        concordance.CanBeRemoved = true;
                        concordance.TabIndex = 0;
                        TabCollection.Add(concordance);
                        ActivateTab(concordance);
                    }
                }
                catch (Exception ex1)
                {
                    DialogService.ShowMessage("An error occurred while running concordance: " + ex1.Message, null,
                        DialogButtons.Ok, false);
                }
                finally
                {
                    // The dialog flags are reset whatever happened, including when the completion
                    // body itself threw.
                    DialogService.EndProcess(false);
                    DialogService.Progress = 0;
                    DialogService.IsCancellable = false;
                    DialogService.IsCancelling = false;
                }
            });
        }

        /// <summary>
        /// Passes true so OnCallsChanged skips reloading the cluster graph, which already shows the
        /// edited calls.
        /// </summary>
        private void _clusterGraphTab_CallsChanged()
        {
            OnCallsChanged(true);
        }

        /// <summary>
        /// Adds the built-in box plots, scatter plot and plate views that the sample table's
        /// columns support. Each is added when the saved list is empty or names a tab with the same
        /// TabName, so a default graph the user closed before saving stays closed. The cluster
        /// graph and the CN plot are added last.
        /// </summary>
        void LoadDefaultGraphs(List<GraphSettings> graphSettings)
        {
            if (_sampleTab?.Table != null)
            {
                ColumnVM barcodeColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "zensaro-plate-barcode");
                ColumnVM wellColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "zensaro-plate-peg-wellposition");
                ColumnVM crColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "call_rate");
                ColumnVM qccrColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "qc_call_rate");
                ColumnVM dqcColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "axiom_dishqc_DQC");
                ColumnVM mapdColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "MAPD");

                // The DQC and QC_CR box plots need the barcode, well, DQC and QC call-rate
                // columns, and they are skipped for reference-creation workflows. For example, a
                // reference-creation result with all four columns gets no box plots here, but it
                // does get the MAPD box plot below if that column exists.
                if (qccrColumn != null && dqcColumn != null && barcodeColumn != null && wellColumn != null && !IsCNRefCreationAnalysis())
                {
                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "BP: DQC"))
                    {
                        var bcGraph = new BoxPlotVM(_sampleTab.Table, barcodeColumn, dqcColumn, DialogService, true)
                        {
                            TabName = "BP: DQC",
                            CanBeRemoved = true,
                            TabIndex = 1,
                        };
                        TabCollection.Add(bcGraph);
                    }

                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "BP: QC_CR"))
                    {
                        var bcGraph = new BoxPlotVM(_sampleTab.Table, barcodeColumn, qccrColumn, DialogService, true)
                        {
                            TabName = "BP: QC_CR",
                            CanBeRemoved = true,
                            TabIndex = 1,
                        };
                        TabCollection.Add(bcGraph);
                    }
                }

                if (mapdColumn != null && barcodeColumn != null && IsCNRefCreationAnalysis())
                {
                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "BP: MAPD"))
                    {
                        var bcGraph = new BoxPlotVM(_sampleTab.Table, barcodeColumn, mapdColumn, DialogService, true)
                        {
                            TabName = "BP: MAPD",
                            CanBeRemoved = true,
                            TabIndex = 1,
                        };
                        TabCollection.Add(bcGraph);
                    }
                }

                if (qccrColumn != null && dqcColumn != null && barcodeColumn != null && wellColumn != null)
                {
                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "SP: QC_CR vs DQC"))
                    {
                        var spGraph = new ScatterPlotVM(_sampleTab.Table, dqcColumn, qccrColumn, DialogService, true)
                        {
                            TabName = "SP: QC_CR vs DQC",
                            CanBeRemoved = true,
                            TabIndex = 1,
                        };

                        // The scatter plot starts colored and shaped by the computed-sex column
                        // when that column is among the picker's choices. Otherwise the pickers
                        // keep their own defaults.
                        if (spGraph.ColorPicker != null)
                        {
                            var colorCol =
                                spGraph.ColorPicker.Columns.FirstOrDefault(c => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_sex");
                            if (colorCol != null)
                            {
                                spGraph.ColorPicker.ColorColumn = colorCol.Item2;
                            }
                        }

                        if (spGraph.ShapePicker != null)
                        {
                            var shapeCol =
                                spGraph.ShapePicker.Columns.FirstOrDefault(c => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_sex");
                            if (shapeCol != null)
                            {
                                spGraph.ShapePicker.ShapeColumn = shapeCol.Item2;
                            }
                        }

                        TabCollection.Add(spGraph);
                    }

                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "PV: DQC"))
                    {
                        // The DQC and QC_CR plate views pass false for the plate-name flag, while
                        // the MAPD plate view below passes true. LoadGraphSettings passes the same
                        // constructor argument as usePlateName.
                        var pvDQC = new PlateTabVM(_sampleTab.Table, dqcColumn, wellColumn,
                                                    barcodeColumn, DialogService, true, false){TabName = "PV: DQC",
                                                    CanBeRemoved = true,TabIndex = 1};
                        TabCollection.Add(pvDQC);
                    }

                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "PV: QC_CR"))
                    {
                        var pvCR = new PlateTabVM(_sampleTab.Table, qccrColumn, wellColumn, barcodeColumn,
                                            DialogService, true, false){TabName = "PV: QC_CR",
                                            CanBeRemoved = true,TabIndex = 1};
                        TabCollection.Add(pvCR);
                    }
                }

                ColumnVM mapdplateColumn =
                    _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "MAPD");
                // The MAPD plate view is added only when the sample table has no call_rate column,
                // as well as having MAPD, barcode and well columns.
                if (mapdplateColumn != null && barcodeColumn != null && wellColumn != null && crColumn==null)
                {
                    if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "PV: MAPD"))
                    {
                        var pvMAPD = new PlateTabVM(_sampleTab.Table, mapdplateColumn, wellColumn,
                                                    barcodeColumn, DialogService, true, true)
                        {
                            TabName = "PV: MAPD",
                            CanBeRemoved = true, TabIndex=1
                        };
                        TabCollection.Add(pvMAPD);
                    }
                }
            }

            // Added after the sample-table graphs, so the cluster graph follows them in the tab
            // order.
            if (_clusterGraphTab != null)
                TabCollection.Add(_clusterGraphTab);

            // The CN plot needs a loaded CN summary table, so a result without CN text files gets
            // no CN plot.
            if (_cnSummaryTab?.Table != null)
                CreateCNPlotTab();
        }

        /// <summary>
        /// These are exact, case-sensitive matches on three reference-creation workflow names. Any
        /// other name, including a different casing, gives false.
        /// </summary>
        private bool IsCNRefCreationAnalysis()
        {
            return AnalysisResult.WorkflowMode.WorkflowName.Equals("initial_copynumber_ref_creation")
                || AnalysisResult.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation")
                || AnalysisResult.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation_step2");
        }

        /// <summary>
        /// Runs after the sample table reloads. It creates no tabs; it looks up the existing
        /// default scatter plot and plate views by TabName and reapplies the coloring or reloads
        /// them with the fresh column objects. Box plots are not touched, and a default tab that is
        /// not open is skipped through the null-conditional calls.
        /// </summary>
        void ReloadDefaultGraphs(IReadOnlyCollection<GraphSettings> graphSettings)
        {
            if (_sampleTab?.Table == null)
                return;

            ColumnVM barcodeColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "zensaro-plate-barcode");
            ColumnVM wellColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "zensaro-plate-peg-wellposition");
            ColumnVM crColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "call_rate");
            ColumnVM qccrColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "qc_call_rate");
            ColumnVM dqcColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "axiom_dishqc_DQC");

            if (qccrColumn != null && dqcColumn != null && barcodeColumn != null && wellColumn != null)
            {
                if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "SP: QC_CR vs DQC"))
                {
                    var spGraph = (ScatterPlotVM)TabCollection.FirstOrDefault(x => x.TabName == "SP: QC_CR vs DQC");

                    if (spGraph?.ColorPicker != null)
                    {
                        var colorCol =
                            spGraph.ColorPicker.Columns.FirstOrDefault(c => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_sex");
                        if (colorCol != null)
                        {
                            spGraph.ColorPicker.ColorColumn = colorCol.Item2;
                        }
                    }

                    if (spGraph?.ShapePicker != null)
                    {
                        var shapeCol =
                            spGraph.ShapePicker.Columns.FirstOrDefault(c => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_sex");
                        if (shapeCol != null)
                        {
                            spGraph.ShapePicker.ShapeColumn = shapeCol.Item2;
                        }
                    }
                }

                if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "PV: DQC"))
                {
                    var pvDQC = (PlateTabVM)TabCollection.FirstOrDefault(x =>  x.TabName == "PV: DQC");
                    pvDQC?.Reload(dqcColumn);
                }

                if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "PV: QC_CR"))
                {
                    var pvCR = (PlateTabVM)TabCollection.FirstOrDefault(x => x.TabName == "PV: QC_CR");
                    pvCR?.Reload(qccrColumn);
                }
            }

            ColumnVM mapdplateColumn =
                _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "MAPD");
            if (mapdplateColumn != null && barcodeColumn != null && wellColumn != null && crColumn == null)
            {
                if (graphSettings.Count == 0 || graphSettings.Any(g => g.TabName == "PV: MAPD"))
                {
                    var pvMAPD = (PlateTabVM)TabCollection.FirstOrDefault(x => x.TabName == "PV: MAPD");
                    pvMAPD?.Reload(mapdplateColumn);
                }
            }
        }

        /// <summary>
        /// Opens a fixed-region CN segments tab for the selected samples. The user is first asked
        /// whether the new tab should follow later sample selections.
        /// </summary>
        void OnShowCnSegments()
        {
            if (_sampleTab?.Table == null || _cnSummaryTab?.Table == null)
                return;

            if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
            {
                DialogService.ShowMessage("Sample(s) must be selected.", "CN Segments", DialogButtons.Ok);
                return;
            }

            bool isSyncing;
            // A false return from the base-class prompt aborts the command. The out value becomes
            // the tab's IsSyncing flag.
            if (!AskIsSyncingWithSelectedSamples<CNSegmentsTableTabVM>("CN Segments",
                                                                        _sampleTab.Table.Collection.SelectionCount,
                                                                        out isSyncing))
            {
                return;
            }

            // The tab is built inside the background action, so loading segment data does not
            // block the caller.
            TaskHelper.RunAsync(() =>
            {
                var cnSegments = new CNSegmentsTableTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService, LoggingService)
                {
                    IsSyncing = isSyncing,
                    CanBeRemoved = true,
                    TabIndex=0
                };
                TabCollection.Add(cnSegments);
                ActivateTab(cnSegments);
            },
            ex =>
            {
                if (ex != null)
                {
                    // Every failure shows a message except an AggregateException whose inner
                    // exception is a TaskCanceledException. In that cancel case the reset below
                    // still runs without a message.
                    if (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException))
                        DialogService.ShowMessage(ex.Message, "CN Segments Loading Error", DialogButtons.Ok);
                }

                // The shared dialog state is reset on every outcome, success or failure.
                DialogService.Message = null;
                DialogService.EndProcess(true);
                DialogService.IsCancellable = false;
                DialogService.IsCancelling = false;
                DialogService.ShowProgress = false;
            });
        }

        /// <summary>
        /// Same flow as OnShowCnSegments but for the discovery segment table. It does not need a CN
        /// summary table and does not ask about syncing.
        /// </summary>
        void OnShowCNDiscoverySegments()
        {
            if (_sampleTab?.Table == null)
                return;

            if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
            {
                DialogService.ShowMessage("Sample(s) must be selected.", "CN Segments", DialogButtons.Ok);
                return;
            }

            TaskHelper.RunAsync(() =>
            {
                var cnSegments = new CNDiscoverySegmentsTableTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService, LoggingService)
                {
                    CanBeRemoved = true,TabIndex=0
                };
                TabCollection.Add(cnSegments);
                ActivateTab(cnSegments);
            },
            ex =>
            {
                if (ex != null)
                {
                    if (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException))
                        DialogService.ShowMessage(ex.Message, "CN Segments Loading Error", DialogButtons.Ok);
                }

                DialogService.Message = null;
                DialogService.EndProcess(true);
                DialogService.IsCancellable = false;
                DialogService.IsCancelling = false;
                DialogService.ShowProgress = false;
            });
        }

        /// <summary>
        /// Opens the single allowed whole-genome view. It first makes sure an annotation database
        /// and a genomic annotation file are set on the result, asking the user for each if
        /// missing, then builds the tab in the background.
        /// </summary>
        void OnShowWholeGenomeViewCommand()
        {
            if (_sampleTab?.Table == null)
                return;

            // The existing tab is found now but removed only after the new tab is built.
            // Cancelling any of the dialogs below, or a build failure, leaves the old view open.
            ITabVM currentTab = TabCollection.FirstOrDefault(x => x.TabName == "Whole Genome View Table");
            if (currentTab != null)
            {
                if (!DialogService.ShowMessage("Only one Whole Genome View window can be opened at a time.  The current tab will be replaced.\nClick OK to continue."
                                        , "Whole Genome View", DialogButtons.OkCancel))
                    return;
            }

            if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
            {
                DialogService.ShowMessage("Sample(s) must be selected.", "Whole Genome View", DialogButtons.Ok);
                return;
            }

            var genomeVersion = AnalysisResult.GenomeVersion;
            var jalbeLixVersion = AnalysisResult.JalbeLixVersion;

            if (string.IsNullOrEmpty(genomeVersion) || string.IsNullOrEmpty(jalbeLixVersion))
            {
                // When the probeset summary tab exists, the user is sent to its annotation button
                // instead of being shown the selection dialog here.
                var tab = TabCollection.FirstOrDefault(t => string.Equals(t.TabName, "ProbeSet Summary Table"));
                if (tab != null)
                {
                    DialogService.ShowMessage("Annotation database should be set before the running Whole Genome View tab. "
                        + "Use \"Select Annotation\" button on \"ProbeSet Summary Table\" tab.", "Whole Genome View", DialogButtons.Ok);
                    return;
                }

                try
                {
                    var annotationSelectionVM = new AnnotationSelectionVM(LibraryService, AnalysisResult, _sampleTab.Table, DialogService, ConfigurationService);
                    annotationSelectionVM.DisplaySNPIdentifier = false;
                    annotationSelectionVM.DisplayAnnotationColumns = false;
                    var annotationView = new AnnotationSelectionView { VM = annotationSelectionVM };

                    if (!DialogService.ShowDialog("Select Annotations", annotationView, DialogButtons.OkCancel,
                        410, 270, true, true, false))
                    {
                        return;
                    }

                    // An OK with no file chosen throws here. The catch below shows the message and
                    // ends the command without opening the view.
                    if (string.IsNullOrEmpty(annotationView.VM.CurrentAnnotationFile))
                        throw new OperationCanceledException("Annotation database should be set before the running Whole Genome View tab.");

                    // The annotation metadata chosen in the dialog is stored on the result
                    // together with the file. The file path is also saved as a viewer setting.
                    var newAnnotationInfo = new Dictionary<string, string>
                    {
                        { "genome-version", annotationSelectionVM.GenomeVersion },
                        { "genome-species", annotationSelectionVM.GenomeSpecies },
                        { "genome-version-ncbi", annotationSelectionVM.NcbiVersion },
                        { "jalbelix-annotation-jalbelix-build", annotationSelectionVM.JalbeLixVersion }
                    };

                    AnalysisResult.SetAnnotationInformation(annotationView.VM.CurrentAnnotationFile, newAnnotationInfo);
                    AnalysisResult.SetSetting("Viewer.SNPSummaryTable.Annotation", annotationView.VM.CurrentAnnotationFile);
                }
                catch (Exception e)
                {
                    DialogService.ShowMessage(e.Message, null, DialogButtons.Ok);
                    return;
                }
            }

            // The genomic annotation file is requested only when the result has none. Its path is
            // saved both on the result and as a viewer setting, so later opens skip this dialog.
            if (string.IsNullOrEmpty(AnalysisResult.NAGAFileName))
            {
                try
                {
                    var genomicAnnotationSel = new JalbeLixGenomicAnnotationSelectionVM(AnalysisResult,
                        ConfigurationService, LibraryService, DialogService, _directoryService);
                    var genomicAnnotationView = new JalbeLixGenomicAnnotationSelectionView { DataContext = genomicAnnotationSel };

                    if (!DialogService.ShowDialog("Select JalbeLixGenomicAnnotations", genomicAnnotationView, DialogButtons.OkCancel,
                        410, 400, true, true, false))
                    {
                        return;
                    }

                    if (genomicAnnotationView.VM.CurrentAnnotationFile == null)
                        throw new OperationCanceledException("JalbeLixGenomicAnnotations file should be set before the running Whole Genome View tab.");

                    AnalysisResult.NAGAFileName = genomicAnnotationView.VM.CurrentAnnotationFile.FilePath;
                    AnalysisResult.SetSetting("Viewer.WholeGenomeView.NAGAAnnotation", genomicAnnotationView.VM.CurrentAnnotationFile.FilePath);
                }
                catch (Exception e)
                {
                    DialogService.ShowMessage(e.Message, null, DialogButtons.Ok);
                    return;
                }
            }

            TaskHelper.RunAsync(() =>
            {
                var sampleTable = new WholeGenomeViewTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService,
                                                           LibraryService, LoggingService, _fileService, GetTabs)
                {
                    IsSyncing = false,
                    CanBeRemoved = true,
                    TabIndex=1
                };

                // The old view's pop-out window is closed along with its tab, keeping only one
                // whole-genome view on screen.
                if (currentTab != null)
                {
                    TabCollection.Remove(currentTab);
                    ClosePopOutTab(currentTab.TabName);
                }

                TabCollection.Add(sampleTable);
                ActivateTab(sampleTable);
            },
            ex =>
            {
                if (ex != null)
                {
                    // Running out of memory gets its own message suggesting fewer samples. Other
                    // errors follow the same cancel filter as the segment views.
                    if (ex is OutOfMemoryException)
                    {
                        DialogService.ShowMessage(
                            "There is not enough memory to construct view. Try select less samples.",
                            "Whole Genome View Loading Error", DialogButtons.Ok);
                    }
                    else
                    {
                        if (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException))
                            DialogService.ShowMessage(ex.Message, "Whole Genome View Loading Error", DialogButtons.Ok);
                    }
                }

                DialogService.Message = null;
                DialogService.EndProcess(true);
                DialogService.IsCancellable = false;
                DialogService.IsCancelling = false;
                DialogService.ShowProgress = false;
            });
        }

        /// <summary>
        /// Opens the LOH segment tab for the selected samples. The command is only wired when
        /// HasLOHSegments found a "loh_segment" group.
        /// </summary>
        void OnShowLohDiscoverySegments()
        {
            if (_sampleTab?.Table == null)
                return;

            if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
            {
                DialogService.ShowMessage("Sample(s) must be selected.", "LOH Segments", DialogButtons.Ok);
                return;
            }

            TaskHelper.RunAsync(() =>
            {
                var lohSegments = new CNDiscoveryLohSegmentsTableTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService)
                {
                    CanBeRemoved = true,TabIndex=0
                };
                TabCollection.Add(lohSegments);
                ActivateTab(lohSegments);
            },
            ex =>
            {
                if (ex != null)
                {
                    if (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException))
                        DialogService.ShowMessage(ex.Message, "LOH Segments Loading Error", DialogButtons.Ok);
                }

                DialogService.Message = null;
                DialogService.EndProcess(true);
                DialogService.IsCancellable = false;
                DialogService.IsCancelling = false;
                DialogService.ShowProgress = false;
            });
        }

        /// <summary>
        /// Opens the reference-creation dialog. On OK, any reference-normal edits from the CN plot
        /// are first saved to the result's HDF5 file, so the step-2 input reads them. If the step-2
        /// workflow starts, this application shuts down.
        /// </summary>
        void OnCreateCNReference()
        {
            var view = new CreateCNReferenceVM(DialogService, LibraryService, _sampleTab.Table, AnalysisResult);
            if (DialogService.ShowDialog("Create and Test CN Reference", view.CreateView(),
                                        DialogButtons.OkCancel, 700, 400,
                                         true, true, false))
            {
                // The busy state is cleared in finally even when saving or creating the workflow
                // throws. The exception itself is not caught here.
                DialogService.BeginProcess(false);
                try
                {
                    SaveCnPlotReferenceNormals();
                    ReferenceCreationStep2Input input = view.CreateStep2Input();
                    if (CreateReferenceStep2Workflow(input))
                        System.Windows.Application.Current.Shutdown();
                }
                finally
                {
                    DialogService.EndProcess(false);
                }
            }
        }

        public override void OnClose(object sender, CancelEventArgs e)
        {
            // Only a true answer cancels closing and opens the step-2 dialog. Any other answer
            // falls through to the normal close.
            if(HasCNReferenceNormals && DialogService.ShowMessage("Do you want to make a copy number reference using this data?", "Step 2 reminder", DialogButtons.YesNoCancel))
            {
                e.Cancel = true;
                OnCreateCNReference();
                return;
            }
            base.OnClose(sender, e);
        }

        /// <summary>
        /// Runs the batch allele consistency test over every probeset ID in the SNP table's
        /// collection, not only the selected rows. It replaces any earlier result tab.
        /// </summary>
        private void OnShowBAlleleFrequencyTest()
        {
            if (_snpSummaryTab == null)
                return;

            if (_snpSummaryTab.Table == null)
                return;
            var list = _snpSummaryTab.Table.Collection.Select(c => c.ID).ToList();

            // The view and view model are resolved from the container. The override names "result"
            // and "probesets" must match the view model's constructor parameter names for the
            // values to be injected.
            CreateBAlleleFrequencyTestDialog view = Bootstrapper.Resolve<CreateBAlleleFrequencyTestDialog>();
            CreateBAlleleFrequencyTestDialogVM vm = Bootstrapper.Resolve<CreateBAlleleFrequencyTestDialogVM>(
                    new ParameterOverride("result", new InjectionParameter(typeof(IAnalysisResult), AnalysisResult))
                                          ,new ParameterOverride("probesets", new InjectionParameter(typeof(List<string>), list))
                );
            view.DataContext = vm;
            if (DialogService.ShowDialog("Batch Allele Consistency", view, DialogButtons.OkCancel, 600, 200))
            {
                DialogService.BeginProcess(true);
                DialogService.Progress = 0;
                DialogService.ShowProgress = true;
                TaskHelper.RunAsync(() =>
                {
                    // The previous result tab is removed before the new run, so at most one tab
                    // with this name exists afterwards.
                    var oldTab = TabCollection.FirstOrDefault(x => x.TabName == "Batch Allele Consistency");
                    if (oldTab != null)
                        TabCollection.Remove(oldTab);
                    vm.RunBAlleleFrequencyTest();
                    var bAlleleFrequencyTestVm = _innerFactory.GetBAlleleFrequencyTestTabVM();
                    bAlleleFrequencyTestVm.TabIndex = 0;
                    TabCollection.Add(bAlleleFrequencyTestVm);
                    ActivateTab(bAlleleFrequencyTestVm);
                }, (ex) =>
                {
                    // The completion ignores the exception. It always reconnects the result and
                    // reloads the test column, whether the run succeeded or failed.
                    DialogService.Progress = 1;
                    DialogService.ShowProgress = false;
                    DialogService.EndProcess(false);
                    AnalysisResult.Connect();
                    _snpSummaryTab.ReloadBAlleleFrequencyTestColumn();
                    _snpSummaryTab.RaiseSNPMericsRegeneratedEvent();
                });
            }
        }

        /// <summary>
        /// Returns the first name whose part exists in the result, or null when none does.
        /// </summary>
        public string FirstPartThatExists(params string[] filenames)
        {
            return filenames.FirstOrDefault(s => AnalysisResult.PartExists(s));
        }

        /// <summary>
        /// Builds a table from the "region-info-" header entries of a CN region calls file. A
        /// leading '%' is removed from each key. The "region-info-order" entry supplies the column
        /// names and every other "region-info-" entry supplies one row, with values split on ':'.
        /// For example, "%region-info-order" = "name:chr:start" and "%region-info-R1" = "R1:1:1000"
        /// give columns name, chr, start and the row R1, 1, 1000.
        /// </summary>
        private SimpleTable ReadHeader(StreamReader reader)
        {
            CultureInfo invariantCulture = CultureInfo.CreateSpecificCulture("en-US");

            Dictionary<string, string> conf;
            Utils.SkipHeaders(reader, out conf);

            SimpleTable result = new SimpleTable("region-info");
            foreach (var item in conf)
            {
                var name = item.Key;
                if (name.StartsWith("%")) name = name.Substring(1);
                if (name.StartsWith("region-info-", StringComparison.OrdinalIgnoreCase))
                {
                    // The order key also starts with "region-info-", so it must be checked before
                    // the general row case or it would be read as a row.
                    if (name.StartsWith("region-info-order", StringComparison.OrdinalIgnoreCase))
                    {
                        var columns = item.Value.Split(':');
                        foreach (var colname in columns)
                        {
                            result.AddColumn(colname);
                        }
                    }
                    else
                    {
                        var fields = item.Value.Split(':');
                        result.Rows.Add(fields);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a combined CN plot for the selected CN regions, which must all lie on one
        /// chromosome. The selection comes from the CN summary table when that tab is active, and
        /// from the region QC table otherwise.
        /// </summary>
        void OnShowMegaRegionCnPlot()
        {
            TableVM table = _cnSummaryTab?.IsActive ?? false ? _cnSummaryTab.Table : _cnRegionQcTab.Table;

            var selectedRows = table.Collection.SelectedRows.Select(row => row.ID).ToList();
            if (!selectedRows.Any())
            {
                DialogService.ShowMessage("Select at least one row.", "Mega Region CN Plot", DialogButtons.Ok);
                return;
            }

            SimpleTable annotations;
            try
            {
                // If neither calls file exists, the filename is null and Path.Combine throws
                // ArgumentNullException. The catch below turns that into a message.
                var filename = FirstPartThatExists(@"CNData\AxiomCN.cnregioncalls.txt", @"CNData\AxiomCNVMix.cnregioncalls.txt");

                using (var reader =
                   new StreamReader(Path.Combine(AnalysisResult.DirectoryPath, filename)))
                {
                    annotations = ReadHeader(reader);
                }
            }
            catch (Exception ex)
            {
                DialogService.ShowMessage($"Encountered the following problem. Please resolve and try again.\n\n{ex.Message}", "Mega Region CN Plot", DialogButtons.Ok);
                return;
            }

            IList<string> cnRegions;
            if (annotations == null)
            {
                DialogService.ShowMessage($"Annotation file was not found. CN regions will be ordered alphabeticaly.", "Mega Region CN Plot", DialogButtons.Ok);
                cnRegions = selectedRows.OrderBy(x => x).ToList();
            }
            else
            {
                // Each selected region ID is matched to the header row whose first field, after
                // trimming, equals the ID. An ID with no row gives null and causes a rejection
                // below.
                var regions = selectedRows.Select(cnRegion => annotations.Rows.FirstOrDefault(x => x[0].ToString().Trim() == cnRegion)).ToList();

                if (regions.Any(x => x == null || Convert.ToString(x[1]) == null))
                {
                    DialogService.ShowMessage($"Mega Region Plot can not be created with CN Regions from unknown chromosome", "Mega Region CN Plot", DialogButtons.Ok);
                    return;
                }

                var firstValue = Convert.ToString(regions.FirstOrDefault()[1]);

                // Every region must have the same chromosome field as the first one. For example,
                // regions on chromosome 1 and chromosome 2 are refused with a message.
                if (regions.Any(x => Convert.ToString(x[1]) != firstValue))
                {
                    DialogService.ShowMessage($"Mega Region Plot can only be created with CN Regions from same chromosome", "Mega Region CN Plot", DialogButtons.Ok);
                    return;
                }

                // Regions are ordered by chromosome using the comparer, then by the third field as
                // an integer start. For example, R2 at 5000 and R1 at 1000 on the same chromosome
                // become R1, R2.
                cnRegions = regions
                    .OrderBy(x => (string) x[1], new ChromosomePositionComparer())
                    .ThenBy(x => Convert.ToInt32(x[2]))
                    .Select(x => x[0].ToString().Trim())
                    .ToList();
            }

            // The table view model is built and initialized synchronously on this thread. Only
            // adding the tab and the first selection update run inside RunAsync.
            var megaRegionTableVm = new MegaRegionCNPlotTableVM(_sampleTab.Table, cnRegions, AnalysisResult,
                                                                DialogService, ConfigurationService);
            megaRegionTableVm.Initialize(true);

            var cnRegionColumn =
                megaRegionTableVm.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "CN_Region"));
            var medianLog2RatioColumn =
                megaRegionTableVm.AllColumns.FirstOrDefault(
                    column => string.Equals(column.ColumnName, "MedianLog2Ratio"));

            var cnPlotVm = new MegaRegionCNPlotVM(megaRegionTableVm, _sampleTab.Table, cnRegions, cnRegionColumn, medianLog2RatioColumn, DialogService, false)
                           {
                               TabName = "Mega Region CN Plot",
                               CanBeRemoved = true,
                               TabIndex = 1
                           };

            TaskHelper.RunAsync(() =>
            {
                TabCollection.Add(cnPlotVm);
                ActivateTab(cnPlotVm);
                // This pushes the current sample selection into the new plot once, so it draws
                // without waiting for the user to change the selection.
                cnPlotVm.SampleTableSelectionChanged(null, new EventArgs());
            },
            ex =>
            {
                if (ex != null)
                {
                    if (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException))
                        DialogService.ShowMessage(ex.Message, "Mega Region CN Plot Loading Error", DialogButtons.Ok);
                }

                DialogService.Message = null;
                DialogService.EndProcess(true);
                DialogService.IsCancellable = false;
                DialogService.IsCancelling = false;
                DialogService.ShowProgress = false;
            });
        }

        /// <summary>
        /// Builds the fixed CN plot tab. It combines the sample table, a non-syncing CN segments
        /// table, the reference-normal metadata from the result's HDF5 file if present, and any
        /// saved color and shape settings. It also subscribes the CN tables' selection changes so
        /// the plot follows the selected region.
        /// </summary>
        void CreateCNPlotTab()
        {
            // CN Plot
            var value = AnalysisResult.GetSetting("CNPlot");
            GraphSettings colorSettings = null;
            var hasSettings = false;
            if (!string.IsNullOrEmpty(value))
            {
                var graphSettings = GraphSettings.Deserialize(value);
                // Single requires exactly one saved entry and throws for zero or several.
                // SaveCnPlotSettings always writes a list of one, so a round trip satisfies this.
                colorSettings = graphSettings.Single();
                hasSettings = true;
            }

            // Selecting a row in the CN summary or region QC table moves the plot to that row's
            // region through UpdateCNPlotTabSelectedRegion.
            _cnSummaryTab.Table.Collection.SelectionChanged += (sender, args) => UpdateCNPlotTabSelectedRegion();

            if (_cnRegionQcTab != null)
                _cnRegionQcTab.Table.Collection.SelectionChanged += (sender, args) => UpdateCNPlotTabSelectedRegion();

            var viewFactory = new DefaultViewFactory(DialogService);

            var summaryTable = new CNSegmentsTableVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService)
            {
                SynchronizeWithSelectedSamples = false
            };
            summaryTable.Initialize(false);

            // Stays null when the result has no reference-normal HDF5 file. The pickers and the
            // plot receive this null or non-null state.
            SimpleTable referenceNormalMetadata = null;
            if (AnalysisResult.PartExists(@"AxiomAnalysisSuiteData\CN_reference_normal.a5"))
            {
                using (var reader = new Hdf5RefFileReader())
                {
                    reader.Open(Path.Combine(AnalysisResult.FilePath, @"AxiomAnalysisSuiteData\CN_reference_normal.a5"));
                    referenceNormalMetadata = reader.ReadDataTableToSimpleTable("/", "CN_reference_normal");
                }
            }

            var colorPicker = new CNPlotColorPickerVM(_sampleTab.Table, referenceNormalMetadata != null);
            colorPicker.Initialize();

            var shapePickerVm = new CNPlotShapePickerVM(_sampleTab.Table, referenceNormalMetadata != null);
            shapePickerVm.Initialize();

            var barcode = summaryTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "zensaro-plate-barcode"));
            var ratioColumn = summaryTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnName, "MedianLog2Ratio"));
            // When the segments table has no barcode column, one is built by joining each row's
            // cel_files value to the sample table's barcode for the same file. This path uses the
            // cel_files column from the segments table and the barcode column from the sample
            // table.
            if (barcode == null)
            {
                var celfiles = summaryTable.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "cel_files"));
                barcode = _sampleTab.Table.AllColumns.FirstOrDefault(column => string.Equals(column.ColumnKey, "zensaro-plate-barcode"));
                barcode = new CNBarcodeColumnVM(new JoinedRowValueRetriever<string>(_sampleTab.Table.FullCollection, celfiles.GetStringValueRetriever(), barcode.GetStringValueRetriever()));
            }

            // The plot shares the sample table's selected-rows collection through its
            // SelectionManager. Samples picked in the plot come back through SamplesSelected.
            _cnPlotTab = new CNPlotVM(viewFactory,_sampleTab.Table, summaryTable, referenceNormalMetadata, barcode, ratioColumn, shapePickerVm, colorPicker)
                         {
                             CanBeRemoved = false,
                             TabIndex = 1,
                             SelectionManager = new SelectionManager(_sampleTab.Table.Collection.SelectedRows)
                         };
            _cnPlotTab.SamplesSelected += CNPlotTabOnSamplesSelected;
            var scaleSettingsInfo = new CNPlotScaleSettingsInfo(_cnPlotTab);
            _cnPlotTab.CopySelectedIds = new CopySelectedIdsCommand(_sampleTab.Table);
            _cnPlotTab.SetScaleCommand = new CNPlotSetScaleCommand(scaleSettingsInfo, AnalysisResult.DialogService, OnScaleSettingsChanged);

            // Saved color and shape choices are applied only after the pickers have been
            // initialized and handed to the plot.
            if (hasSettings)
            {
                colorPicker.ApplySettings(colorSettings.ColorSetting);
            }

            if (hasSettings)
            {
                // The saved shape is matched by ColumnKey among the picker's non-null column
                // choices. If no key matches, the shape column becomes null.
                shapePickerVm.ShapeColumn =
                    shapePickerVm.Columns.Where(c => c.Item2 != null)
                                 .Select(c => c.Item2)
                                 .FirstOrDefault(c => c.ColumnKey == colorSettings.ShapeSetting);

            }

            _cnPlotTab.TabClosed += CnPlotTab_TabClosed;

            // The initial region is set before the tab is added. This call may also select the
            // first row of the CN table when nothing is selected.
            UpdateCNPlotTabSelectedRegion();
            TabCollection.Add(_cnPlotTab);
        }

        /// <summary>
        /// Unsubscribes first so this runs at most once per plot. Settings and reference normals
        /// are saved while _cnPlotTab is still set, because SaveCnPlotReferenceNormals does nothing
        /// once the field is null. OnDispose calls this same method for a plot that is still open.
        /// </summary>
        private void CnPlotTab_TabClosed(object sender, EventArgs e)
        {
            _cnPlotTab.TabClosed -= CnPlotTab_TabClosed;
            SaveCnPlotSettings(sender, e);
            SaveCnPlotReferenceNormals();

            _cnPlotTab = null;
        }

        /// <summary>
        /// Stores the plot's color and shape choices as a one-element list under the "CNPlot"
        /// setting. CreateCNPlotTab reads that setting back with Single.
        /// </summary>
        void SaveCnPlotSettings(object sender, EventArgs eventArgs)
        {
            var cnPlotVm = (CNPlotVM)sender;

            var graphSettings = new GraphSettings("CN Region Plot", string.Empty, string.Empty, GraphType.CNPlot, true)
                                {
                                    ColorSetting = cnPlotVm.ColorPicker?.GetSettings(),
                                    ShapeSetting = cnPlotVm.ShapePicker.ShapeColumn?.ColumnKey
                                };

            var serialized = GraphSettings.Serialize(new List<GraphSettings> { graphSettings });
            AnalysisResult.SetSetting("CNPlot", serialized);
        }

        /// <summary>
        /// Writes each reference-normal flag edited in the CN plot back into the result's HDF5
        /// dataset. Only rows that have a reference-normal row index are written, and the value is
        /// stored upper-cased, which matches the "TRUE" comparison in
        /// CreateCNRegionRefNormalsTxtFile.
        /// </summary>
        private void SaveCnPlotReferenceNormals()
        {
            if (_cnPlotTab == null)
                return;


            if (AnalysisResult.PartExists(@"AxiomAnalysisSuiteData\CN_reference_normal.a5"))
            {
                var filename = Path.Combine(AnalysisResult.FilePath, @"AxiomAnalysisSuiteData\CN_reference_normal.a5");
                var newFilename = filename + ".new";
                // The editor writes to a ".new" copy. CloseEditor runs before the using block
                // ends, and only then is the copy moved over the original and the temporary
                // deleted.
                using (var writer = new Hdf5DataSetEditor(filename, newFilename, "CN_reference_normal"))
                {
                    foreach (CNCallsData data in _cnPlotTab.GetCNCallsData())
                    {
                        if (data.ReferenceNormalRowIndex != null)
                        {
                            writer.SetValue(data.ReferenceNormalRowIndex.Value, 2, data.ReferenceNormal.ToString().ToUpper());
                        }
                    }
                    writer.CloseEditor();
                }

                File.Copy(newFilename, filename, true);
                File.Delete(newFilename);
            }
        }

        /// <summary>
        /// Applies a selection made in the CN plot to the sample table. Adding to the selection
        /// scrolls to the first added row, while replacing it scrolls to the whole selection.
        /// </summary>
        void CNPlotTabOnSamplesSelected(object sender, SamplesSelectionEventArgs args)
        {
            if (args.AddToSelection)
            {
                _sampleTab.Table.Collection.AddToSelection(args.SelectedRows);
                if (args.SelectedRows.Any())
                    _sampleTab.Table.ScrollToRow(args.SelectedRows.First());
            }
            else
            {
                _sampleTab.Table.Collection.SetSelection(args.SelectedRows);
                _sampleTab.Table.ScrollToSelection();
            }
        }

        /// <summary>
        /// Callback from the set-scale command. It stores the auto-scale flag and the manual Y
        /// range, then redraws the plot's data.
        /// </summary>
        void OnScaleSettingsChanged(bool autoScale, GraphRange rangeY)
        {
            _cnPlotTab.AutoScale = autoScale;
            _cnPlotTab.ManualValuesRange = rangeY;
            _cnPlotTab.UpdateDataSource();
        }

        /// <summary>
        /// Picks the region QC table when its tab is active, and the CN summary table otherwise. As
        /// a side effect it selects the first row when nothing is selected and the table has rows.
        /// It returns an empty string only when the table is empty; Single throws if the table has
        /// no CN_Region column.
        /// </summary>
        string GetSelectedRegion()
        {
            TableVM table = _cnRegionQcTab?.IsActive ?? false ? _cnRegionQcTab.Table : _cnSummaryTab.Table;

            if (!table.Collection.SelectedRows.Any() && table.Collection.Any())
                table.Collection.SetSelection(table.Collection.First());

            var regionRetriever = table.AllColumns.Single(c => c.ColumnKey == "CN_Region").GetStringValueRetriever();
            if (!table.Collection.SelectedRows.Any())
                return string.Empty;

            return RetrieveCNRegion(table.Collection.SelectedRows.First(), regionRetriever);
        }

        /// <summary>
        /// A row without a CN_Region value throws InvalidOperationException. The offending row is
        /// attached under the "Row" key of the exception's Data.
        /// </summary>
        private static string RetrieveCNRegion(RowVM cnSummaryRow, IValueRetriever<string> regionRetriever)
        {
            string region;
            if (!regionRetriever.TryGetValue(cnSummaryRow, out region))
            {
                throw new InvalidOperationException("Unable to get CN_Region for current row")
                                    { Data = { { "Row", cnSummaryRow } } };
            }
            return region;
        }

        /// <summary>
        /// The plot is updated only for a non-empty region that differs from the current one, which
        /// avoids redrawing when the selection stays on the same region.
        /// </summary>
        void UpdateCNPlotTabSelectedRegion()
        {
            string selectedRegion = GetSelectedRegion();

            if (!string.IsNullOrEmpty(selectedRegion) &&
                    _cnPlotTab.SelectedRegion != selectedRegion)
            {
                _cnPlotTab.SelectedRegion = selectedRegion;
            }
        }

        /// <summary>
        /// Restores saved graph tabs. Cluster-graph types map onto the existing cluster graph and
        /// restore its chosen graph type; default graphs are matched by name to tabs already added;
        /// and each other setting builds a new box plot, plate view or scatter plot. For example, a
        /// saved custom scatter plot of X=call_rate and Y=MAPD becomes a new removable tab with
        /// those columns, or null columns if the keys no longer exist.
        /// </summary>
        void LoadGraphSettings(IEnumerable<GraphSettings> graphSettings)
        {
            if (_sampleTab?.Table == null)
                return;

            ColumnVM barcodeColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "zensaro-plate-barcode");
            ColumnVM wellColumn = _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "zensaro-plate-peg-wellposition");

            foreach (var setting in graphSettings)
            {
                GraphTabVM tab = null;
                ColumnVM columnX = setting.ColumnX == null ? null : _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == setting.ColumnX);
                ColumnVM columnY = setting.ColumnY == null ? null : _sampleTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == setting.ColumnY);
                if (setting.GraphType == GraphType.Table || setting.GraphType == GraphType.SignalClusterGraph ||
                    setting.GraphType == GraphType.Log2Graph)
                {
                    var graphType = AnalysisResult.GetSetting("SelectedClusterGraphType");
                    tab = _clusterGraphTab;
                    if (!string.IsNullOrEmpty(graphType))
                    {
                        // Enum.Parse throws for a stored name that is not a GraphType member.
                        _clusterGraphTab.GraphType = (GraphType)Enum.Parse(typeof(GraphType), graphType);
                    }
                }
                else if (setting.IsDefault)
                {
                    tab = TabCollection.OfType<GraphTabVM>().FirstOrDefault(t => t.TabName == setting.TabName && t.IsDefault);
                }
                else
                {
                    switch (setting.GraphType)
                    {
                        case GraphType.BoxPlot:
                            tab = new BoxPlotVM(_sampleTab.Table, columnX, columnY, DialogService, false);
                            break;
                        case GraphType.PlateView:
                            // A saved plate view is dropped for this session when the sample table
                            // lacks the barcode or well column.
                            if (barcodeColumn == null || wellColumn == null)
                                continue;

                            var plateSetting = setting as GraphSettingsWithPlates;
                            var usePlateName = plateSetting?.UsePlateName ?? false;
                            tab = new PlateTabVM(_sampleTab.Table, columnX, wellColumn, barcodeColumn, DialogService, false, usePlateName);
                            break;
                        case GraphType.ScatterPlot:
                            tab = new ScatterPlotVM(_sampleTab.Table, columnX, columnY, DialogService, false);
                            break;
                    }
                }

                if (tab != null)
                {
                    tab.ApplySettings(setting);
                    // Only new custom tabs are added here. Default graphs and the cluster graph
                    // already sit in TabCollection and only receive their settings.
                    if (tab.GraphType != GraphType.Table && tab.IsDefault == false)
                    {
                        tab.TabIndex = 1;
                        tab.CanBeRemoved = true;
                        TabCollection.Add(tab);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the views after calls change. The cluster graph is reloaded unless the change
        /// came from it. When the SNP table is filtered or sorted on ChangedCall, the filter and
        /// sort are rerun because rows may move or hide; otherwise only the collection is
        /// refreshed.
        /// </summary>
        private void OnCallsChanged(bool changedInClusterGraph = false)
        {
            if (!changedInClusterGraph)
                _clusterGraphTab?.Reload();
            var changedCallColumn = _snpSummaryTab?.Table?.AllColumns.
                FirstOrDefault(c => c.ColumnKey == "ChangedCall");

            if (changedCallColumn == null)
                return;

            if (changedCallColumn.FilterCount > 0 || changedCallColumn.SortDirection != ColumnSortDirection.None)
            {
                _snpSummaryTab.Table.UpdateFilterAndSort();
            }
            else
            {
                _snpSummaryTab.Table.Collection.Refresh(false);
            }
            _clusterGraphTab?.SetDefaultDrawBySelection();
        }

        /// <summary>
        /// Asks for a tab-separated change-call file and applies it in the background through
        /// OnChangeCallByTxt. The result is reported in OnChangeCallByTxtCompleted.
        /// </summary>
        private void ChangeCallByTxt()
        {
            if (_snpSummaryTab == null || _snpSummaryTab.Table == null)
                return;

            if (_sampleTab == null || _sampleTab.Table == null)
                return;

            if (AnalysisResult.CurrentSNPDataReader == null)
                return;

            string txtFilePath;

            if (!DialogService.ShowSelectFileDialog("Select Change Calls Txt File", new[] { ".txt" },
                out txtFilePath))
            {
                return;
            }

            DialogService.BeginProcess(true);
            DialogService.ShowProgress = true;
            DialogService.Progress = 0;

            TaskHelper.RunAsync<string, string>(OnChangeCallByTxt, txtFilePath, OnChangeCallByTxtCompleted,
                true);
        }

        /// <summary>
        /// Returns whether a call string is accepted, and gives its numeric code. Without a valid
        /// call map, the string is parsed and its code must be a call-map key. With two alleles at
        /// most, any dictionary key is accepted; otherwise the string must also be in the allowed
        /// list for the probeset's allele count. Any exception, such as a missing key, gives false.
        /// </summary>
        private static bool CheckIfCallCodeIsValid(string callString, ICollection<string> callsListbasedOnNumallele, out sbyte callCode)
        {
            callCode = 0;

            if (!CallConverter.IsCallMapValid)
            {
                return CallConverter.TryParseCallString(callString, out callCode)
                    && CallConverter.CallMap.ContainsKey(callCode);
            }

            try
            {
                if (CallConverter.MaximumAlleles == 2)
                {
                    callCode = CallConverter.DicCallsToNCCallCodes[callString];
                }
                else
                {

                    if (!callsListbasedOnNumallele.Contains(callString))
                        return false;

                    callCode = CallConverter.DicCallsToNCCallCodes[callString];

                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies call changes from a tab-separated file to the SNP data reader. The header must
        /// name a probeset ID column, and every other column must name a known sample, optionally
        /// with a " Call Codes" or "_call_code" suffix. For example, "probeset_id, S1_call_code, S2
        /// Call Codes" maps columns 1 and 2 to samples S1 and S2. Any unknown sample, short row,
        /// unknown probeset or invalid call aborts the whole file.
        /// </summary>
        private string OnChangeCallByTxt(string txtFilePath)
        {
            Stopwatch timer = Stopwatch.StartNew();
            var reader = AnalysisResult.CurrentSNPDataReader;
            string line;
            Dictionary<string, string> headers;

            using (var textReader = new StreamReader(_fileService.OpenRead(txtFilePath), System.Text.Encoding.UTF8, true, 4096))
            {
                // SkipHeaders consumes the leading header lines and returns the first line after
                // them, which is read as the column header row.
                line = Utils.SkipHeaders(textReader, out headers);
                string[] headerParts = line.Split('\t');

                var probesetIdIndex = -1;
                var changedColumns = new List<KeyValuePair<int, int>>();

                for (var i = 0; i < headerParts.Length; i++)
                {
                    var columnName = headerParts[i];

                    if (columnName.Equals("probeset_id", StringComparison.OrdinalIgnoreCase)
                        || columnName.Equals("Probe Set ID", StringComparison.OrdinalIgnoreCase))
                    {
                        probesetIdIndex = i;
                        continue;
                    }

                    columnName = Utils.TrimEnd(columnName, " Call Codes");
                    columnName = Utils.TrimEnd(columnName, "_call_code");

                    if (string.IsNullOrEmpty(columnName) || columnName.Equals("	", StringComparison.InvariantCultureIgnoreCase)
                        || columnName.Equals("	", StringComparison.InvariantCultureIgnoreCase) || columnName.StartsWith("\t", StringComparison.InvariantCultureIgnoreCase)
                        || columnName.StartsWith("	", StringComparison.InvariantCultureIgnoreCase) || columnName.EndsWith("\t", StringComparison.InvariantCultureIgnoreCase)
                        || columnName.EndsWith("	", StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new Exception("Empty column detected or too many spaces or tabs used between columns.\n\nExiting change call by text file process.");
                    }

                    // A column whose name has no matching sample index aborts the whole file with
                    // an exception, before any data row is read.
                    var sampleId = reader.GetSampleIndex(columnName);
                    if (sampleId >= 0)
                    {
                        changedColumns.Add(new KeyValuePair<int, int>(i, sampleId));
                    }
                    else
                    {
                        throw new Exception("One or more samples from text file not found in batch.\n\nExiting change call by text file process.");
                    }
                }

                if (probesetIdIndex == -1)
                {
                    throw new Exception("The column \"probeset_id\" cannot be found.");
                }

                if (reader.SampleCount == 0)
                {
                    throw new Exception("Change call file does not include any valid sample names.\n\nExiting change call by text file process.");
                }

                if (changedColumns.Count == 0)
                {
                    throw new Exception("Change call file does not include any valid sample names.\n\nExiting change call by text file process.");
                }

                var updateCount = 0;
                // Progress is the stream position divided by the file length. Because StreamReader
                // reads ahead in buffers, the value runs a little ahead of the line being
                // processed.
                double fileSize = Convert.ToDouble(textReader.BaseStream.Length);
                double progress;
                // Updates are batched while the file is read and switched back on in finally, even
                // when an exception is thrown mid-file.
                reader.DoUpdate = false;
                try
                {
                var count = 0;

                ICollection<string> callsListbasedOnNumallele = null;

                while (!textReader.EndOfStream)
                {
                    line = textReader.ReadLine();

                    if (string.IsNullOrEmpty(line))
                        continue;

                    string[] parts = line.Split('\t');

                    if (parts.Length < headerParts.Length)
                    {
                        throw new Exception($"Row with less columns than the column headers was detected." +
                                            $"\n\"{line}\"\n\nExiting change call by text file process.");
                    }

                    BlobRowInfo probesetIndex = reader.GetProbesetIndex(parts[probesetIdIndex]);
                    if (probesetIndex == null || probesetIndex.Index < 0)
                    {
                        throw new Exception("Change call file contains invalid Probe Set ID or empty row(s).\n\nExiting change call by text file process.");
                    }
                    ProbesetRow probesetRow = reader.GetProbesetRowByIndex(probesetIndex);
                    // A copy of the probeset's current calls, indexed by sample index. Changed
                    // values are written into it, and it is sent back in one update.
                    var originalCalls = probesetRow.Samples.Select(a => a.CallByte).Cast<sbyte?>().ToArray();
                    bool isValueChanged = false;

                    // The allele count is taken from the first sample's signals and selects which
                    // call strings are allowed for this probeset.
                    int numAlleles = probesetRow.Samples[0].allelesSignals.Count();
                    sbyte callCode = 0;

                    // Each distinct field of the row is validated once. Fields containing the
                    // probeset ID are skipped, any integer field switches the row to integer call
                    // codes, and any other field must be a valid call string.
                    var uniqueCallString = parts.Select(x => (x)).Distinct();

                    if (CallConverter.NumAllelesCallMap.ContainsKey(numAlleles))
                        callsListbasedOnNumallele = CallConverter.NumAllelesCallMap[numAlleles];

                    int tempInt;

                    bool checkInt = false;
                    foreach (var item in uniqueCallString)
                    {
                        if (!item.Contains(probesetRow.ID))
                        {
                            if (int.TryParse(item, out tempInt))
                            {
                                checkInt = true;
                            }
                            else if (!CheckIfCallCodeIsValid(item, callsListbasedOnNumallele, out callCode))
                            {
                                throw new Exception("Change call file contains invalid call code string: " + item + " for probeset: " + probesetRow.ID);
                            }
                        }
                    }

                    foreach (var changedColumn in changedColumns)
                    {
                        string val = parts[changedColumn.Key];
                        if (checkInt)
                        {
                            if (int.TryParse(val, out tempInt))
                            {
                                if (!CallConverter.ConvertFromAptCallCode(tempInt, probesetRow.Samples[0].allelesSignals.Count(), ref callCode))
                                {
                                    throw new Exception(string.Format("Change call file contains invalid call code: {0} for probeset: {1}", tempInt, probesetRow.ID));
                                }
                               callCode = (sbyte)tempInt;
                            }
                            else
                            {
                                callCode = CallConverter.DicCallsToNCCallCodes[val];
                            }
                        }
                        else
                        {
                            callCode = CallConverter.DicCallsToNCCallCodes[val];
                        }

                        // Only cells whose code differs from the stored call count as changes.
                        // Rows where nothing differs cause no write.
                        if (originalCalls[changedColumn.Value].Value != callCode)
                        {
                            originalCalls[changedColumn.Value] = callCode;

                            isValueChanged = true;
                            updateCount++;

                            // Progress is pushed only when the running counter reaches a multiple
                            // of 500, which limits UI updates on large files.
                            if (++count % 500 == 0)
                            {
                                progress = textReader.BaseStream.Position / fileSize;

                                DialogService.Progress = progress;
                            }
                        }
                    }

                    // Each probeset is written at most once, with all of its changed samples
                    // together.
                    if (isValueChanged)
                        reader.UpdateProbeset(probesetIndex, originalCalls);
                    if (++count % 500 == 0)
                    {
                        progress = textReader.BaseStream.Position / fileSize;

                        DialogService.Progress = progress;
                    }
                }

                LoggingService.Information("@@@@@@@@@change call time in ms  " + timer.ElapsedMilliseconds + " for " + updateCount + " probesets.");
                DialogService.Progress = 1;
                }
                finally
                {
                    // Restored in finally so that a failure partway through the file still
                    // re-enables updates on the shared reader.
                    reader.DoUpdate = true;
                }
            }
            return txtFilePath;
        }

        /// <summary>
        /// Ends the busy state first. Views are refreshed only when the file was applied without an
        /// exception.
        /// </summary>
        private void OnChangeCallByTxtCompleted(string txtFilePath, Exception ex)
        {
            DialogService.EndProcess(true);
            DialogService.ShowProgress = false;

            if (ex != null)
            {
                DialogService.ShowMessage("An error occurred while reading change call txt:\n" + ex.Message, "Change Call Error",
                    DialogButtons.Ok, true);
                return;
            }

            OnCallsChanged();
        }

        /// <summary>
        /// Reverting all samples is delegated to RevertAll. Otherwise the selected sample IDs are
        /// reverted in the background with progress reporting, and the views refresh only on
        /// success.
        /// </summary>
        private void RevertSamples(bool selectionOnly)
        {
            if (AnalysisResult.CurrentSNPDataReader == null)
                return;
            if (_sampleTab == null || _sampleTab.Table == null)
                return;

            if (!selectionOnly)
            {
                RevertAll();
                return;
            }

            DialogService.BeginProcess(true);
            DialogService.Progress = 0;
            DialogService.ShowProgress = true;

            TaskHelper.RunAsync(() =>
            {
                AnalysisResult.CurrentSNPDataReader.RevertSamples(OnProgressUpdated,
                        _sampleTab.Table.Collection.SelectedRows.Select(s => s.ID).ToArray());
            }, (ex) =>
            {
                DialogService.Progress = 1;
                DialogService.ShowProgress = false;
                if (ex != null)
                {
                    DialogService.ShowMessage("An error occurred while reverting calls:\n" + ex.Message, "Revert Calls Error",
                        DialogButtons.Ok, true);
                }
                else
                {
                    OnCallsChanged();
                }
                DialogService.EndProcess(true);
            });
        }

        /// <summary>
        /// Reverts the selected SNP rows one by one on the calling thread. There is no progress
        /// bar, and the views refresh only if every revert succeeded. Reverting all goes through
        /// RevertAll, so reverting all SNPs and reverting all samples do the same thing.
        /// </summary>
        private void RevertSnPs(bool selectionOnly)
        {
            if (AnalysisResult.CurrentSNPDataReader == null)
                return;

            if (_sampleTab == null || _sampleTab.Table == null)
                return;

            if (!selectionOnly)
            {
                RevertAll();
                return;
            }

            DialogService.BeginProcess(false);

            try
            {
                var reader = AnalysisResult.CurrentSNPDataReader;
                foreach (RowVM row in _snpSummaryTab.Table.Collection.SelectedRows)
                {
                    reader.RevertProbeset(row.ID);
                }

                OnCallsChanged();
            }
            finally
            {
                DialogService.EndProcess(false);
            }
        }

        /// <summary>
        /// Reverts every call in the reader in the background. On success it refreshes through
        /// OnCallsChanged, and on failure it shows the error.
        /// </summary>
        private void RevertAll()
        {
            if (AnalysisResult.CurrentSNPDataReader == null)
                return;

            if (_sampleTab == null || _sampleTab.Table == null)
                return;

            DialogService.BeginProcess(true);
            DialogService.Progress = 0;
            DialogService.ShowProgress = true;

            TaskHelper.RunAsync(() =>
            {
                AnalysisResult.CurrentSNPDataReader.RevertAll(OnProgressUpdated);
            }, (ex) =>
            {
                DialogService.Progress = 1;
                DialogService.ShowProgress = false;
                if (ex != null)
                {
                    DialogService.ShowMessage("An error occurred while reverting calls:\n" + ex.Message, "Revert Calls Error",
                        DialogButtons.Ok, true);
                }
                else
                {
                    OnCallsChanged();
                }
                DialogService.EndProcess(true);
            });
        }

        private void OnProgressUpdated(double progress)
        {
            DialogService.Progress = progress;
        }

        private void OnWorkflowInfoMessageChanged(WorkflowInfo workflow)
        {
            if (workflow != null)
            {
                DialogService.Message = workflow.Message;
            }
        }

        private void OnWorkflowInfoProgressUpdated(WorkflowInfo workflow)
        {
            if (workflow != null)
            {
                DialogService.Progress = workflow.ShownProgress;
            }
        }

        /// <summary>
        /// Deletes the temporary performance file copied for a supplemental run. Any failure is
        /// swallowed, so cleanup never ends the reanalysis completion early.
        /// </summary>
        public void CleanupReanalyzeSnpTempFiles(string psPerformanceFilePath)
        {
            try
            {
                if (psPerformanceFilePath != null && _fileService.Exists(psPerformanceFilePath))
                {
                    _fileService.Delete(psPerformanceFilePath);
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnProgressChanged(object sender, DataAccess.CommonEventArgs.ProgressEventArgs e)
        {
            DialogService.Progress = e.Progress;
            DialogService.Message = e.Status;
        }

        /// <summary>
        /// Passed to the supplemental and OTV workflows, which can switch the cancel button on or
        /// off while they run.
        /// </summary>
        public void SetCancellableMethod(bool allowCancel)
        {
            DialogService.IsCancellable = allowCancel;
        }

        /// <summary>
        /// Reruns a SNP workflow on this result: regenerate metrics, PS supplemental or the OTV
        /// caller. It collects options in a dialog, prepares posterior and threshold inputs,
        /// disconnects the result, and runs the workflow in the background. In the completion it
        /// reconnects, deletes temporary files, reports the outcome, and reloads the SNP and sample
        /// tables and the graphs.
        /// </summary>
        private void ReanalyzeSnp(WorkflowMode workflowMode)
        {
            if (_snpSummaryTab?.Table == null || _clusterGraphTab == null)
                return;

            string algorithmName;
            double height;
            // Each mode sets the dialog title and height. Any other mode throws before a dialog is
            // shown.
            if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics))
            {
                algorithmName = "Regenerate SNP Metrics";
                height = 620;
            }
            else if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowSupplementalCalls))
            {
                algorithmName = "Run PS Supplemental";
                height = 600;
            }
            else if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowOTVCalls))
            {
                algorithmName = "Run OTV Caller";
                height = 170;
            }
            else
            {
                throw new Exception("The Workflow Type " + workflowMode.DisplayName + " is not supported.");
            }

            // A posterior file that is missing from the result directory becomes an empty string.
            // The dialog receives only file names.
            var multiAllelicSnpPosteriorsFile = Path.Combine(this.AnalysisResult.DirectoryPath, "AxiomGT1.snp-posteriors.multi.txt");
            if (!this._fileService.Exists(multiAllelicSnpPosteriorsFile))
            {
                multiAllelicSnpPosteriorsFile = string.Empty;
            }

            var biallelicSnpPosteriorsFile = Path.Combine(this.AnalysisResult.DirectoryPath, "AxiomGT1.snp-posteriors.txt");
            if (!this._fileService.Exists(biallelicSnpPosteriorsFile))
            {
                biallelicSnpPosteriorsFile = string.Empty;
            }

            var reanalyzeVm = new ReanalyzeSNPsDialogVM(AnalysisResult, DialogService, LibraryService, ConfigurationService, workflowMode,
                Path.GetFileName(biallelicSnpPosteriorsFile), Path.GetFileName(multiAllelicSnpPosteriorsFile));
            if (reanalyzeVm.HasError)
                return;

            if (!DialogService.ShowDialog(algorithmName, new ReanalyzeSNPsDialog(reanalyzeVm), DialogButtons.OkCancel,
                600, height, true, true, false))
            {
                return;
            }

            // Only the regenerate mode warns about an unset ps2snp file, and only a true answer
            // lets the run continue.
            if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics) && string.IsNullOrWhiteSpace(reanalyzeVm.PsToSnpFilePath))
                if (!DialogService.ShowMessage("It is recommended for ps2snp to be set before running analysis. Do you want to proceed without setting it?", algorithmName, DialogButtons.YesNoCancel))
                    return;
            DialogService.Progress = 0;
            DialogService.IsCancelling = false;
            // Subscribed for this run only. The finally block of the completion removes it.
            DialogService.IsCancellingChanged += DialogService_IsCancellingChanged;
            DialogService.BeginProcess(true);

            // ensure AnalysisResult.DirectoryPath exists
            if (!_directoryService.Exists(this.AnalysisResult.DirectoryPath))
            {
                Directory.CreateDirectory(this.AnalysisResult.DirectoryPath);
            }

            // Need to create temp directory to save temp files.
            var snpTempDir = Path.Combine(this.AnalysisResult.DirectoryPath, "Temp");

            if (!_directoryService.Exists(snpTempDir))
            {
                _directoryService.CreateDirectory(snpTempDir);
            }

            // Need to copy biallelicSnpPosteriorsFile to temp file to prevent it from being deleted!
            string posteriorFilePath = null;
            string multiPosteriorFilePath = null;
            bool deletePosteriorFile = false;
            bool deleteMultiPosteriorFile = false;
            string psPerformanceFilePath = null;
            bool result = false;
            string posteriorFileToReload = null;

            // When the cluster graph is showing the OTV or supplemental posterior file that this
            // run produces, the reader is released here. After the run, that file is reloaded from
            // the result if it still exists.
            if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowOTVCalls) &&
                _clusterGraphTab.PosteriorModelReader != null && _clusterGraphTab.PosteriorModelReader.Path == "OTV_Caller\\OTV.snp-posteriors.txt")
            {
                posteriorFileToReload = "OTV_Caller\\OTV.snp-posteriors.txt";
            }

            if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowSupplementalCalls) &&
                _clusterGraphTab.PosteriorModelReader != null && _clusterGraphTab.PosteriorModelReader.Path == "PsClassificationSupplemental\\Supplemental.snp-posteriors.txt")
            {
                posteriorFileToReload = "PsClassificationSupplemental\\Supplemental.snp-posteriors.txt";
            }

            if (!string.IsNullOrEmpty(posteriorFileToReload))
            {
                _clusterGraphTab.ClusterModelsVM.PosteriorModelReader = null;
            }

            // The result stays disconnected for the whole background run. The completion must
            // reconnect it, and a failed reconnect aborts cleanup and shuts the application down.
            AnalysisResult.Disconnect();
            AxiomAPTAnalysisBL.IAnalysisWorkflow analysis = null;

            TaskHelper.RunAsync(() =>
            {
                var config = AnalysisResult.GetAnalysisConfiguration();
                var libraryPath = LibraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName);

                AnalysisConfiguration.RemoveLibraryPaths(config as AnalysisConfiguration, libraryPath);

                // For regenerate, a missing configuration is replaced by a blank one for the
                // array. The ps2snp path chosen in the dialog is written into the
                // probeset_genotyping step's "ps2snp-file" entry when that entry exists.
                if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics))
                {
                    if (config == null)
                    {
                        config = AnalysisConfiguration.CreateBlankAnalysisConfiguration("New", AnalysisResult.ArrayTypeName, libraryPath);
                    }

                    var step = config.Steps.FirstOrDefault(s => s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase));
                    var psFile = step?.AnalysisFiles.FirstOrDefault(f => f.Name.Equals("ps2snp-file", StringComparison.OrdinalIgnoreCase));
                    if (psFile != null)
                    {
                        psFile.FileName = reanalyzeVm.PsToSnpFilePath;
                    }
                }

                if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics))
                {
                    string specialSnpFileNames = Path.Combine(libraryPath, AnalysisResult.ChipType + ".specialSNPs");
                    if (!_fileService.Exists(specialSnpFileNames))
                    {
                        DialogService.ShowMessage("Warning: A special SNPs file was not found. If this is a Human Array Analysis please note any hemizygous probesets (for example those in mitochondrial and Y chromosomes) will not be handled correctly in Ps_Metrics and Ps_Classification.",
                            null, DialogButtons.Ok);
                    }
                }

                // Supplemental needs the performance file from an earlier regenerate run. It is
                // extracted to a new temporary path, which the completion deletes.
                if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowSupplementalCalls))
                {
                    if (!AnalysisResult.PartExists(@"SNPolisher\Ps.performance.txt"))
                    {
                        throw new Exception("The file Ps.performance.txt does not exist. Please run regenerate snp metric.");
                    }
                    psPerformanceFilePath = Path.Combine(ConfigurationService.GetNewTempFilePath(), "Ps.performance.txt");
                    AnalysisResult.ExtractByName(@"SNPolisher\Ps.performance.txt", psPerformanceFilePath);
                }

                // The threshold set in the dialog wins over the one stored with the result. A null
                // result from both stops the run with an exception.
                ThresholdConfiguration threshold = reanalyzeVm.ThresholdSettings != null
                    ? reanalyzeVm.ThresholdSettings.GetCurrentConfig()
                    : AnalysisResult.GetThresholdConfiguration();

                if (threshold == null)
                {
                    throw new Exception("A threshold configuration must be selected. Please select threshold configuration and run Regenerate SNP Metrics.");
                }

                // Posterior files that live inside the result are copied under a fresh temporary
                // name into the result's Temp folder and marked for deletion. A file chosen from
                // outside the result is used in place and not deleted. For example, choosing the
                // built-in biallelic file runs the workflow on a Temp copy that is removed in the
                // completion.
                if (reanalyzeVm.CurrentPosteriorFile != null)
                {
                    if (reanalyzeVm.CurrentPosteriorFile.Item2.Equals("AxiomGT1.snp-posteriors.txt", StringComparison.OrdinalIgnoreCase) ||
                        reanalyzeVm.CurrentPosteriorFile.Item2.Equals("PsClassificationSupplemental\\Supplemental.snp-posteriors.txt", StringComparison.OrdinalIgnoreCase) ||
                        reanalyzeVm.CurrentPosteriorFile.Item2.Equals("OTV_Caller\\OTV.snp-posteriors.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        posteriorFilePath = ConfigurationService.GetNewTempFilePath();
                        posteriorFilePath = Path.Combine(snpTempDir, Path.GetFileName(posteriorFilePath));
                        deletePosteriorFile = true;

                        // An entry labelled "OTV" is pointed at the OTV posterior path inside the
                        // result before the copy.
                        if (reanalyzeVm.CurrentPosteriorFile.Item1 == "OTV")
                        {
                            reanalyzeVm.CurrentPosteriorFile.Item2 = "OTV_Caller\\OTV.snp-posteriors.txt";
                        }

                        _fileService.Copy(Path.Combine(AnalysisResult.DirectoryPath, reanalyzeVm.CurrentPosteriorFile.Item2), posteriorFilePath);
                    }
                    else
                    {
                        posteriorFilePath = reanalyzeVm.CurrentPosteriorFile.Item2;
                        deletePosteriorFile = false;
                    }
                }

                // The multi-allelic posterior file is used only by the regenerate workflow.
                if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics) && reanalyzeVm.CurrentMultiPosteriorFile != null)
                {
                    if (reanalyzeVm.CurrentMultiPosteriorFile.Item2.Equals("AxiomGT1.snp-posteriors.multi.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        multiPosteriorFilePath = ConfigurationService.GetNewTempFilePath();
                        multiPosteriorFilePath = Path.Combine(snpTempDir, Path.GetFileName(multiPosteriorFilePath));
                        deleteMultiPosteriorFile = true;

                        _fileService.Copy(Path.Combine(AnalysisResult.DirectoryPath, reanalyzeVm.CurrentMultiPosteriorFile.Item2), multiPosteriorFilePath);
                    }
                    else
                    {
                        multiPosteriorFilePath = reanalyzeVm.CurrentMultiPosteriorFile.Item2;
                        deleteMultiPosteriorFile = false;
                    }
                }

                var sourceArrayLibraryPath = LibraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName);
                Utils.TryParseBool(ConfigurationService.GetGlobalSetting("DeleteRefModelBatch"), out bool isKeepRefLibrary);

                _workflowInfo = new WorkflowInfo(ConfigurationService.GetNewTempFilePath(), AnalysisResult.BatchName,
                    AnalysisResult.ChipType, AnalysisResult.WorkflowGuid, AnalysisResult.ArrayTypeName,
                    AnalysisResult.ArrayTypePackageName, workflowMode, AnalysisResult.FilePath, AnalysisResult.FilePath,
                    sourceArrayLibraryPath,
                    AnalysisResult.Profile,
                    ReadSampleInfo().Select(f => f.FilePath).ToList(), config, threshold, ConfigurationService, true, AnalysisResult.FilePath,
                    AnalysisResult.ArrayDisplayName, AnalysisResult.ArrayCategory, null, null, AnalysisResult.BatchId,
                    isKeepRefLibrary, true, null);

                _workflowInfo.MessageChanged += OnWorkflowInfoMessageChanged;
                _workflowInfo.ProgressChanged += OnWorkflowInfoProgressUpdated;
                ((AGATHA_Library.AnalysisResult)AnalysisResult).ProgressChanged += OnProgressChanged;
                DialogService.IsCancellable = true;
                DialogService.ShowProgress = true;
                analysis = AxiomAPTAnalysisBL.AbstractAnalysisWorkflow.CreateAnalysisWorkflow(_workflowInfo, LoggingService, ConfigurationService);
                // Regenerate runs only when CheckPosteriorFiles passes, and OTV only when
                // CheckPosteriorFile passes. Supplemental runs without a check. When a check
                // fails, result stays false and the completion shows the message that the check
                // stored on _workflowInfo.
                if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics))
                {
                    if (CheckPosteriorFiles(_workflowInfo, posteriorFilePath, multiPosteriorFilePath))
                    {
                        DialogService.Message = "Reanalyzing SNP, please wait. This may take a few minutes...";
                        result = analysis.RunSnpqcWorkflow(AnalysisResult, posteriorFilePath, multiPosteriorFilePath, reanalyzeVm.IsRunPsSupplementalSel,
                                        reanalyzeVm.IsUseSSPsSel);
                    }
                }
                else if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowSupplementalCalls))
                {
                    DialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
                    result = analysis.RunPsClassificationSupplemental(AnalysisResult, posteriorFilePath, SetCancellableMethod);
                }
                else if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowOTVCalls) && CheckPosteriorFile(_workflowInfo, posteriorFilePath))
                {
                    DialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
                    result = analysis.RunOtvCallerWorkflow(AnalysisResult, posteriorFilePath, reanalyzeVm.PidFilePath, SetCancellableMethod);
                }

                // After a successful regenerate or supplemental run, the cached SNP summary table
                // files are removed so the table is rebuilt from the new data.
                if (result)
                {
                    if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowRegenerateSNPMetrics) || workflowMode.IsLegacyEqual(WorkflowType.WorkflowSupplementalCalls))
                    {
                        AnalysisResult.RemoveFile(@"AxiomAnalysisSuiteData\SNPSummaryTable.header.bin");
                        AnalysisResult.RemoveFile(@"AxiomAnalysisSuiteData\SNPSummaryTable.bin");
                    }
                }

                // This runs whether or not the workflow succeeded, while _workflowInfo is still
                // set.
                RecalculateFilteredCR();

            }, (ex) =>
            {
                try
                {
                    // A missing file is treated as fatal. It is logged, and the application shuts
                    // down without reconnecting.
                    if (ex is FileNotFoundException)
                    {
                        DialogService.ShowMessage(ex.Message, "Closing Application",DialogButtons.Ok);
                        LoggingService.Fatal(ex);
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }
                    try
                    {
                        AnalysisResult.Connect();
                    }
                    catch (Exception reconnectException)
                    {
                        analysis.AbortCleanupForReanalyzeSnp();
                        DialogService.ShowMessage(reconnectException.Message, "Closing Application", DialogButtons.Ok);
                        LoggingService.Fatal(ex);
                        System.Windows.Application.Current.Shutdown();
                        return;

                    }

                    // Delete temp files
                    if (deletePosteriorFile)
                    {
                        Utils.TryDeleteFile(posteriorFilePath);
                    }

                    if (deleteMultiPosteriorFile)
                    {
                        Utils.TryDeleteFile(multiPosteriorFilePath);
                    }

                    if (psPerformanceFilePath != null)
                    {
                        Utils.TryDeleteFile(psPerformanceFilePath);
                    }

                    _clusterGraphTab.LoadPosteriorCommands();
                    if (!string.IsNullOrEmpty(posteriorFileToReload))
                    {
                        if (posteriorFileToReload == "PsClassificationSupplemental\\Supplemental.snp-posteriors.txt")
                        {
                            if (AnalysisResult.PartExists("PsClassificationSupplemental\\Supplemental.snp-posteriors.txt"))
                                _clusterGraphTab.LoadSuitcasePosteriorFile("Supplemental", posteriorFileToReload);
                        }
                        else if (posteriorFileToReload == "OTV_Caller\\OTV.snp-posteriors.txt")
                        {
                            if (AnalysisResult.PartExists("OTV_Caller\\OTV.snp-posteriors.txt"))
                                _clusterGraphTab.LoadSuitcasePosteriorFile("OTV", posteriorFileToReload);
                        }
                    }

                    // A cancelled run shows no outcome message, but the finally block below still
                    // resets the dialog state and reloads the views.
                    if (DialogService.IsCancelling)
                        return;

                    if (ex != null)
                    {
                        DialogService.ShowMessage(string.Concat(algorithmName, " Failed:\n", ex.Message), null,
                            DialogButtons.Ok);
                    }
                    else if (result)
                    {
                        // After a successful OTV run, the changed flags of the probesets listed in
                        // the PID file are refreshed before the graph and tables are reloaded.
                        if (workflowMode.IsLegacyEqual(WorkflowType.WorkflowOTVCalls))
                        {
                            UpdateHasChangedFlags(reanalyzeVm.PidFilePath);

                            _clusterGraphTab.Reload();
                            OnCallsChanged();
                        }
                    }
                    else
                    {
                        DialogService.ShowMessage(
                            string.Concat(algorithmName, " Failed:\n", _workflowInfo != null ? _workflowInfo.Message : string.Empty), null,
                            DialogButtons.Ok);
                    }
                }
                finally
                {
                    // Runs on every outcome. It resets the dialog, unsubscribes from and deletes
                    // the workflow info, removes temporary files, and reloads the SNP table, the
                    // sample table and the graphs.
                    DialogService.Progress = 1;
                    DialogService.IsCancellingChanged -= DialogService_IsCancellingChanged;
                    DialogService.IsCancelling = false;
                    DialogService.IsCancellable = false;
                    DialogService.Message = null;
                    DialogService.ShowProgress = false;
                    DialogService.EndProcess(false);

                    if (_workflowInfo != null)
                    {
                        _workflowInfo.MessageChanged -= OnWorkflowInfoMessageChanged;
                        _workflowInfo.ProgressChanged -= OnWorkflowInfoProgressUpdated;
                        _workflowInfo.Delete();
                        _workflowInfo = null;
                    }

                    CleanupReanalyzeSnpTempFiles(psPerformanceFilePath);

                    _snpSummaryTab.Table.Reload();
                    _snpSummaryTab.RaiseSNPMericsRegeneratedEvent();

                    ReloadSampleTable();
                }
            });
        }

        /// <summary>
        /// Deletes the filtered call-rate QC file and computes it again from the current workflow
        /// info and sample list. It relies on _workflowInfo having been set by ReanalyzeSnp.
        /// </summary>
        private void RecalculateFilteredCR()
        {
            var sampleQCFilteredCRTxtFile = Path.Combine(AnalysisResult.DirectoryPath, @"QC\Sample_QCFilteredCR.txt");
            _fileService.Delete(sampleQCFilteredCRTxtFile);
            AxiomAPTAnalysisBL.AbstractAnalysisWorkflow.calculateFilteredCR(_workflowInfo, AnalysisResult, ReadSampleInfo());
        }

        /// <summary>
        /// After the sample table reloads, the default graphs are pointed at the fresh columns, and
        /// then the saved graph settings are applied again.
        /// </summary>
        void ReloadSampleTable()
        {
            if (_sampleTab?.Table != null)
            {
                _sampleTab.Table.Reload();
            }

            var graphSettings = GraphSettings.Deserialize(AnalysisResult.GetSetting("Viewer.GraphTabSettings"));

            ReloadDefaultGraphs(graphSettings);
            LoadGraphSettings(graphSettings);
        }

        /// <summary>
        /// Fails when the path is blank or the file does not exist, and stores the reason on the
        /// workflow message.
        /// </summary>
        private bool CheckPosteriorFile(IWorkflowInfo workflow, string biallelicSnpPosteriorsFile)
        {
            if (string.IsNullOrWhiteSpace(biallelicSnpPosteriorsFile))
            {
                workflow.Message = "The posterior file does not exist";
                return false;
            }

            if (!_fileService.Exists(biallelicSnpPosteriorsFile))
            {
                workflow.Message = "The posterior file does not exist:" +
                                   Environment.NewLine + biallelicSnpPosteriorsFile;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blank paths are allowed and are not checked. Only named files that are missing cause a
        /// failure. For example, two missing files give the plural message listing both paths,
        /// while one missing file gives the singular message.
        /// </summary>
        private bool CheckPosteriorFiles(IWorkflowInfo workflow, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile)
        {
            IList<string> nonExistantFiles = new List<string>();
            if (!string.IsNullOrWhiteSpace(biallelicSnpPosteriorsFile))
            {
                if (!_fileService.Exists(biallelicSnpPosteriorsFile))
                    nonExistantFiles.Add(biallelicSnpPosteriorsFile);
            }

            if (!string.IsNullOrWhiteSpace(multiAllelicSnpPosteriorsFile))
            {
                if (!_fileService.Exists(multiAllelicSnpPosteriorsFile))
                    nonExistantFiles.Add(multiAllelicSnpPosteriorsFile);
            }

            if (nonExistantFiles.Count > 1)
                workflow.Message = "The specified posterior files do not exist: " +
                                   Environment.NewLine + string.Join(Environment.NewLine, nonExistantFiles.ToArray());
            else if (nonExistantFiles.Count > 0)
                workflow.Message = "The specified posterior file does not exist: " +
                                   Environment.NewLine + nonExistantFiles[0];
            return nonExistantFiles.Count == 0;
        }

        /// <summary>
        /// The binary sample info is preferred when present and read in its legacy format.
        /// Otherwise the text file is read.
        /// </summary>
        private List<SampleInfo> ReadSampleInfo()
        {
            var isLegacyHdf5 =
                AnalysisResult.PartExists(@"AxiomAnalysisSuiteData\sample_info.bin");

            var filename = isLegacyHdf5
                ? Path.Combine(AnalysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\sample_info.bin")
                : Path.Combine(AnalysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\sample_info.txt");

            using (var reader =
                new StreamReader(filename))
                return SampleInfo.ReadFrom(reader.BaseStream, isLegacyHdf5);
        }

        /// <summary>
        /// Refreshes the changed flag of each probeset ID listed in the file.
        /// </summary>
        private void UpdateHasChangedFlags(string pidFilePath)
        {
            using (var reader = Bootstrapper.Resolve<IProbesetIdTextTableReader>())
            {
                reader.Initialize(_fileService.OpenRead(pidFilePath));
                while (reader.MoveNext())
                    AnalysisResult.CurrentSNPDataReader.RefreshHasChangedFlag(reader.Current.ID);
            }
        }

        /// <summary>
        /// A cancel request while a reanalysis is running marks the workflow aborted, which the
        /// running workflow can observe.
        /// </summary>
        private void DialogService_IsCancellingChanged()
        {
            if (DialogService.IsCancelling && _workflowInfo != null)
                _workflowInfo.Status = WorkflowStatus.Aborted;
        }

        /// <summary>
        /// Starts reference-creation step 2 in a new batch. It rejects a batch name already on the
        /// dashboard and needs the step-2 workflow in the stored configuration. It then saves the
        /// new workflow, copies the CNRef and QC files, writes the CEL list and the
        /// reference-normal text, and launches the suite executable for the new batch. Returning
        /// true makes the caller shut this application down.
        /// </summary>
        private bool CreateReferenceStep2Workflow(ReferenceCreationStep2Input input)
        {
            IArrayType arrayType = LibraryService.GetArrayByPackage(input.ArrayTypePackageName);
            var config = AnalysisResult.GetAnalysisConfiguration();

            if (WorkflowService.GetAllWorkflowInfos().FirstOrDefault(w => w.BatchName == input.BatchName) != null)
            {
                DialogService.ShowMessage("Batch name " + input.BatchName + " already in use by the Dashboard.\n\n" +
                                          "If you wish to use this batch name, you will need to remove the batch from the Dashboard.",
                    "Run Analysis", DialogButtons.Ok, false);
                return false;
            }

            var workflow = config.Workflows.FirstOrDefault(w => w.WorkflowName.Equals("best_practices_copynumber_ref_creation_step2", StringComparison.OrdinalIgnoreCase));

            if (workflow == null)
            {
                DialogService.ShowMessage($"Cannot find workflow config for {"best_practices_copynumber_ref_creation_step2"}.",
                    "Run Analysis", DialogButtons.Ok, false);
                return false;
            }
            workflow.HasWorkflowKeys = true;

            var threadshold = AnalysisResult.GetThresholdConfiguration();

            // For example, output path "out" and batch "B2" give the settings file
            // "out\B2.suitcase" and the output folder "out\B2".
            var settingsPath = Path.Combine(input.OutputPath, input.BatchName + ".suitcase");
            var outputPath = Path.Combine(input.OutputPath, input.BatchName);

            var newWorkflow =
                WorkflowService.CreateWorkflow(Guid.NewGuid(),
                    input.BatchName, arrayType, workflow, settingsPath, outputPath,
                    input.FullCelFileList, config, threadshold,
                    LibraryService.GetPathByPackage(arrayType.PackageName), false, null, null, null, Guid.NewGuid(),
                    AnalysisResult.DirectoryPath, input.ModelName);

            newWorkflow.Save();

            var sourcePath = AnalysisResult.DirectoryPath;
            var destinationPathCN = Path.Combine(outputPath, "CNRef");
            var destinationPathQC = Path.Combine(outputPath, "QC");

            if (!Directory.Exists(destinationPathCN))
            {
                Directory.CreateDirectory(destinationPathCN);
            }

            if (!Directory.Exists(destinationPathQC))
            {
                Directory.CreateDirectory(destinationPathQC);
            }

            var filesInCN = Directory.GetFiles(Path.Combine(sourcePath, "CNRef"));
            var filesInQC = Directory.GetFiles(Path.Combine(sourcePath, "QC"));

            foreach (var s in filesInCN)
            {
                // File.Copy without overwrite throws when a file with the same name already exists
                // in the destination folder.
                File.Copy(s, Path.Combine(outputPath, "CNRef", Path.GetFileName(s)));
            }

            foreach (var s in filesInQC)
            {
                File.Copy(s, Path.Combine(outputPath, "QC", Path.GetFileName(s)));
            }

            AxiomAPTAnalysisBL.JobOrderHelper.CreateCelsTxtFile(input.CelFiles, destinationPathCN, Path.Combine(destinationPathCN, "cn_ref_cel_files.txt"));  // contains cel_Files

            string cn_ref_HDF5_File_in = Path.Combine(sourcePath, @"AxiomAnalysisSuiteData\CN_reference_normal.a5");    // contains cel_files
            string cn_ref_txt_File_out = Path.Combine(outputPath, "CNRef", Constants.CN_REF_NORMALS);
                                                                                                                         // create text file CN_reference_normal.txt file
            this.CreateCNRegionRefNormalsTxtFile(cn_ref_HDF5_File_in, cn_ref_txt_File_out);

            // check if AxiomAnalysisSuite.exe exists
            var exeName =
                    Path.Combine(
                        Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                        "AxiomAnalysisSuite.exe");

            // The executable must sit next to this assembly. If it does not, the workflow has
            // already been saved but no process is started, and false is returned.
            if (!File.Exists(exeName))
            {
                DialogService.ShowMessage($"Cannot find {Path.GetFileName(exeName)}.", "Run Analysis", DialogButtons.Ok);
                return false;
            }

            var startinfo =
                    new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = exeName,
                        Arguments =
                            $"--profile \"{ConfigurationService.CurrentProfile}\" --batchName \"{input.BatchName}\"",
                    };

            var process1 = new System.Diagnostics.Process { StartInfo = startinfo };
            process1.Start();

            return true;
        }

        /// <summary>
        /// Writes a three-column text table of CEL file, CN region and state from the
        /// reference-normal HDF5 dataset. A row whose normal_cn value is "TRUE" writes its
        /// normal_cn_state integer; any other row writes "NoCall". For example, a.CEL, R1, TRUE, 2
        /// becomes "a.CEL R1 2", and the same row with FALSE becomes "a.CEL R1 NoCall".
        /// </summary>
        private void CreateCNRegionRefNormalsTxtFile(string cnRefNormalHDF5File, string cnRefNormalTxtFile)
        {
            SimpleTable cnRefNormalTable = null;

            using (var reader = new Hdf5RefFileReader())
            {
                reader.Open(cnRefNormalHDF5File);
                cnRefNormalTable = reader.ReadDataTableToSimpleTable("/", "CN_reference_normal");
            }

            var celFilesIndex = cnRefNormalTable.Columns.IndexOf("cel_files");
            var CN_RegionIndex = cnRefNormalTable.Columns.IndexOf("CN_Region");
            var normal_cnIndex = cnRefNormalTable.Columns.IndexOf("normal_cn");
            var normal_cn_stateIndex = cnRefNormalTable.Columns.IndexOf("normal_cn_state");

            using (StreamWriter sw = new StreamWriter(cnRefNormalTxtFile))
            {
                sw.WriteLine("cel_files" + "\t"
                                   + "CN_Region" + "\t"
                                   + "CN_State");

                foreach (var item in cnRefNormalTable.Rows)
                {
                    var reference_normal = (item[normal_cnIndex].ToString() == "TRUE");
                    // Unboxing with (int) requires the stored value to be a boxed Int32 and throws
                    // InvalidCastException otherwise.
                    var cn_state = ((int)item[normal_cn_stateIndex]);
                    var normal_cn = reference_normal ? cn_state.ToString() : "NoCall";

                    sw.WriteLine(string.Format("{0}\t{1}\t{2}", item[celFilesIndex], item[CN_RegionIndex], normal_cn));
                }
            }
        }

        /// <summary>
        /// After base initialization, the first row of the SNP table and of the region QC table is
        /// selected when the table has rows and nothing is selected yet. The cluster graph and CN
        /// plot then have something to show.
        /// </summary>
        public override void Initailize()
        {
            base.Initailize();
            if (_snpSummaryTab != null && _snpSummaryTab.Table.Collection.Any() && !_snpSummaryTab.Table.Collection.SelectedRows.Any())
            {
                _snpSummaryTab.Table.Collection.SetSelection(_snpSummaryTab.Table.Collection.FirstOrDefault());
            }
            if (_cnRegionQcTab != null && _cnRegionQcTab.Table.Collection.Any() && !_cnRegionQcTab.Table.Collection.SelectedRows.Any())
            {
                _cnRegionQcTab.Table.Collection.SetSelection(_cnRegionQcTab.Table.Collection.FirstOrDefault());
            }
        }

        /// <summary>
        /// Unhooks the event handlers and saves the open CN plot's settings and reference normals.
        /// It then serializes every graph tab's settings under "Viewer.GraphTabSettings", which the
        /// constructor reads on the next open, and stores the cluster graph's type separately.
        /// </summary>
        protected override void OnDispose()
        {
            if (_clusterGraphTab != null)
            {
                _clusterGraphTab.CallsChanged -= _clusterGraphTab_CallsChanged;
            }

            if (_snpSummaryTab != null)
            {
                _snpSummaryTab.AlternateProbesetIdImported -= OnAlternateProbesetIdImported;
            }

            if (_cnPlotTab != null)
            {
                CnPlotTab_TabClosed(_cnPlotTab, null);
            }

            if (AnalysisResult != null && TabCollection != null)
            {
                var settings = new List<GraphSettings>();
                foreach (var item in TabCollection)
                {
                    var graphItem = item as GraphTabVM;
                    if (graphItem != null)
                    {
                        settings.Add(graphItem.GetGraphSettings());
                    }
                    if (graphItem is ClusterGraphVM)
                    {
                        AnalysisResult.SetSetting("SelectedClusterGraphType", ((ClusterGraphVM)graphItem).GraphType.ToString());
                    }
                }

                AnalysisResult.SetSetting("Viewer.GraphTabSettings", GraphSettings.Serialize(settings));
            }

            base.OnDispose();
        }
    } 
}
