/*
 * Builds and runs the tabbed result viewer for one analysis result. The constructor checks which
 * result parts exist and creates only the matching tabs: sample, SNP summary, CN summary, cluster
 * graph, external tools, default graphs and the CN plot. It wires their commands to handlers in
 * this class. All tabs share the sample table, and the SNP summary table supplies the genome and
 * annotation version values that are copied into the other tables. Call edits from a text file, a
 * revert or a reanalysis go through the current SNP data reader and end in OnCallsChanged. Graph
 * tab settings are read from the result at construction and after reanalysis, and are written back
 * on dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Zensaro.Data.Hdf5;
using AGATHA_Library;
using AGATHA_Library.Comparers;
using AGATHA_Library.DataAccess;
using AGATHA_Library.DataAccess.TextFile;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.BoxPlot;
using AGATHA_ResultViews.ClusterGraph;
using AGATHA_ResultViews.CNPlot;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Concordance;
using AGATHA_ResultViews.ExternalTools;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.PlateView;
using AGATHA_ResultViews.ReanalyzeSNPs;
using AGATHA_ResultViews.ScatterPlot;
using AGATHA_ResultViews.Summary;
using AGATHA_ResultViews.Table;
using AGATHA_Services;
using AxiomAPTAnalysisBL;

namespace AGATHA_ResultViews
{
	/// <summary>
	/// The tab view models are kept in fields so later command handlers can reach them. Several
	/// fields stay null when the matching result parts are absent, which is why most handlers begin
	/// with null checks and return quietly.
	/// </summary>
	public class AGATHAAnalysisResultVM : AnalysisResultVM
	{
		/// <summary>
		/// Null unless both the genotype bin and its index part exist. When set, its table is the
		/// source of the genome, NCBI and JalbeLix version values that Table_AnnotationChanged
		/// copies into the other tables.
		/// </summary>
		private readonly SNPSummaryTabVM _snpSummaryTab;

		private readonly SampleTableTabVM _sampleTab;

		private readonly ILibraryService _libraryService;

		/// <summary>
		/// Created only when a complete set of CN text files exists. While it is null,
		/// LoadDefaultGraphs creates no CN plot tab, and the mega region command is never wired.
		/// </summary>
		private readonly CNSummaryTableTabVM _cnSummaryTab;

		/// <summary>
		/// Created only when the result has a current SNP data reader and the SNP summary tab
		/// exists. ReanalyzeSnp returns without doing anything when this is null.
		/// </summary>
		private readonly ClusterGraphVM _clusterGraphTab;

		/// <summary>
		/// Set for the length of one reanalysis run and cleared in that run's completion handler.
		/// DialogService_IsCancellingChanged reads it to mark the run cancelled.
		/// </summary>
		private IWorkflowInfo _workflowInfo;

		private readonly IAnalysisResult _analysisResult;

		/// <summary>
		/// Assigned by CreateCNPlotTab. UpdateCNPlotTabDataSource dereferences it, so the
		/// data-source update is only wired up after this field is set.
		/// </summary>
		private CNPlotVM _cnPlotTab;

		private readonly ILoggingService _loggingService;

		private readonly IExternalToolsService _externalTools;

		/// <summary>
		/// Created once in CreateCNPlotTab. UpdateCNPlotTabDataSource later points it at a new
		/// lookup through SetLookup instead of replacing the object, so the colour and shape
		/// pickers that received it keep a valid reference.
		/// </summary>
		private LookupCNStateRetriever _cnStateRetriever;

		private LookupMedianLog2RatioRetreiver _medianLog2RatioRetreiver;

		/// <summary>
		/// Created lazily and cached by CreateCNCallsDataLookupFactory, so the CN segments table
		/// reader is created and initialized once per view model.
		/// </summary>
		private CNCallsDataLookupFactory _cnDataLookupFactory;

		public AGATHAAnalysisResultVM(IDialogService dialogService, IConfigurationService configurationService, ILoggingService loggingService, ILibraryService libraryService, IAnalysisResult analysisResult)
			: base(dialogService, configurationService, loggingService, libraryService, analysisResult)
		{
			_loggingService = loggingService;
			_libraryService = libraryService;
			_analysisResult = analysisResult;
			// The external tools service is keyed by a tag taken from the workflow name. Both
			// copy-number workflows share one tag, and every other workflow gets the other tag.
			_externalTools = new ExternalToolsService(GetAppTag());
			_sampleTab = new SampleTableTabVM(this, analysisResult, dialogService, configurationService, libraryService, loggingService);
			// With the CN text files present, the CN summary tab shares the sample table. The
			// sample tab's CN segments command then opens fixed-region segment tabs.
			if (HasCNTextFiles)
			{
				_cnSummaryTab = new CNSummaryTableTabVM(this, analysisResult, dialogService, configurationService, loggingService, _sampleTab.Table)
				{
					ShowMegaRegionCommand = new GenericCommand(OnShowMegaRegionCnPlot, enabled: true)
				};
				_sampleTab.ShowCNSegmentsCommand = new GenericCommand(OnShowCnSegments, enabled: true);
			}
			// This runs after the CN text-file branch. For a discovery workflow that has the HMM
			// CNV file, it replaces any segments command set above with the discovery version.
			if (IsCNDiscoveryWorkflowWithCNVFile)
			{
				_sampleTab.ShowCNSegmentsCommand = new GenericCommand(OnShowCNDiscoverySegments, enabled: true);
			}
			if (HasLOHSegments)
			{
				_sampleTab.ShowLOHSegmentsCommand = new GenericCommand(OnShowLohDiscoverySegments, enabled: true);
			}
			// The SNP summary tab needs both the genotype bin and its text index. Without them,
			// the cached SNP summary table files in the result directory are deleted and no SNP
			// tab is created.
			if (AnalysisResult.PartExists("AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.bin") && AnalysisResult.PartExists("AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.index.txt"))
			{
				_snpSummaryTab = new SNPSummaryTabVM(analysisResult, dialogService, configurationService, libraryService, loggingService, _sampleTab);
			}
			else
			{
				File.Delete(Path.Combine(AnalysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\SNPSummaryTable.header.bin"));
				File.Delete(Path.Combine(AnalysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\SNPSummaryTable.bin"));
			}
			// Subscribing here means that an annotation change on the SNP table pushes its version
			// values into the sample, CN and segment tables.
			if (_snpSummaryTab?.Table != null)
			{
				_snpSummaryTab.Table.AnnotationChanged += Table_AnnotationChanged;
			}
			SummaryVM summaryTab = new SummaryVM(dialogService, libraryService, analysisResult, _sampleTab, _snpSummaryTab, _cnSummaryTab);
			// The cluster graph and the revert, change-call, reanalysis and concordance commands
			// are created only when both a SNP data reader and the SNP tab exist. Otherwise these
			// commands stay unset on both tabs.
			if (analysisResult.CurrentSNPDataReader != null && _snpSummaryTab != null)
			{
				ClusterModelsVM clusterModelsVM = new ClusterModelsVM(analysisResult, libraryService, dialogService, configurationService);
				_clusterGraphTab = new ClusterGraphVM(_snpSummaryTab.Table, _sampleTab.Table, dialogService, configurationService, analysisResult, libraryService, clusterModelsVM, enableCollectionChangedEvents: true)
				{
					TabIndex = 1
				};
				// The cluster models view model and the cluster graph refer to each other, so the
				// back reference can only be set after both objects exist.
				clusterModelsVM.SetClusterGraphVM(_clusterGraphTab);
				// Edits made inside the cluster graph come back through OnCallsChanged with
				// changedInClusterGraph set to true. That flag skips reloading the graph that
				// raised the change.
				_clusterGraphTab.CallsChanged += _clusterGraphTab_CallsChanged;
				// The null-conditional operator means the PDF export is offered only when the SNP
				// tab has a table.
				_snpSummaryTab.Table?.ExportCommands.Add(new NamedGenericCommand("Cluster Plots to PDF", _clusterGraphTab.GeneratePDFReport));
				_snpSummaryTab.RevertAllCommand = new GenericCommand(delegate
				{
					RevertSnPs(selectionOnly: false);
				}, enabled: true);
				_snpSummaryTab.RevertSelectedCommand = new GenericCommand(delegate
				{
					RevertSnPs(selectionOnly: true);
				}, enabled: true);
				_snpSummaryTab.ChangeCallByTextCommand = new GenericCommand(ChangeCallByTxt, enabled: true);
				_snpSummaryTab.RegenerateCommand = new GenericCommand(delegate
				{
					// The regenerate mode is marked as having workflow keys only when the stored
					// analysis configuration has a Workflows section.
					WorkflowMode workflowMode = WorkflowMode.FromLegacy(WorkflowType.RegenerateSNP);
					if (_analysisResult.GetAnalysisConfiguration().Workflows != null)
					{
						workflowMode.HasWorkflowKeys = true;
					}
					ReanalyzeSnp(workflowMode);
				}, enabled: true);
				_snpSummaryTab.SupplementalCommand = new GenericCommand(delegate
				{
					ReanalyzeSnp(WorkflowMode.FromLegacy(WorkflowType.Supplemental));
				}, enabled: true);
				_snpSummaryTab.OTVCommand = new GenericCommand(delegate
				{
					ReanalyzeSnp(WorkflowMode.FromLegacy(WorkflowType.OTV));
				}, enabled: true);
				_sampleTab.RevertAllCommand = new GenericCommand(delegate
				{
					RevertSamples(selectionOnly: false);
				}, enabled: true);
				_sampleTab.RevertSelectedCommand = new GenericCommand(delegate
				{
					RevertSamples(selectionOnly: true);
				}, enabled: true);
				_sampleTab.ShowConcordanceCommand = new GenericCommand(OnShowConcordance, enabled: true);
			}
			// The resulting tab order is: summary, samples, SNP summary, CN summary and external
			// tools; then default graphs, the cluster graph and the CN plot from
			// LoadDefaultGraphs; then restored user graphs from LoadGraphSettings.
			TabCollection.Add(summaryTab);
			TabCollection.Add(_sampleTab);
			if (_snpSummaryTab != null)
			{
				TabCollection.Add(_snpSummaryTab);
			}
			if (_cnSummaryTab != null)
			{
				TabCollection.Add(_cnSummaryTab);
			}
			// An external tools tab appears only when the service found at least one tool. A null
			// list and an empty list both skip it.
			if (_externalTools.ExternalTools != null && _externalTools.ExternalTools.Count > 0)
			{
				ExternalToolsVM externalToolsTab = new ExternalToolsVM(dialogService, analysisResult, _externalTools);
				TabCollection.Add(externalToolsTab);
			}
			// One deserialized list controls both which default graphs are created and which saved
			// tabs are restored. An empty list is treated as having no saved state, so every
			// default graph is created.
			List<GraphSettings> graphSettings = GraphSettings.Deserialize(AnalysisResult.GetSetting("Viewer.GraphTabSettings"));
			LoadDefaultGraphs(graphSettings);
			LoadGraphSettings(graphSettings);
		}

		/// <summary>
		/// Returns one tag for the discovery and fixed copy-number workflows and a second tag for
		/// every other workflow name.
		/// </summary>
		private string GetAppTag()
		{
			string workflowName = AnalysisResult.WorkflowMode.WorkflowName;
			if (workflowName == "copy_number_discovery" || workflowName == "copy_number_fixed")
			{
				return "AC-CN";
			}
			return "AC";
		}

		/// <summary>
		/// True when the summary, report and region-calls text files all exist under one of the two
		/// CN file prefixes. The prefixes cannot be mixed: a summary and report under the first
		/// prefix with the calls file only under the second prefix gives false.
		/// </summary>
		private bool HasCNTextFiles
		{
			get
			{
				if (!AnalysisResult.PartExists("CNData\\AxiomCN.cnregions.summary.txt") || !AnalysisResult.PartExists("CNData\\AxiomCN.report.txt") || !AnalysisResult.PartExists("CNData\\AxiomCN.cnregioncalls.txt"))
				{
					if (AnalysisResult.PartExists("CNData\\AxiomCNVMix.cnregions.summary.txt") && AnalysisResult.PartExists("CNData\\AxiomCNVMix.report.txt"))
					{
						return AnalysisResult.PartExists("CNData\\AxiomCNVMix.cnregioncalls.txt");
					}
					return false;
				}
				return true;
			}
		}

		private bool IsFixedRegionWorkflow => AnalysisResult.WorkflowMode.WorkflowName == "copy_number_fixed";

		/// <summary>
		/// True only for the discovery workflow, and only when its HMM CNV part is present.
		/// </summary>
		private bool IsCNDiscoveryWorkflowWithCNVFile
		{
			get
			{
				if (AnalysisResult.WorkflowMode.WorkflowName == "copy_number_discovery")
				{
					return AnalysisResult.PartExists("CNData\\AxiomHMM.cnv.a5");
				}
				return false;
			}
		}

		/// <summary>
		/// Opens the CNV HDF5 file that fits the workflow and reports whether it contains an LOH
		/// segment data group. Discovery uses the HMM file. Fixed region uses the first existing of
		/// the two CN files. Any other workflow returns false without opening a file.
		/// </summary>
		private bool HasLOHSegments
		{
			get
			{
				bool result;
				if (AnalysisResult.WorkflowMode.WorkflowName == "copy_number_discovery" && AnalysisResult.PartExists("CNData\\AxiomHMM.cnv.a5"))
				{
					string fileName = Path.Combine(AnalysisResult.FilePath, "CNData\\AxiomHMM.cnv.a5");
					// The reader is disposed by the using block as soon as the group check
					// returns, so the HDF5 file is not held open while the viewer runs.
					using (Hdf5SegmentCopyNumberReader hdf5SegmentCopyNumberReader = new Hdf5SegmentCopyNumberReader())
					{
						hdf5SegmentCopyNumberReader.Open(fileName);
						result = hdf5SegmentCopyNumberReader.ContainsDataGroup("loh_segment");
					}
				}
				else
				{
					if (!(AnalysisResult.WorkflowMode.WorkflowName == "copy_number_fixed") || !AnalysisResult.AnyPartExists("CNData\\AxiomCN.cnv.a5", "CNData\\AxiomCNVMix.cnv.a5"))
					{
						return false;
					}
					// The fixed-region branch has already confirmed that one of the two files
					// exists, so this picks whichever one is found first, in the listed order.
					string cnvFileName = AnalysisResult.FirstFilenameThatExists("CNData\\AxiomCN.cnv.a5", "CNData\\AxiomCNVMix.cnv.a5");
					using (Hdf5SegmentCopyNumberReader cnvReader = new Hdf5SegmentCopyNumberReader())
					{
						cnvReader.Open(cnvFileName);
						result = cnvReader.ContainsDataGroup("loh_segment");
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Copies the SNP table's genome, NCBI and JalbeLix version values into the sample table,
		/// the CN summary table and every open CN segments tab. The pattern match also covers
		/// segment tabs added after construction.
		/// </summary>
		private void Table_AnnotationChanged(object sender, EventArgs e)
		{
			if (_sampleTab?.Table != null)
			{
				_sampleTab.Table.GenomeVersion = _snpSummaryTab.Table.GenomeVersionValue;
				_sampleTab.Table.NcbiVersion = _snpSummaryTab.Table.NcbiVersionValue;
				_sampleTab.Table.JalbeLixVersion = _snpSummaryTab.Table.JalbeLixVersionValue;
			}
			if (_cnSummaryTab?.Table != null)
			{
				_cnSummaryTab.Table.GenomeVersion = _snpSummaryTab.Table.GenomeVersionValue;
				_cnSummaryTab.Table.NcbiVersion = _snpSummaryTab.Table.NcbiVersionValue;
				_cnSummaryTab.Table.JalbeLixVersion = _snpSummaryTab.Table.JalbeLixVersionValue;
			}
			foreach (TabVM tab in TabCollection)
			{
				if (tab is CNSegmentsTableTabVM segmentsTab)
				{
					segmentsTab.Table.GenomeVersion = _snpSummaryTab.Table.GenomeVersionValue;
					segmentsTab.Table.NcbiVersion = _snpSummaryTab.Table.NcbiVersionValue;
					segmentsTab.Table.JalbeLixVersion = _snpSummaryTab.Table.JalbeLixVersionValue;
				}
			}
		}

		/// <summary>
		/// Shows the concordance options dialog. If the user confirms, it runs concordance on a
		/// background task and adds the result as a removable tab at index 0, then makes it active.
		/// </summary>
		private void OnShowConcordance()
		{
			if (_sampleTab == null || _snpSummaryTab == null || _sampleTab.Table == null || _snpSummaryTab.Table == null)
			{
				return;
			}
			ConcordanceSettings concordanceSettings = new ConcordanceSettings(AnalysisResult);
			// The threshold control gets its dialog service through a static property, so the
			// property is set before the dialog that hosts the control is built.
			ThresholdValuesControl.DialogService = DialogService;
			// The second argument tells the dialog whether the QC calls part exists in the result.
			CreateConcordanceDialog createConcordanceDialog = new CreateConcordanceDialog(DialogService, AnalysisResult.PartExists("QC\\AxiomSS1.calls.txt"), concordanceSettings)
			{
				SelectedSamplesCount = _sampleTab.Table.Collection.SelectionCount
			};
			Size desiredSize = createConcordanceDialog.GetDesiredSize();
			if (!DialogService.ShowDialog("Concordance", createConcordanceDialog, DialogButtons.OKCancel, desiredSize.Width, desiredSize.Height, isResizable: true, isModal: true, async: false))
			{
				return;
			}
			ConcordanceTabViewModel concordance = null;
			CreateConcordanceDialogViewModel viewModel = (CreateConcordanceDialogViewModel)createConcordanceDialog.DataContext;
			// The settings chosen in the dialog are written back to the analysis result before the
			// run starts.
			viewModel.ConcordanceSettings.SetSettings(AnalysisResult);
			TaskHelper.RunAsync(delegate
			{
				DialogService.Progress = 0.0;
				// The progress bar is hidden when signature SNPs are compared and shown otherwise.
				DialogService.ShowProgress = !viewModel.CompareSignatureSNPs;
				DialogService.IsCancellable = true;
				DialogService.IsCancelling = false;
				DialogService.BeginProcess(isModal: true);
				concordance = ConcordanceTabViewModel.RunConcordance(DialogService, ConfigurationService, AnalysisResult, viewModel.ConcordanceSettings, _sampleTab.Table, _snpSummaryTab.Table);
				DialogService.Progress = 1.0;
			}, delegate(Exception ex)
			{
				try
				{
					// A cancelled run disposes any partial result instead of showing it. An
					// exception is reported only when the run was not cancelled, and a result is
					// added only when there was no error.
					if (DialogService.IsCancelling)
					{
						concordance?.Dispose();
					}
					else if (ex != null)
					{
						DialogService.ShowMessage("An error occurred while running concordance: " + ex.Message, null, DialogButtons.OK, isModal: false);
					}
					else if (concordance != null)
					{
						concordance.CanBeRemoved = true;
						concordance.TabIndex = 0;
						TabCollection.Add(concordance);
						ActivateTab(concordance);
					}
				}
				catch (Exception ex2)
				{
					DialogService.ShowMessage("An error occurred while running concordance: " + ex2.Message, null, DialogButtons.OK, isModal: false);
				}
				finally
				{
					// The process state is reset on every path, including when adding or
					// activating the tab throws.
					DialogService.EndProcess(false);
					DialogService.Progress = 0.0;
					DialogService.IsCancellable = false;
					DialogService.IsCancelling = false;
				}
			});
		}

		private void _clusterGraphTab_CallsChanged()
		{
			OnCallsChanged(changedInClusterGraph: true);
		}

		/// <summary>
		/// Creates the default QC graphs over the sample table. Each graph is created only when its
		/// columns exist and either no settings were saved or the saved list contains its tab name.
		/// The cluster graph and the CN plot are added afterwards.
		/// </summary>
		private void LoadDefaultGraphs(List<GraphSettings> graphSettings)
		{
			if (_sampleTab != null && _sampleTab.Table != null)
			{
				ColumnVM colBarcode = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "zensaro-plate-barcode");
				ColumnVM colWellPosition = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "zensaro-plate-peg-wellposition");
				ColumnVM colCallRate = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "call_rate");
				ColumnVM colQcCallRate = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "qc_call_rate");
				ColumnVM colQc = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "axiom_dishqc_DQC");
				// The two box plots, the scatter plot and the two plate views all need the QC call
				// rate, DQC, barcode and well position columns together. If any one column is
				// missing, all five are skipped.
				if (colQcCallRate != null && colQc != null && colBarcode != null && colWellPosition != null)
				{
					// With saved settings present, a default graph returns only if a saved entry
					// carries exactly its tab name. The names used here must therefore match the
					// names that OnDispose saved.
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "BP: DQC"))
					{
						TabCollection.Add(new BoxPlotVM(_sampleTab.Table, colBarcode, colQc, DialogService, true)
						{
							TabName = "BP: DQC",
							CanBeRemoved = true,
							TabIndex = 1
						});
					}
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "BP: QC_CR"))
					{
						TabCollection.Add(new BoxPlotVM(_sampleTab.Table, colBarcode, colQcCallRate, DialogService, true)
						{
							TabName = "BP: QC_CR",
							CanBeRemoved = true,
							TabIndex = 1
						});
					}
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "SP: QC_CR vs DQC"))
					{
						ScatterPlotVM scatterPlotVM = new ScatterPlotVM(_sampleTab.Table, colQc, colQcCallRate, DialogService, true)
						{
							TabName = "SP: QC_CR vs DQC",
							CanBeRemoved = true,
							TabIndex = 1
						};
						if (scatterPlotVM.ColorPicker != null)
						{
							// Colour and shape default to the computed gender column when the
							// picker lists it. Item2 is checked for null because a picker entry
							// can have no column.
							Tuple<string, ColumnVM> colorGenderColumn = scatterPlotVM.ColorPicker.Columns.FirstOrDefault((Tuple<string, ColumnVM> c) => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_gender");
							if (colorGenderColumn != null)
							{
								scatterPlotVM.ColorPicker.ColorColumn = colorGenderColumn.Item2;
							}
						}
						if (scatterPlotVM.ShapePicker != null)
						{
							Tuple<string, ColumnVM> shapeGenderColumn = scatterPlotVM.ShapePicker.Columns.FirstOrDefault((Tuple<string, ColumnVM> c) => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_gender");
							if (shapeGenderColumn != null)
							{
								scatterPlotVM.ShapePicker.ShapeColumn = shapeGenderColumn.Item2;
							}
						}
						TabCollection.Add(scatterPlotVM);
					}
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "PV: DQC"))
					{
						TabCollection.Add(new PlateTabVM(_sampleTab.Table, colQc, colWellPosition, colBarcode, DialogService, isMultiPlates: true, usePlateName: false)
						{
							TabName = "PV: DQC",
							CanBeRemoved = true,
							TabIndex = 1
						});
					}
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "PV: QC_CR"))
					{
						TabCollection.Add(new PlateTabVM(_sampleTab.Table, colQcCallRate, colWellPosition, colBarcode, DialogService, isMultiPlates: true, usePlateName: false)
						{
							TabName = "PV: QC_CR",
							CanBeRemoved = true,
							TabIndex = 1
						});
					}
				}
				ColumnVM colMapd = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "MAPD");
				// The MAPD plate view is created only when there is no call_rate column. It is the
				// only default plate view built with usePlateName set to true.
				if (colMapd != null && colBarcode != null && colWellPosition != null && colCallRate == null && (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "PV: MAPD")))
				{
					TabCollection.Add(new PlateTabVM(_sampleTab.Table, colMapd, colWellPosition, colBarcode, DialogService, isMultiPlates: true, usePlateName: true)
					{
						TabName = "PV: MAPD",
						CanBeRemoved = true,
						TabIndex = 1
					});
				}
			}
			// The cluster graph and the CN plot are added after the QC defaults, so they follow
			// those graphs in the tab collection.
			if (_clusterGraphTab != null)
			{
				TabCollection.Add(_clusterGraphTab);
			}
			if (_cnSummaryTab?.Table != null)
			{
				CreateCNPlotTab();
			}
		}

		/// <summary>
		/// Reloading assumes the default tabs already exist with their names. The DQC and QC_CR
		/// plate casts throw if a tab was closed; the scatter and MAPD lookups are null-guarded.
		/// </summary>
		private void ReloadDefaultGraphs(List<GraphSettings> graphSettings)
		{
			if (_sampleTab != null && _sampleTab.Table != null)
			{
				ColumnVM colBarcode = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "zensaro-plate-barcode");
				ColumnVM colWJ = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "zensaro-plate-peg-wellposition");
				ColumnVM col_CR = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "call_rate");
				ColumnVM colQC_CR = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "qc_call_rate");
				ColumnVM ColDQC = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "axiom_dishqc_DQC");
				if (colQC_CR != null && ColDQC != null && colBarcode != null && colWJ != null)
				{
					// Nothing is recreated here. The existing scatter plot gets the gender colour
					// and shape again, and the existing plate views are reloaded with columns
					// freshly looked up from the reloaded sample table.
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "SP: QC_CR vs DQC"))
					{
						ScatterPlotVM scatterPlotVM = (ScatterPlotVM)TabCollection.FirstOrDefault((TabVM x) => x.TabName == "SP: QC_CR vs DQC");
						if (scatterPlotVM?.ColorPicker != null)
						{
							Tuple<string, ColumnVM> colorGenderColumn = scatterPlotVM.ColorPicker.Columns.FirstOrDefault((Tuple<string, ColumnVM> c) => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_gender");
							if (colorGenderColumn != null)
							{
								scatterPlotVM.ColorPicker.ColorColumn = colorGenderColumn.Item2;
							}
						}
						if (scatterPlotVM?.ShapePicker != null)
						{
							Tuple<string, ColumnVM> shapeGenderColumn = scatterPlotVM.ShapePicker.Columns.FirstOrDefault((Tuple<string, ColumnVM> c) => c.Item2 != null && c.Item2.ColumnKey == "qc_computed_gender");
							if (shapeGenderColumn != null)
							{
								scatterPlotVM.ShapePicker.ShapeColumn = shapeGenderColumn.Item2;
							}
						}
					}
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "PV: DQC"))
					{
						((PlateTabVM)TabCollection.FirstOrDefault((TabVM x) => x.TabName == "PV: DQC")).Reload(ColDQC);
					}
					if (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "PV: QC_CR"))
					{
						((PlateTabVM)TabCollection.FirstOrDefault((TabVM x) => x.TabName == "PV: QC_CR")).Reload(colQC_CR);
					}
				}
				ColumnVM colMapd = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "MAPD");
				// Uses the same rule as LoadDefaultGraphs: the MAPD plate view applies only when
				// there is no call_rate column.
				if (colMapd != null && colBarcode != null && colWJ != null && col_CR == null && (graphSettings.Count == 0 || graphSettings.Any((GraphSettings g) => g.TabName == "PV: MAPD")))
				{
					((PlateTabVM)TabCollection.FirstOrDefault((TabVM x) => x.TabName == "PV: MAPD"))?.Reload(colMapd);
				}
			}
		}

		/// <summary>
		/// Opens a fixed-region CN segments tab for the selected samples. It needs both the sample
		/// table and the CN summary table, and at least one selected sample row.
		/// </summary>
		private void OnShowCnSegments()
		{
			if (_sampleTab?.Table != null && !(_cnSummaryTab?.Table == null))
			{
				if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
				{
					DialogService.ShowMessage("Sample(s) must be selected.", "CN Segments", DialogButtons.OK, isModal: false);
					return;
				}
				CreateCNSegmentsTabDialog createCNSegmentsTabDialog = new CreateCNSegmentsTabDialog(DialogService)
				{
					SelectedSamplesCount = _sampleTab.Table.Collection.SelectionCount
				};
				Size desiredSize = createCNSegmentsTabDialog.GetDesiredSize();
				if (!DialogService.ShowDialog("CN Segments", createCNSegmentsTabDialog, DialogButtons.OKCancel, desiredSize.Width, desiredSize.Height, isResizable: true, isModal: true, async: false))
				{
					return;
				}
				// A syncing request reuses the first open syncing segments tab instead of adding
				// another one. The exact type comparison means tabs of subclasses are not reused.
				bool isSyncing = (createCNSegmentsTabDialog.DataContext as CreateCNSegmentsTabDialogVM)?.IsSyncing ?? false;
				if (isSyncing)
				{
					TabVM syncingTab = TabCollection.FirstOrDefault((TabVM tab) => ((object)tab).GetType() == typeof(CNSegmentsTableTabVM) && ((CNSegmentsTableTabVM)tab).IsSyncing);
					if (syncingTab != null)
					{
						ActivateTab(syncingTab);
						return;
					}
				}
				CNSegmentsTableTabVM viewModel = new CNSegmentsTableTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService, LoggingService)
				{
					IsSyncing = isSyncing,
					CanBeRemoved = true,
					TabIndex = 0
				};
				// When the SNP tab is null, the null-conditional operator leaves all three version
				// values null on the new table.
				viewModel.Table.GenomeVersion = _snpSummaryTab?.Table.GenomeVersionValue;
				viewModel.Table.NcbiVersion = _snpSummaryTab?.Table.NcbiVersionValue;
				viewModel.Table.JalbeLixVersion = _snpSummaryTab?.Table.JalbeLixVersionValue;
				TaskHelper.RunAsync(delegate
				{
					TabCollection.Add(viewModel);
					ActivateTab(viewModel);
				}, delegate(Exception ex)
				{
					// Task cancellation that arrives wrapped in an AggregateException is not shown
					// to the user. Any other exception is shown in a message box. The dialog state
					// is reset either way.
					if (ex != null && (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException)))
					{
						DialogService.ShowMessage(ex.Message, "CN Segments Loading Error", DialogButtons.OK, isModal: false);
					}
					DialogService.Message = null;
					DialogService.EndProcess(true);
					DialogService.IsCancellable = false;
					DialogService.IsCancelling = false;
					DialogService.ShowProgress = false;
				});
			}
		}

		/// <summary>
		/// Follows the same flow as OnShowCnSegments for discovery results, with two differences:
		/// there is no options dialog, and the segments tab is constructed inside the background
		/// task.
		/// </summary>
		private void OnShowCNDiscoverySegments()
		{
			if (_sampleTab?.Table != null)
			{
				if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
				{
					DialogService.ShowMessage("Sample(s) must be selected.", "CN Segments", DialogButtons.OK, isModal: false);
				}
				else
				{
					TaskHelper.RunAsync(delegate
					{
						CNDiscoverySegmentsTableTabVM segmentsTab = new CNDiscoverySegmentsTableTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService, LoggingService)
						{
							CanBeRemoved = true,
							TabIndex = 0
						};
						TabCollection.Add(segmentsTab);
						ActivateTab(segmentsTab);
					}, delegate(Exception ex)
					{
						if (ex != null && (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException)))
						{
							DialogService.ShowMessage(ex.Message, "CN Segments Loading Error", DialogButtons.OK, isModal: false);
						}
						DialogService.Message = null;
						DialogService.EndProcess(true);
						DialogService.IsCancellable = false;
						DialogService.IsCancelling = false;
						DialogService.ShowProgress = false;
					});
				}
			}
		}

		/// <summary>
		/// Mirrors OnShowCNDiscoverySegments, but builds an LOH segments tab and uses LOH wording
		/// in its messages.
		/// </summary>
		private void OnShowLohDiscoverySegments()
		{
			if (_sampleTab?.Table != null)
			{
				if (_sampleTab.Table.Collection.SelectedRows.Count < 1)
				{
					DialogService.ShowMessage("Sample(s) must be selected.", "LOH Segments", DialogButtons.OK, isModal: false);
				}
				else
				{
					TaskHelper.RunAsync(delegate
					{
						CNDiscoveryLohSegmentsTableTabVM lohSegmentsTab = new CNDiscoveryLohSegmentsTableTabVM(_sampleTab.Table, AnalysisResult, DialogService, ConfigurationService, LibraryService, LoggingService)
						{
							CanBeRemoved = true,
							TabIndex = 0
						};
						TabCollection.Add(lohSegmentsTab);
						ActivateTab(lohSegmentsTab);
					}, delegate(Exception ex)
					{
						if (ex != null && (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException)))
						{
							DialogService.ShowMessage(ex.Message, "LOH Segments Loading Error", DialogButtons.OK, isModal: false);
						}
						DialogService.Message = null;
						DialogService.EndProcess(true);
						DialogService.IsCancellable = false;
						DialogService.IsCancelling = false;
						DialogService.ShowProgress = false;
					});
				}
			}
		}

		/// <summary>
		/// Takes the selected CN regions, checks them against the annotation table in the library
		/// reference file, rejects selections from unknown or mixed chromosomes, orders the
		/// regions, and opens a mega region plot tab.
		/// </summary>
		private void OnShowMegaRegionCnPlot()
		{
			List<string> cnRegions = (from row in _cnSummaryTab.Table.Collection.SelectedRows
				select row.ID).ToList();
			SimpleTable annotations;
			using (Hdf5SegmentCopyNumberReader hdf5SegmentCopyNumberReader = new Hdf5SegmentCopyNumberReader())
			{
				// A genotyping workflow reads its reference file entry from the CN discovery step.
				// Any other workflow uses the step named after its own workflow name.
				string referenceFileStepName = (_analysisResult.WorkflowMode.IsLegacyEqual(WorkflowType.Genotyping) ? WorkflowType.CopyNumberDiscovery.GetAttribute<WorkflowAttribute>().Mode : _analysisResult.WorkflowMode.WorkflowName);
				// The reference-file entry is resolved against the array package directory that
				// the library service returns.
				AnalysisFile analysisFile = _analysisResult.GetAnalysisConfiguration().Steps.FirstOrDefault((Step s) => s.Name == referenceFileStepName)?.AnalysisFiles.FirstOrDefault((AnalysisFile f) => f.Name == "reference-file");
				string pathByPackage = _libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName);
				string fileName = ((analysisFile != null) ? Path.Combine(pathByPackage, analysisFile.FileName) : null);
				// A missing step or file entry gives a null path. That case is reported the same
				// way as a file that does not exist on disk.
				if (fileName == null || !File.Exists(fileName))
				{
					DialogService.ShowMessage($"reference-file not found [{fileName}]. Please resolve and try again.", "Mega Region CN Plot", DialogButtons.OK, isModal: false);
					return;
				}
				try
				{
					hdf5SegmentCopyNumberReader.Open(fileName);
					// Any open or read failure is shown to the user and ends the command. The
					// using block still disposes the reader.
					annotations = hdf5SegmentCopyNumberReader.ReadDataTableToSimpleTable("AxiomCNLibraryData", "VCFannotations");
				}
				catch (Exception ex)
				{
					DialogService.ShowMessage($"Encountered the following problem. Please resolve and try again.\n\n{ex.Message}", "Mega Region CN Plot", DialogButtons.OK, isModal: false);
					return;
				}
			}
			IList<string> cnRegionsCollection;
			// Without an annotation table, the selected regions fall back to default string
			// ordering of their IDs.
			if (annotations == null)
			{
				DialogService.ShowMessage("Annotation file was not found. CN regions will be ordered alphabeticaly.", "Mega Region CN Plot", DialogButtons.OK, isModal: false);
				cnRegionsCollection = (from x in cnRegions
					orderby x
					select x).ToList();
			}
			else
			{
				// A region missing from the annotations yields a null row here, which is reported
				// as an unknown chromosome.
				List<object[]> regionAnnotations = cnRegions.Select((string cnRegion) => annotations.Rows.FirstOrDefault((object[] x) => x[0].ToString().Trim() == cnRegion)).ToList();
				// In the annotation rows, column 0 is the region ID (compared after trimming),
				// column 1 the chromosome and column 2 the position.
				if (regionAnnotations.Any((object[] x) => x == null || Convert.ToString(x[1]) == null))
				{
					DialogService.ShowMessage("Mega Region Plot can not be created with CN Regions from unknown chromosome", "Mega Region CN Plot", DialogButtons.OK, isModal: false);
					return;
				}
				string firstValue = Convert.ToString(regionAnnotations.FirstOrDefault()[1]);
				// Every selected region must have the same chromosome value as the first one.
				// Otherwise the plot is refused.
				if (!regionAnnotations.All((object[] x) => Convert.ToString(x[1]) == firstValue))
				{
					DialogService.ShowMessage("Mega Region Plot can only be created with CN Regions from same chromosome", "Mega Region CN Plot", DialogButtons.OK, isModal: false);
					return;
				}
				// All rows share one chromosome at this point, so the effective order comes from
				// the integer position. For example, positions 900, 100 and 450 produce the region
				// IDs in the order of 100, 450 and 900.
				cnRegionsCollection = regionAnnotations.OrderBy((object[] x) => (string)x[1], new ChromosomePositionComparer()).ThenBy((object[] x) => Convert.ToInt32(x[2])).Select((object[] x) => x[0].ToString().Trim()).ToList();
			}
			MegaRegionCNPlotTableVM megaRegionCNPlotTableVM = new MegaRegionCNPlotTableVM(_sampleTab.Table, cnRegionsCollection, _analysisResult, DialogService, ConfigurationService);
			// The table is initialized before its columns are looked up, because the region column
			// and the MedianLog2Ratio column are taken from AllColumns.
			megaRegionCNPlotTableVM.Initialize(true);
			ColumnVM regionColumn = megaRegionCNPlotTableVM.AllColumns.FirstOrDefault((ColumnVM column) => string.Equals(column.ColumnKey, "CN_Region"));
			ColumnVM columnToPlot = megaRegionCNPlotTableVM.AllColumns.FirstOrDefault((ColumnVM column) => string.Equals(column.ColumnName, "MedianLog2Ratio"));
			MegaRegionCNPlotVM viewModel = new MegaRegionCNPlotVM(megaRegionCNPlotTableVM, _sampleTab.Table, cnRegionsCollection, regionColumn, columnToPlot, DialogService, isMulti: false)
			{
				TabName = "Mega Region CN Plot",
				CanBeRemoved = true,
				TabIndex = 1
			};
			TaskHelper.RunAsync(delegate
			{
				TabCollection.Add(viewModel);
				ActivateTab(viewModel);
				// Calling the selection handler with a null sender pushes the current sample
				// selection into the new plot immediately.
				viewModel.SampleTableSelectionChanged(null, new EventArgs());
			}, delegate(Exception ex)
			{
				if (ex != null && (!(ex is AggregateException) || !(ex.InnerException is TaskCanceledException)))
				{
					DialogService.ShowMessage(ex.Message, "Mega Region CN Plot Loading Error", DialogButtons.OK, isModal: false);
				}
				DialogService.Message = null;
				DialogService.EndProcess(true);
				DialogService.IsCancellable = false;
				DialogService.IsCancelling = false;
				DialogService.ShowProgress = false;
			});
		}

		/// <summary>
		/// Builds the single CN region plot tab. It wires every source of change to
		/// UpdateCNPlotTabDataSource and restores the colour and shape choices from the saved
		/// CNPlot setting when one exists.
		/// </summary>
		private void CreateCNPlotTab()
		{
			string setting = _analysisResult.GetSetting("CNPlot");
			GraphSettings settings = null;
			bool loadSavedSettings = false;
			if (!string.IsNullOrEmpty(setting))
			{
				// Single throws unless the saved text deserializes to exactly one entry, which is
				// the form SaveCnPlotSettings writes.
				settings = GraphSettings.Deserialize(setting).Single();
				loadSavedSettings = true;
			}
			// Both retrievers start with lookups for the current CN region. GetSelectedRegion may
			// select the first summary row to obtain that region.
			_cnStateRetriever = CreateCNStateValueRetreiver();
			_medianLog2RatioRetreiver = CreateMedianLog2RatioRetreiver();
			// Changes to the sample rows or selection, the CN region rows or selection, and the
			// colour and shape pickers each rebuild the plot data.
			_sampleTab.Table.Collection.CollectionChanged += delegate
			{
				UpdateCNPlotTabDataSource();
			};
			_sampleTab.Table.Collection.SelectionChanged += delegate
			{
				UpdateCNPlotTabDataSource();
			};
			_cnSummaryTab.Table.Collection.SelectionChanged += delegate
			{
				UpdateCNPlotTabDataSource();
			};
			_cnSummaryTab.Table.Collection.CollectionChanged += delegate
			{
				UpdateCNPlotTabDataSource();
			};
			CNPlotColorPickerVM cNPlotColorPickerVM = new CNPlotColorPickerVM(new TableVMAdapter(_sampleTab.Table), _cnStateRetriever);
			cNPlotColorPickerVM.Initialize();
			cNPlotColorPickerVM.ColorPropertyChanged += delegate
			{
				UpdateCNPlotTabDataSource();
			};
			CNPlotShapePickerVM cNPlotShapePickerVM = new CNPlotShapePickerVM(_sampleTab.Table, _cnStateRetriever);
			cNPlotShapePickerVM.Initialize();
			cNPlotShapePickerVM.ShapeColumnChanged += delegate
			{
				UpdateCNPlotTabDataSource();
			};
			// The user cannot remove this tab. It shares the sample table's selected rows through
			// its selection manager.
			_cnPlotTab = new CNPlotVM(new DefaultViewFactory(_analysisResult.DialogService))
			{
				CanBeRemoved = false,
				TabIndex = 1,
				ColorPicker = cNPlotColorPickerVM,
				ShapePicker = cNPlotShapePickerVM,
				SelectionManager = new SelectionManager(_sampleTab.Table.Collection.SelectedRows)
			};
			_cnPlotTab.SamplesSelected += CNPlotTabOnSamplesSelected;
			CNPlotScaleSettingsInfo value = new CNPlotScaleSettingsInfo(_cnPlotTab);
			_cnPlotTab.CopySelectedIds = new CopySelectedIdsCommand(_sampleTab.Table);
			// The scale command calls OnScaleSettingsChanged, which stores the new range and
			// redraws.
			_cnPlotTab.SetScaleCommand = new CNPlotSetScaleCommand(value, _analysisResult.DialogService, OnScaleSettingsChanged);
			if (loadSavedSettings)
			{
				cNPlotColorPickerVM.ApplySettings(settings.ColorSetting);
			}
			if (loadSavedSettings)
			{
				// The saved shape is matched by column key among the picker's non-null columns. An
				// unknown key leaves ShapeColumn null.
				cNPlotShapePickerVM.ShapeColumn = cNPlotShapePickerVM.Columns.Where((Tuple<string, ColumnVM> c) => c.Item2 != null).Select((Tuple<string, ColumnVM> c) => c.Item2).FirstOrDefault((ColumnVM c) => c.ColumnKey == settings.ShapeSetting);
			}
			// Closing the tab saves its colour and shape choices under the CNPlot result setting.
			_cnPlotTab.TabClosed += SaveCnPlotSettings;
			// The data source is set before the tab is added to the collection.
			UpdateCNPlotTabDataSource();
			TabCollection.Add(_cnPlotTab);
		}

		/// <summary>
		/// Writes a one-element settings list holding the colour settings and the shape column key.
		/// CreateCNPlotTab reads it back with Single.
		/// </summary>
		private void SaveCnPlotSettings(object sender, EventArgs eventArgs)
		{
			CNPlotVM cNPlotVM = (CNPlotVM)sender;
			GraphSettings setting = new GraphSettings("CN Region Plot", string.Empty, string.Empty, GraphType.CNPlot, true)
			{
				ColorSetting = cNPlotVM.ColorPicker?.GetSettings(),
				ShapeSetting = cNPlotVM.ShapePicker.ShapeColumn?.ColumnKey
			};
			string value = GraphSettings.Serialize(new GraphSettings[1] { setting }.ToList());
			_analysisResult.SetSetting("CNPlot", value);
		}

		/// <summary>
		/// Points selected in the plot drive the sample table. Adding to the selection scrolls to
		/// the first added row. Replacing the selection scrolls to the whole new selection.
		/// </summary>
		private void CNPlotTabOnSamplesSelected(object sender, SamplesSelectionEventArgs args)
		{
			if (args.AddToSelection)
			{
				_sampleTab.Table.Collection.AddToSelection(args.SelectedRows);
				if (args.SelectedRows.Any())
				{
					_sampleTab.Table.ScrollToRow(args.SelectedRows.First());
				}
			}
			else
			{
				_sampleTab.Table.Collection.SetSelection(args.SelectedRows);
				_sampleTab.Table.ScrollToSelection();
			}
		}

		/// <summary>
		/// Stores the auto-scale flag and the manual Y range on the plot, then rebuilds the data so
		/// the new scale takes effect.
		/// </summary>
		private void OnScaleSettingsChanged(bool autoScale, GraphRange rangeY)
		{
			_cnPlotTab.AutoScale = autoScale;
			_cnPlotTab.ManualValuesRange = rangeY;
			UpdateCNPlotTabDataSource();
		}

		private LookupCNStateRetriever CreateCNStateValueRetreiver()
		{
			string region = GetSelectedRegion();
			return new LookupCNStateRetriever(CreateCNCallsDataLookupFactory().CreateCNStateLookup(region));
		}

		private LookupMedianLog2RatioRetreiver CreateMedianLog2RatioRetreiver()
		{
			string region = GetSelectedRegion();
			return new LookupMedianLog2RatioRetreiver(CreateCNCallsDataLookupFactory().CreateMedianLog2RatioLookup(region));
		}

		/// <summary>
		/// The factory is created on first use and cached, so every later lookup reuses the same
		/// initialized CN segments reader.
		/// </summary>
		private CNCallsDataLookupFactory CreateCNCallsDataLookupFactory()
		{
			return _cnDataLookupFactory ?? (_cnDataLookupFactory = new CNCallsDataLookupFactory(CreateCNCallsReader()));
		}

		/// <summary>
		/// The reader is initialized before being passed to the factory.
		/// </summary>
		private ITableReader CreateCNCallsReader()
		{
			ITableReaderEx cNSegmentsTableReader = _analysisResult.GetCNSegmentsTableReader();
			((ITableReader)cNSegmentsTableReader).Initialize();
			return cNSegmentsTableReader;
		}

		/// <summary>
		/// Returns the CN_Region value of the first selected summary row. When nothing is selected
		/// and rows exist, it selects the first row first. An empty summary table gives an empty
		/// string.
		/// </summary>
		private string GetSelectedRegion()
		{
			CNSummaryTableVM table = _cnSummaryTab.Table;
			if (!Enumerable.Any(table.Collection.SelectedRows) && Enumerable.Any(table.Collection))
			{
				table.Collection.SetSelection(Enumerable.First(table.Collection));
			}
			// Single throws when the table has no CN_Region column or has more than one.
			IValueRetriever<string> stringValueRetriever = Enumerable.Single(table.AllColumns, (ColumnVM c) => c.ColumnKey == "CN_Region").GetStringValueRetriever();
			if (!Enumerable.Any(table.Collection.SelectedRows))
			{
				return string.Empty;
			}
			return RetrieveCNRegion(Enumerable.First(table.Collection.SelectedRows), stringValueRetriever);
		}

		/// <summary>
		/// Throws InvalidOperationException with the offending row attached under "Row" in the
		/// exception Data when the region value cannot be read.
		/// </summary>
		private static string RetrieveCNRegion(RowVM cnSummaryRow, IValueRetriever<string> regionRetriever)
		{
			if (!regionRetriever.TryGetValue(cnSummaryRow, out var result))
			{
				throw new InvalidOperationException("Unable to get CN_Region for current row")
				{
					Data = 
					{
						{ "Row", cnSummaryRow }
					}
				};
			}
			return result;
		}

		/// <summary>
		/// Does nothing when the sample table is empty. Otherwise it points both retrievers at
		/// lookups for the selected region, rebuilds the plot items from the sample table, chooses
		/// a colour provider and updates the plot title and pickers.
		/// </summary>
		private void UpdateCNPlotTabDataSource()
		{
			SampleTableVM table = _sampleTab.Table;
			if (table.Collection.Count == 0)
			{
				return;
			}
			string selectedRegion = GetSelectedRegion();
			_medianLog2RatioRetreiver.SetLookup(CreateCNCallsDataLookupFactory().CreateMedianLog2RatioLookup(selectedRegion));
			_cnStateRetriever.SetLookup(CreateCNCallsDataLookupFactory().CreateCNStateLookup(selectedRegion));
			IEnumerable<CNCallsData> source = CNCallsDataSourceFactory.CreateCNPlotItemsSource(table, _medianLog2RatioRetreiver, _cnStateRetriever);
			// Without a colour manager the default point colours are used. With one, colours come
			// from the colour picker's manager.
			IGraphPointColorProvider colorProvider = ((_cnPlotTab.ColorPicker?.ColorManager == null) ? ((IGraphPointColorProvider)new DefaultGraphPointColorProvider()) : ((IGraphPointColorProvider)new CNCallsColorProvider(_cnPlotTab.ColorPicker.ColorManager)));
			// When the table is not showing filtered rows only, the colour provider is wrapped in
			// the sample-filter-based provider.
			if (!table.ShowFilteredOnly)
			{
				colorProvider = new CNCallsSampleFilterBasedColorProvider(colorProvider);
			}
			_cnPlotTab.SetDataSource(source, colorProvider);
			// An empty region string produces the "No CN region selected" title.
			_cnPlotTab.Title = (string.IsNullOrEmpty(selectedRegion) ? "No CN region selected" : selectedRegion);
			((CNPlotColorPickerVM)(_cnPlotTab.ColorPicker)).RegionUpdated();
			((CNPlotShapePickerVM)(_cnPlotTab.ShapePicker)).RegionUpdated();
		}

		/// <summary>
		/// Applies each saved graph setting. Cluster-type settings go to the existing cluster
		/// graph. Default settings go to the existing default tab with the same name. Other
		/// settings create a new box, plate or scatter tab.
		/// </summary>
		private void LoadGraphSettings(IEnumerable<GraphSettings> graphSettings)
		{
			if (_sampleTab?.Table == null)
			{
				return;
			}
			ColumnVM colBarcode = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "zensaro-plate-barcode");
			ColumnVM colWJ = _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "zensaro-plate-peg-wellposition");
			foreach (GraphSettings setting in graphSettings)
			{
				GraphTabVM graphTabVM = null;
				// A saved column key that no longer exists in the sample table resolves to a null
				// column.
				ColumnVM selectedColumnX = ((setting.ColumnX == null) ? null : _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == setting.ColumnX));
				ColumnVM selectedColumnY = ((setting.ColumnY == null) ? null : _sampleTab.Table.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == setting.ColumnY));
				if (setting.GraphType == GraphType.ClusterGraph || setting.GraphType == GraphType.SignalClusterGraph || setting.GraphType == GraphType.Log2Graph)
				{
					string clusterGraphType = AnalysisResult.GetSetting("SelectedClusterGraphType");
					graphTabVM = _clusterGraphTab;
					if (!string.IsNullOrEmpty(clusterGraphType))
					{
						// The stored cluster graph type, when present, replaces the graph type.
						// Enum.Parse throws for a name that is not a GraphType member.
						_clusterGraphTab.GraphType = (GraphType)Enum.Parse(typeof(GraphType), clusterGraphType);
					}
				}
				else if (setting.IsDefault)
				{
					graphTabVM = Enumerable.Where(TabCollection, (TabVM t) => t is GraphTabVM).Select((TabVM t) => (GraphTabVM)t).FirstOrDefault((GraphTabVM t) => t.TabName == setting.TabName && t.IsDefault);
				}
				else
				{
					switch (setting.GraphType)
					{
					case GraphType.BoxPlot:
						graphTabVM = new BoxPlotVM(_sampleTab.Table, selectedColumnX, selectedColumnY, DialogService, false);
						break;
					case GraphType.PlateView:
					{
						// A plate view needs both the barcode and the well position columns.
						// Without them the setting is skipped.
						if (colBarcode == null || colWJ == null)
						{
							continue;
						}
						bool usePlateName = (setting as GraphSettingsWithPlates)?.UsePlateName ?? false;
						graphTabVM = new PlateTabVM(_sampleTab.Table, selectedColumnX, colWJ, colBarcode, DialogService, isMultiPlates: false, usePlateName);
						break;
					}
					case GraphType.ScatterPlot:
						graphTabVM = new ScatterPlotVM(_sampleTab.Table, selectedColumnX, selectedColumnY, DialogService, false);
						break;
					default:
						graphTabVM = null;
						break;
					}
				}
				// Unsupported graph types and default tabs that no longer exist produce null and
				// are skipped.
				if (graphTabVM == null)
				{
					continue;
				}
				graphTabVM.ApplySettings(setting);
				// Settings are applied to every tab found or created, but only new non-default,
				// non-cluster tabs are added, because the other tabs are already in the
				// collection.
				if (graphTabVM.GraphType != GraphType.ClusterGraph && !graphTabVM.IsDefault)
				{
					graphTabVM.TabIndex = 1;
					graphTabVM.CanBeRemoved = true;
					TabCollection.Add(graphTabVM);
				}
			}
		}

		/// <summary>
		/// Refreshes the views after calls change. The cluster graph is reloaded unless the change
		/// came from it. The SNP table is then refreshed through its ChangedCall column.
		/// </summary>
		private void OnCallsChanged(bool changedInClusterGraph = false)
		{
			if (!changedInClusterGraph)
			{
				_clusterGraphTab?.Reload();
			}
			ColumnVM changedCallColumn = _snpSummaryTab?.Table?.AllColumns.FirstOrDefault((ColumnVM c) => c.ColumnKey == "ChangedCall");
			if (changedCallColumn != null)
			{
				// A full filter and sort pass runs only when ChangedCall is filtered or sorted. In
				// that case a changed value can move or hide rows. Otherwise the rows are
				// refreshed in place.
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
		}

		/// <summary>
		/// Asks for a tab-separated change-call file and applies it on a background task with a
		/// modal progress display. OnChangeCallByTxtCompleted ends the process and refreshes the
		/// views.
		/// </summary>
		private void ChangeCallByTxt()
		{
			if (_snpSummaryTab == null || _snpSummaryTab.Table == null || _sampleTab == null || _sampleTab.Table == null || AnalysisResult.CurrentSNPDataReader == null)
			{
				return;
			}
			if (!DialogService.ShowSelectFileDialog("Select Change Calls Txt File", new string[1] { ".txt" }, out var selectedFilePath))
			{
				return;
			}
			DialogService.BeginProcess(isModal: true);
			DialogService.ShowProgress = true;
			DialogService.Progress = 0.0;
			TaskHelper.RunAsync<string, string>(OnChangeCallByTxt, selectedFilePath, OnChangeCallByTxtCompleted, true);
		}

		/// <summary>
		/// When the call map is not valid, the string is parsed directly and must be a key in
		/// CallMap. When it is valid, the string must map to a code. Beyond two alleles, the string
		/// must also be in the list of calls allowed for the probeset's allele count. Any
		/// exception, such as a missing key or a null list, returns false.
		/// </summary>
		private static bool CheckIfCallCodeIsValid(string callString, ICollection<string> callsListbasedOnNumallele, out sbyte callCode)
		{
			callCode = 0;
			if (!CallConverter.IsCallMapValid)
			{
				if (CallConverter.TryParseCallString(callString, out callCode))
				{
					return CallConverter.CallMap.ContainsKey(callCode);
				}
				return false;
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
					{
						return false;
					}
					callCode = CallConverter.DicCallsToNCCallCodes[callString];
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private string OnChangeCallByTxt(string txtFilePath)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			IRawDataReader dataReader = AnalysisResult.CurrentSNPDataReader;
			using (StreamReader streamReader = new StreamReader(File.OpenRead(txtFilePath), Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: 4096))
			{
				// Header lines are skipped. The line that is returned is split on tabs as the
				// column header row.
				string line = Utils.SkipHeaders(streamReader, out var _);
				string[] headers = line.Split('\t');
				int probesetColumn = -1;
				List<KeyValuePair<int, int>> sampleColumns = new List<KeyValuePair<int, int>>();
				for (int i = 0; i < headers.Length; i++)
				{
					string header = headers[i];
					// The probeset column is matched by either header spelling, ignoring case.
					// Every other column is treated as a sample column.
					if (header.Equals("probeset_id", StringComparison.OrdinalIgnoreCase) || header.Equals("Probe Set ID", StringComparison.OrdinalIgnoreCase))
					{
						probesetColumn = i;
						continue;
					}
					header = Utils.TrimEnd(header, " Call Codes");
					header = Utils.TrimEnd(header, "_call_code");
					// An empty header, or one with leading or trailing blanks or tabs, aborts the
					// import before any call is changed.
					if (string.IsNullOrEmpty(header) || header.Equals(" ", StringComparison.InvariantCultureIgnoreCase) || header.Equals(" ", StringComparison.InvariantCultureIgnoreCase) || header.StartsWith("\t", StringComparison.InvariantCultureIgnoreCase) || header.StartsWith(" ", StringComparison.InvariantCultureIgnoreCase) || header.EndsWith("\t", StringComparison.InvariantCultureIgnoreCase) || header.EndsWith(" ", StringComparison.InvariantCultureIgnoreCase))
					{
						throw new Exception("Empty column detected or too many spaces or tabs used between columns.\n\nExiting change call by text file process.");
					}
					// Every sample column must exist in the batch. Each entry pairs the file
					// column index with the reader's sample index, for example (3, 17).
					int sampleIndex = dataReader.GetSampleIndex(header);
					if (sampleIndex < 0)
					{
						throw new Exception("One or more samples from text file not found in batch.\n\nExiting change call by text file process.");
					}
					sampleColumns.Add(new KeyValuePair<int, int>(i, sampleIndex));
				}
				// A missing probeset column is reported only after all the other headers have
				// passed their checks.
				if (probesetColumn == -1)
				{
					throw new Exception("The column \"probeset_id\" cannot be found.");
				}
				_ = dataReader.SampleCount;
				if (sampleColumns.Count == 0)
				{
					throw new Exception("Change call file does not include any valid sample names.\n\nExiting change call by text file process.");
				}
				int progressCounter = 0;
				// Progress is the stream position divided by the file length in bytes, so it
				// tracks how much of the file has been read.
				double length = Convert.ToDouble(streamReader.BaseStream.Length);
				// Per-row updates are buffered while the file is applied and DoUpdate is restored
				// in finally, even when an exception is thrown mid-file.
				dataReader.DoUpdate = false;
				try
				{
				int changedCount = 0;
				IList<string> allowedCalls = null;
				sbyte callCode = 0;
				while (!streamReader.EndOfStream)
				{
					line = streamReader.ReadLine();
					if (string.IsNullOrEmpty(line))
					{
						continue;
					}
					string[] fields = line.Split('\t');
					// A row may have more fields than there are headers, but not fewer.
					if (fields.Length < headers.Length)
					{
						throw new Exception($"Row with less columns than the column headers was detected.\n\"{line}\"\n\nExiting change call by text file process.");
					}
					// An unknown probeset ID aborts the import. Probesets already updated on
					// earlier rows keep their changes.
					BlobRowInfo probesetIndex = dataReader.GetProbesetIndex(fields[probesetColumn]);
					if (probesetIndex == null || probesetIndex.Index < 0)
					{
						throw new Exception("Change call file contains invalid Probe Set ID or empty row(s).\n\nExiting change call by text file process.");
					}
					ProbesetRow probesetRow = dataReader.GetProbesetRowByIndex(probesetIndex);
					// The array holds the current call bytes indexed by sample index. Entries are
					// replaced only where the file differs, and the whole array is written back
					// once per row.
					sbyte[] calls = probesetRow.Samples.Select((RawData a) => a.CallByte).ToArray();
					bool rowChanged = false;
					int alleleCount = probesetRow.Samples[0].allelesSignals.Count();
					// All distinct fields of the row are checked before any sample is changed. The
					// field that contains the probeset ID is skipped by the Contains test.
					IEnumerable<string> distinctValues = fields.Select((string x) => x).Distinct();
					if (CallConverter.NumAllelesCallMap.ContainsKey(alleleCount))
					{
						allowedCalls = CallConverter.NumAllelesCallMap[alleleCount];
					}
					bool hasNumericCodes = false;
					foreach (string value in distinctValues)
					{
						if (value.Contains(probesetRow.ID))
						{
							continue;
						}
						// A single integer field switches the whole row to numeric call-code
						// handling. A field that is not an integer must be a valid call string.
						if (int.TryParse(value, out _))
						{
							hasNumericCodes = true;
						}
						else if (!CheckIfCallCodeIsValid(value, allowedCalls, out callCode))
						{
							throw new Exception($"Change call file contains invalid call code string: {value} for probeset: {probesetRow.ID}");
						}
					}
					foreach (KeyValuePair<int, int> sampleColumn in sampleColumns)
					{
						string callText = fields[sampleColumn.Key];
						if (hasNumericCodes)
						{
							if (int.TryParse(callText, out int aptCallCode))
							{
								if (!CallConverter.ConvertFromAptCallCode(aptCallCode, probesetRow.Samples[0].allelesSignals.Count(), ref callCode))
								{
									throw new Exception($"Change call file contains invalid call code: {aptCallCode} for probeset: {probesetRow.ID}");
								}
								callCode = (sbyte)aptCallCode;
							}
							else
							{
								callCode = CallConverter.DicCallsToNCCallCodes[callText];
							}
						}
						else
						{
							callCode = CallConverter.DicCallsToNCCallCodes[callText];
						}
						// Only calls that differ from the current value count as changes, so
						// applying the same file twice changes nothing the second time.
						if (calls[sampleColumn.Value] != callCode)
						{
							calls[sampleColumn.Value] = callCode;
							rowChanged = true;
							changedCount++;
							// progressCounter advances once for each changed call and once for
							// each row, and progress is pushed every 500 steps.
							if (++progressCounter % 500 == 0)
							{
								DialogService.Progress = (double)streamReader.BaseStream.Position / length;
							}
						}
					}
					// A probeset is written back only if at least one of its calls changed.
					if (rowChanged)
					{
						dataReader.UpdateProbeset(probesetIndex, calls);
					}
					if (++progressCounter % 500 == 0)
					{
						DialogService.Progress = (double)streamReader.BaseStream.Position / length;
					}
				}
				_loggingService.LogMessage("@@@@@@@@@change call time in ms  " + stopwatch.ElapsedMilliseconds + " for " + changedCount + " probesets.");
				DialogService.Progress = 1.0;
				}
				finally
				{
					dataReader.DoUpdate = true;
				}
			}
			// The path is returned so the completion handler receives it with the error, if any.
			return txtFilePath;
		}

		/// <summary>
		/// Ends the modal process first, then either reports the error or refreshes the views
		/// through OnCallsChanged.
		/// </summary>
		private void OnChangeCallByTxtCompleted(string txtFilePath, Exception ex)
		{
			DialogService.EndProcess(true);
			DialogService.ShowProgress = false;
			if (ex != null)
			{
				DialogService.ShowMessage($"An error occurred while reading change call txt:\n{ex.Message}", "Change Call Error", DialogButtons.OK, isModal: true);
			}
			else
			{
				OnCallsChanged();
			}
		}

		/// <summary>
		/// Reverting all samples delegates to RevertAll. Otherwise the IDs of the selected sample
		/// rows are reverted on a background task, with progress reported through
		/// OnProgressUpdated.
		/// </summary>
		private void RevertSamples(bool selectionOnly)
		{
			if (AnalysisResult.CurrentSNPDataReader == null || _sampleTab == null || _sampleTab.Table == null)
			{
				return;
			}
			if (!selectionOnly)
			{
				RevertAll();
				return;
			}
			DialogService.BeginProcess(isModal: true);
			DialogService.Progress = 0.0;
			DialogService.ShowProgress = true;
			TaskHelper.RunAsync(delegate
			{
				AnalysisResult.CurrentSNPDataReader.RevertSamples(OnProgressUpdated, _sampleTab.Table.Collection.SelectedRows.Select((RowVM s) => s.ID).ToArray());
			}, delegate(Exception ex)
			{
				DialogService.Progress = 1.0;
				DialogService.ShowProgress = false;
				if (ex != null)
				{
					DialogService.ShowMessage($"An error occurred while reverting calls:\n{ex.Message}", "Revert Calls Error", DialogButtons.OK, isModal: true);
				}
				else
				{
					OnCallsChanged();
				}
				DialogService.EndProcess(true);
			});
		}

		/// <summary>
		/// Reverting all SNPs also delegates to RevertAll. A selection revert runs each selected
		/// probeset on the calling thread under a non-modal busy state, which the finally block
		/// always ends.
		/// </summary>
		private void RevertSnPs(bool selectionOnly)
		{
			if (AnalysisResult.CurrentSNPDataReader == null || _sampleTab == null || _sampleTab.Table == null)
			{
				return;
			}
			if (!selectionOnly)
			{
				RevertAll();
				return;
			}
			DialogService.BeginProcess(isModal: false);
			try
			{
				IRawDataReader currentSNPDataReader = AnalysisResult.CurrentSNPDataReader;
				foreach (RowVM selectedRow in _snpSummaryTab.Table.Collection.SelectedRows)
				{
					currentSNPDataReader.RevertProbeset(selectedRow.ID);
				}
				OnCallsChanged();
			}
			finally
			{
				DialogService.EndProcess(false);
			}
		}

		/// <summary>
		/// Reverts every call on a background task with modal progress. The views are refreshed
		/// only when no error occurred.
		/// </summary>
		private void RevertAll()
		{
			if (AnalysisResult.CurrentSNPDataReader == null || _sampleTab == null || _sampleTab.Table == null)
			{
				return;
			}
			DialogService.BeginProcess(isModal: true);
			DialogService.Progress = 0.0;
			DialogService.ShowProgress = true;
			TaskHelper.RunAsync(delegate
			{
				AnalysisResult.CurrentSNPDataReader.RevertAll(OnProgressUpdated);
			}, delegate(Exception ex)
			{
				DialogService.Progress = 1.0;
				DialogService.ShowProgress = false;
				if (ex != null)
				{
					DialogService.ShowMessage($"An error occurred while reverting calls:\n{ex.Message}", "Revert Calls Error", DialogButtons.OK, isModal: true);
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
				DialogService.Progress = workflow.Progress;
			}
		}

		/// <summary>
		/// Deletes the extracted performance file if it exists. Any failure during deletion is
		/// ignored.
		/// </summary>
		public static void CleanupReanalyzeSnpTempFiles(string psPerformanceFilePath)
		{
			try
			{
				if (psPerformanceFilePath != null && File.Exists(psPerformanceFilePath))
				{
					File.Delete(psPerformanceFilePath);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Mirrors the analysis result's progress and status text into the dialog.
		/// </summary>
		private void OnProgressChanged(object sender, ProgressEventArgs e)
		{
			DialogService.Progress = e.Progress;
			DialogService.Message = e.Status;
		}

		/// <summary>
		/// Passed to the supplemental and OTV runs so that they can turn cancel availability on and
		/// off while they run.
		/// </summary>
		public void SetCancellableMethod(bool allowCancel)
		{
			DialogService.IsCancellable = allowCancel;
		}

		/// <summary>
		/// Runs one of three reanalysis workflows. It shows the options dialog, disconnects the
		/// result, runs the workflow on a background task with temporary copies of the posterior
		/// files, then reconnects, cleans up and reloads the views.
		/// </summary>
		private void ReanalyzeSnp(WorkflowMode workflowMode)
		{
			if (_snpSummaryTab == null || _snpSummaryTab.Table == null || _clusterGraphTab == null)
			{
				return;
			}
			double height;
			string algorithmName;
			// Each supported workflow has its own dialog title and height. Any other mode throws
			// before a dialog is shown.
			if (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP))
			{
				algorithmName = "Regenerate SNP Metrics";
				height = 620.0;
			}
			else if (workflowMode.IsLegacyEqual(WorkflowType.Supplemental))
			{
				algorithmName = "Run PS Supplemental";
				height = 600.0;
			}
			else
			{
				if (!workflowMode.IsLegacyEqual(WorkflowType.OTV))
				{
					throw new Exception($"The Workflow Type {workflowMode.DisplayName} is not supported.");
				}
				algorithmName = "Run OTV Caller";
				height = 170.0;
			}
			// The posterior file names are passed to the dialog only when those files exist in the
			// result directory. Otherwise the dialog receives empty names.
			string multiPosteriorsPath = Path.Combine(AnalysisResult.DirectoryPath, "AxiomGT1.snp-posteriors.multi.txt");
			if (!File.Exists(multiPosteriorsPath))
			{
				multiPosteriorsPath = string.Empty;
			}
			string posteriorsPath = Path.Combine(AnalysisResult.DirectoryPath, "AxiomGT1.snp-posteriors.txt");
			if (!File.Exists(posteriorsPath))
			{
				posteriorsPath = string.Empty;
			}
			ReanalyzeSNPsDialogVM reanalyzeVm = new ReanalyzeSNPsDialogVM(AnalysisResult, DialogService, LibraryService, ConfigurationService, workflowMode, Path.GetFileName(posteriorsPath), Path.GetFileName(multiPosteriorsPath));
			if (!reanalyzeVm.HasError && DialogService.ShowDialog(algorithmName, new ReanalyzeSNPsDialog(reanalyzeVm), DialogButtons.OKCancel, 400.0, height, isResizable: true, isModal: true, async: false))
			{
				// A regenerate run without a ps2snp file asks for confirmation first. Answering No
				// returns before any process state is set.
				if (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP) && string.IsNullOrWhiteSpace(reanalyzeVm.PsToSnpFilePath) && !DialogService.ShowMessage("It is recommended for ps2snp to be set before running analysis. Do you want to proceed without setting it?", algorithmName, DialogButtons.YesNo, isModal: false))
				{
					return;
				}
				DialogService.Progress = 0.0;
				DialogService.IsCancelling = false;
				// The cancel handler is attached here and removed in the completion finally, so a
				// cancel request during the run marks the workflow info as cancelled.
				DialogService.IsCancellingChanged += DialogService_IsCancellingChanged;
				DialogService.BeginProcess(isModal: true);
				if (!Directory.Exists(AnalysisResult.DirectoryPath))
				{
					Directory.CreateDirectory(AnalysisResult.DirectoryPath);
				}
				string tempDir = Path.Combine(AnalysisResult.DirectoryPath, "Temp");
				if (!Directory.Exists(tempDir))
				{
					Directory.CreateDirectory(tempDir);
				}
				string posteriorFilePath = null;
				string multiPosteriorFilePath = null;
				bool deletePosteriorFile = false;
				bool deleteMultiPosteriorFile = false;
				string psPerformanceFilePath = null;
				bool result = false;
				string posteriorFileToReload = null;
				// If the cluster graph currently shows the OTV or supplemental posteriors that
				// match this workflow, its models reader is cleared now. The file is reloaded
				// afterwards only if it still exists.
				if (workflowMode.IsLegacyEqual(WorkflowType.OTV) && _clusterGraphTab.PosteriorModelReader != null && _clusterGraphTab.PosteriorModelReader.Path == "OTV_Caller\\OTV.snp-posteriors.txt")
				{
					posteriorFileToReload = "OTV_Caller\\OTV.snp-posteriors.txt";
				}
				else if (workflowMode.IsLegacyEqual(WorkflowType.Supplemental) && _clusterGraphTab.PosteriorModelReader != null && _clusterGraphTab.PosteriorModelReader.Path == "PsClassificationSupplemental\\Supplemental.snp-posteriors.txt")
				{
					posteriorFileToReload = "PsClassificationSupplemental\\Supplemental.snp-posteriors.txt";
				}
				if (!string.IsNullOrEmpty(posteriorFileToReload))
				{
					_clusterGraphTab.ClusterModelsVM.PosteriorModelReader = null;
				}
				// The result stays disconnected while the workflow runs. Every completion path
				// either reconnects the result or shuts the application down.
				AnalysisResult.Disconnect();
				AxiomAPTAnalysisBL.AxiomAPTAnalysis analysis = new AxiomAPTAnalysisBL.AxiomAPTAnalysis();
				TaskHelper.RunAsync(delegate
				{
					IAnalysisConfiguration analysisConfiguration = AnalysisResult.GetAnalysisConfiguration();
					string pathByPackage = LibraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName);
					AnalysisConfiguration.RemoveLibraryPaths(analysisConfiguration as AnalysisConfiguration, pathByPackage);
					if (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP))
					{
						if (analysisConfiguration == null)
						{
							analysisConfiguration = AnalysisConfiguration.CreateBlankAnalysisConfiguration("New", AnalysisResult.ArrayTypeName, pathByPackage);
						}
						// The ps2snp file chosen in the dialog replaces the entry in the probeset
						// genotyping step, but only if that step and file entry exist.
						AnalysisFile analysisFile = (from s in analysisConfiguration.Steps
							where s.Name.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase)
							select s).FirstOrDefault()?.AnalysisFiles.FirstOrDefault((AnalysisFile f) => f.Name.Equals("ps2snp-file", StringComparison.OrdinalIgnoreCase));
						if (analysisFile != null)
						{
							analysisFile.FileName = reanalyzeVm.PsToSnpFilePath;
						}
					}
					if (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP) && !File.Exists(Path.Combine(pathByPackage, AnalysisResult.ArrayTypePackageName + ".specialSNPs")))
					{
						DialogService.ShowMessage("Warning: A special SNPs file was not found. If this is a Human Array Analysis please note any hemizygous probesets (for example those in mitochondrial and Y chromosomes) will not be handled correctly in Ps_Metrics and Ps_Classification.", null, DialogButtons.OK, isModal: false);
					}
					if (workflowMode.IsLegacyEqual(WorkflowType.Supplemental))
					{
						if (!AnalysisResult.PartExists("SNPolisher\\Ps.performance.txt"))
						{
							throw new Exception("The file Ps.performance.txt does not exist. Please run regenerate snp metric.");
						}
						// The performance file is extracted to a new temp file path.
						psPerformanceFilePath = ConfigurationService.GetNewTempFilePath();
						AnalysisResult.ExtractByName("SNPolisher\\Ps.performance.txt", psPerformanceFilePath);
					}
					// Thresholds come from the dialog when it has threshold settings, and
					// otherwise from the configuration stored with the result. Having neither is
					// an error.
					ThresholdConfiguration thresholdConfiguration = ((reanalyzeVm.ThresholdSettings != null) ? reanalyzeVm.ThresholdSettings.GetCurrentConfig() : AnalysisResult.GetThresholdConfiguration());
					if (thresholdConfiguration == null)
					{
						throw new Exception("A threshold configuration must be selected. Please select threshold configuration and run Regenerate SNP Metrics.");
					}
					if (reanalyzeVm.CurrentPosteriorFile != null)
					{
						// A posterior file stored inside the result is copied to a temporary file
						// and deleted afterwards. A posterior file outside the result is used
						// where it is and kept.
						if (reanalyzeVm.CurrentPosteriorFile.Item2.Equals("AxiomGT1.snp-posteriors.txt", StringComparison.OrdinalIgnoreCase) || reanalyzeVm.CurrentPosteriorFile.Item2.Equals("PsClassificationSupplemental\\Supplemental.snp-posteriors.txt", StringComparison.OrdinalIgnoreCase) || reanalyzeVm.CurrentPosteriorFile.Item2.Equals("OTV_Caller\\OTV.snp-posteriors.txt", StringComparison.OrdinalIgnoreCase))
						{
							posteriorFilePath = ConfigurationService.GetNewTempFilePath();
							// Only the file name of the new temp path is used. The copy itself
							// lives in the result's Temp folder.
							posteriorFilePath = Path.Combine(tempDir, Path.GetFileName(posteriorFilePath));
							deletePosteriorFile = true;
							// For OTV, the copy source is redirected to the OTV posteriors file,
							// whichever of the three stored names was selected.
							if (reanalyzeVm.CurrentPosteriorFile.Item1 == "OTV")
							{
								reanalyzeVm.CurrentPosteriorFile.Item2 = "OTV_Caller\\OTV.snp-posteriors.txt";
							}
							File.Copy(Path.Combine(AnalysisResult.DirectoryPath, reanalyzeVm.CurrentPosteriorFile.Item2), posteriorFilePath);
						}
						else
						{
							posteriorFilePath = reanalyzeVm.CurrentPosteriorFile.Item2;
							deletePosteriorFile = false;
						}
					}
					if (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP) && reanalyzeVm.CurrentMultiPosteriorFile != null)
					{
						if (reanalyzeVm.CurrentMultiPosteriorFile.Item2.Equals("AxiomGT1.snp-posteriors.multi.txt", StringComparison.OrdinalIgnoreCase))
						{
							multiPosteriorFilePath = ConfigurationService.GetNewTempFilePath();
							multiPosteriorFilePath = Path.Combine(tempDir, Path.GetFileName(multiPosteriorFilePath));
							deleteMultiPosteriorFile = true;
							File.Copy(Path.Combine(AnalysisResult.DirectoryPath, reanalyzeVm.CurrentMultiPosteriorFile.Item2), multiPosteriorFilePath);
						}
						else
						{
							multiPosteriorFilePath = reanalyzeVm.CurrentMultiPosteriorFile.Item2;
							deleteMultiPosteriorFile = false;
						}
					}
					string pathForWorkflowInfo = LibraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName);
					Utils.TryParseBool(ConfigurationService.GetGlobalSetting("DeleteRefModelBatch"), out var parsedValue);
					// A new workflow info is built for each run. It uses a fresh temp path, the
					// sample file paths from ReadSampleInfo and the DeleteRefModelBatch global
					// setting.
					_workflowInfo = new WorkflowInfo(ConfigurationService.GetNewTempFilePath(), AnalysisResult.BatchName, AnalysisResult.ChipType, AnalysisResult.WorkflowGuid, AnalysisResult.ArrayTypeName, AnalysisResult.ArrayTypePackageName, workflowMode, AnalysisResult.FilePath, AnalysisResult.FilePath, pathForWorkflowInfo, AnalysisResult.Profile, ReadSampleInfo().Select((SampleInfo f) => f.FilePath).ToList(), analysisConfiguration, thresholdConfiguration, ConfigurationService, isAutoAnalysis: true, AnalysisResult.FilePath, AnalysisResult.ArrayDisplayName, AnalysisResult.ArrayCategory, null, null, AnalysisResult.BatchId, parsedValue, isReanalysis: true);
					_workflowInfo.MessageChanged += OnWorkflowInfoMessageChanged;
					_workflowInfo.ProgressChanged += OnWorkflowInfoProgressUpdated;
					((AnalysisResult)AnalysisResult).ProgressChanged += OnProgressChanged;
					DialogService.IsCancellable = true;
					DialogService.ShowProgress = true;
					if (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP))
					{
						// Regenerate runs only when every named posterior file exists. Otherwise
						// result stays false, and the message that CheckPosteriorFiles wrote
						// becomes the failure text.
						if (CheckPosteriorFiles(_workflowInfo, posteriorFilePath, multiPosteriorFilePath))
						{
							DialogService.Message = "Reanalyzing SNP, please wait. This may take a few minutes...";
							result = analysis.RunSnpqcWorkflow(AnalysisResult, _workflowInfo, posteriorFilePath, multiPosteriorFilePath, reanalyzeVm.IsRunPsSupplementalSel, reanalyzeVm.IsUseSSPsSel);
						}
					}
					else if (workflowMode.IsLegacyEqual(WorkflowType.Supplemental))
					{
						DialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
						result = analysis.RunPsClassificationSupplemental(AnalysisResult, _workflowInfo, posteriorFilePath, SetCancellableMethod);
					}
					else if (workflowMode.IsLegacyEqual(WorkflowType.OTV))
					{
						DialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";
						result = analysis.RunOtvCallerWorkflow(AnalysisResult, _workflowInfo, posteriorFilePath, reanalyzeVm.PidFilePath, SetCancellableMethod);
					}
					// After a successful regenerate or supplemental run, the cached SNP summary
					// table parts are removed from the result.
					if (result && (workflowMode.IsLegacyEqual(WorkflowType.RegenerateSNP) || workflowMode.IsLegacyEqual(WorkflowType.Supplemental)))
					{
						AnalysisResult.RemoveFile("AxiomAnalysisSuiteData\\SNPSummaryTable.header.bin");
						AnalysisResult.RemoveFile("AxiomAnalysisSuiteData\\SNPSummaryTable.bin");
					}
					// The filtered call rate is recalculated whether or not the workflow reported
					// success, as long as nothing above threw.
					RecalculateFilteredCR();
				}, delegate(Exception ex)
				{
					try
					{
						// A missing file shuts the application down instead of continuing with a
						// disconnected result. The finally block still runs.
						if (ex is FileNotFoundException)
						{
							DialogService.ShowMessage(ex.Message, "Closing Application", DialogButtons.OK, isModal: false);
							Application.Current.Shutdown();
							return;
						}
						try
						{
							AnalysisResult.Connect();
						}
						catch (Exception ex2)
						{
							// If reconnecting fails, the workflow cleanup is aborted before the
							// application shuts down.
							analysis.AbortCleanupForReanalyzeSnp(_workflowInfo);
							DialogService.ShowMessage(ex2.Message, "Closing Application", DialogButtons.OK, isModal: false);
							Application.Current.Shutdown();
							return;
						}
						// Temporary posterior copies are deleted only when they were created by
						// this run, never when an external path was used directly.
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
							if (posteriorFileToReload == "PsClassificationSupplemental\\Supplemental.snp-posteriors.txt" && AnalysisResult.PartExists("PsClassificationSupplemental\\Supplemental.snp-posteriors.txt"))
							{
								_clusterGraphTab.LoadSuitcasePosteriorFile("Supplemental", posteriorFileToReload);
							}
							else if (posteriorFileToReload == "OTV_Caller\\OTV.snp-posteriors.txt" && AnalysisResult.PartExists("OTV_Caller\\OTV.snp-posteriors.txt"))
							{
								_clusterGraphTab.LoadSuitcasePosteriorFile("OTV", posteriorFileToReload);
							}
						}
						// Nothing is reported after a cancel. Otherwise an exception, a successful
						// result and a false result each get their own handling.
						if (!DialogService.IsCancelling)
						{
							if (ex != null)
							{
								DialogService.ShowMessage($"{algorithmName} Failed:\n{ex.Message}", null, DialogButtons.OK, isModal: false);
							}
							else if (result)
							{
								// A successful OTV run also refreshes the changed flags from the
								// PID file and reloads the calls, because OTV changes calls
								// directly.
								if (workflowMode.IsLegacyEqual(WorkflowType.OTV))
								{
									UpdateHasChangedFlags(reanalyzeVm.PidFilePath);
									_clusterGraphTab.Reload();
									OnCallsChanged();
								}
								_snpSummaryTab.Table.Reload();
								_snpSummaryTab.RaiseSNPMericsRegeneratedEvent();
							}
							else
							{
								DialogService.ShowMessage($"{algorithmName} Failed:\n{_workflowInfo?.Message}", null, DialogButtons.OK, isModal: false);
							}
						}
					}
					finally
					{
						// On every path through the completion handler, this block resets the
						// dialog, detaches the handlers, deletes and clears the workflow info,
						// removes the performance temp file, and reloads the sample table and
						// graphs.
						DialogService.Progress = 1.0;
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
						ReloadSampleTable();
					}
				});
			}
		}

		/// <summary>
		/// Deletes the existing filtered call rate file and recalculates it from _workflowInfo and
		/// the sample info. It is called inside the reanalysis task while _workflowInfo is still
		/// set.
		/// </summary>
		private void RecalculateFilteredCR()
		{
			File.Delete(Path.Combine(_analysisResult.DirectoryPath, "QC\\Sample_QCFilteredCR.txt"));
			new AutomatedQCWorkflow().calculateFilteredCR(_workflowInfo, _analysisResult, ReadSampleInfo());
		}

		/// <summary>
		/// Reloads the sample table, then refreshes the existing default graphs and applies the
		/// saved graph settings again.
		/// </summary>
		private void ReloadSampleTable()
		{
			if (_sampleTab?.Table != null)
			{
				_sampleTab.Table.Reload();
			}
			List<GraphSettings> graphSettings = GraphSettings.Deserialize(AnalysisResult.GetSetting("Viewer.GraphTabSettings"));
			ReloadDefaultGraphs(graphSettings);
			LoadGraphSettings(graphSettings);
		}

		/// <summary>
		/// A blank path means the file was not requested. One missing file sets the singular
		/// message, two set the plural message that lists both, and the method returns true only
		/// when none are missing.
		/// </summary>
		private static bool CheckPosteriorFiles(IWorkflowInfo workflow, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile)
		{
			IList<string> missingFiles = new List<string>();
			if (!string.IsNullOrWhiteSpace(biallelicSnpPosteriorsFile) && !File.Exists(biallelicSnpPosteriorsFile))
			{
				missingFiles.Add(biallelicSnpPosteriorsFile);
			}
			if (!string.IsNullOrWhiteSpace(multiAllelicSnpPosteriorsFile) && !File.Exists(multiAllelicSnpPosteriorsFile))
			{
				missingFiles.Add(multiAllelicSnpPosteriorsFile);
			}
			if (missingFiles.Count > 1)
			{
				workflow.Message = "The specified posterior files do not exist: " + Environment.NewLine + string.Join(Environment.NewLine, missingFiles.ToArray());
			}
			else if (missingFiles.Count > 0)
			{
				workflow.Message = "The specified posterior file does not exist: " + Environment.NewLine + missingFiles[0];
			}
			return missingFiles.Count == 0;
		}

		/// <summary>
		/// Prefers the binary sample info part and falls back to the text file. The flag tells
		/// SampleInfo.ReadFrom which format it is reading.
		/// </summary>
		private List<SampleInfo> ReadSampleInfo()
		{
			bool cel = AnalysisResult.PartExists("AxiomAnalysisSuiteData\\sample_info.bin");
			using (StreamReader streamReader = new StreamReader(cel ? Path.Combine(AnalysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\sample_info.bin") : Path.Combine(AnalysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\sample_info.txt")))
			{
				return SampleInfo.ReadFrom(streamReader.BaseStream, cel);
			}
		}

		/// <summary>
		/// Reads probeset IDs from the PID file and refreshes the changed flag of each one in the
		/// current SNP reader.
		/// </summary>
		private void UpdateHasChangedFlags(string pidFilePath)
		{
			using (TextTableReader textTableReader = new TextTableReader(File.OpenRead(pidFilePath), "probeset_id"))
			{
				textTableReader.Initialize();
				while (textTableReader.MoveNext())
				{
					AnalysisResult.CurrentSNPDataReader.RefreshHasChangedFlag(textTableReader.Current.ID);
				}
			}
		}

		/// <summary>
		/// Marks the running workflow as cancelled when the dialog enters the cancelling state. It
		/// has no effect once _workflowInfo has been cleared.
		/// </summary>
		private void DialogService_IsCancellingChanged()
		{
			if (DialogService.IsCancelling && _workflowInfo != null)
			{
				_workflowInfo.Status = WorkflowStatus.Cancelled;
			}
		}

		/// <summary>
		/// After base initialization, selects the first SNP row when rows exist and none is
		/// selected yet.
		/// </summary>
		public override void Initailize()
		{
			base.Initailize();
			if (_snpSummaryTab != null && _snpSummaryTab.Table.Collection.Count > 0 && _snpSummaryTab.Table.Collection.SelectedRows.Count == 0)
			{
				_snpSummaryTab.Table.Collection.SetSelection(_snpSummaryTab.Table.Collection.FirstOrDefault());
			}
		}

		/// <summary>
		/// Before base disposal, saves the settings of every graph tab still in the collection,
		/// plus the cluster graph type. LoadDefaultGraphs and LoadGraphSettings read these settings
		/// the next time the result is opened.
		/// </summary>
		protected override void OnDispose()
		{
			if (_clusterGraphTab != null)
			{
				_clusterGraphTab.CallsChanged -= _clusterGraphTab_CallsChanged;
			}
			if (AnalysisResult != null)
			{
				List<GraphSettings> graphSettings = new List<GraphSettings>();
				foreach (TabVM tab in TabCollection)
				{
					GraphTabVM graphTabVM = tab as GraphTabVM;
					if (graphTabVM != null)
					{
						graphSettings.Add(graphTabVM.GetGraphSettings());
					}
					if (graphTabVM is ClusterGraphVM clusterGraphVM)
					{
						AnalysisResult.SetSetting("SelectedClusterGraphType", clusterGraphVM.GraphType.ToString());
					}
				}
				AnalysisResult.SetSetting("Viewer.GraphTabSettings", GraphSettings.Serialize(graphSettings));
			}
			base.OnDispose();
		}
	}
}
