/*
 * View model for the probe set summary tab. It builds and initializes the summary table while
 * constructing, then wires commands that open dialogs for annotations, probe set list export,
 * import, save and removal, alternate ID import, allele translation and genotype export.
 * Long-running work goes through TaskHelper.RunAsync between BeginProcess and EndProcess on the
 * dialog service, and a completion callback reports any error. Export and import hand their file
 * and list names to the background task through fields set just before it starts. Save and import
 * consult CheckExistingSNPList about an existing list file in the batch's snpLists folder, and
 * disposal releases and nulls the table.
 */
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.AlleleTranslation;
using AGATHA_ResultViews.FormatResults.GenotypeExport;
using AGATHA_ResultViews.Table.Annotation;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_ResultViews.Table.SNPListDialog;
using DataAccess;
using DataAccess.CommonEventArgs;
using DataAccess.Interfaces;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.SNPSummary
{
	/// <summary>
	/// Tab for the probe set summary table; the base class receives the tab title and the same
	/// services.
	/// </summary>
	public class SNPSummaryTabVM : TableTabVM
	{
		private readonly IDialogService _dialogService;
		private readonly IConfigurationService _configurationService;
		private readonly IAnalysisResult _analysisResult;
		private readonly ILibraryService _libraryService;
		private readonly ILoggingService _loggingService;
		private readonly IDirectoryService _directoryService;
		private readonly IFileService _fileService;

		// Used in Export SNP List
		private string _exportFileName;
		/// <summary>
		/// Set by ChooseSNPList in ExportSNPList and read by ExportList on the background task.
		/// </summary>
		private string _exportListName;

		// Used in Import SNP List
		private string _snpListFileName;

		/// <summary>
		/// Handed to the allele translation and genotype export view models.
		/// </summary>
		private readonly ISampleTableTabVM _sampleTableTabVM;

		/// <summary>
		/// Set to null by OnDispose; several handlers return early when it is null.
		/// </summary>
		public SNPSummaryTableVM Table { get; private set; }

		public ICommand SelectAnnotationCommand { get; private set; }
		public ICommand RevertSelectedCommand { get; internal set; }
		public ICommand RevertAllCommand { get; internal set; }
		public ICommand SetScaleCommand { get; internal set; }
		public ICommand ChangeCallByTextCommand { get; internal set; }
		public ICommand RegenerateCommand { get; internal set; }

		public ICommand SupplementalCommand { get; internal set; }

		public ICommand OTVCommand { get; internal set; }

		public ICommand ExportSNPListCommand { get; private set; }
		public ICommand ImportSNPListCommand { get; private set; }
		public ICommand SaveCurrentSNPListCommand { get; private set; }
		public ICommand RemoveSNPListCommand { get; private set; }

		public ICommand ATACommand { get; internal set; }

		public ICommand ImportAlternateProbesetIdCommand { get; private set; }

		/// <summary>
		/// Raised only through RaiseSNPMericsRegeneratedEvent.
		/// </summary>
		public event EventHandler SNPMetricsRegenerated;

		/// <summary>
		/// Raised once alternate probeset IDs are imported into the table.
		/// </summary>
		public event EventHandler AlternateProbesetIdImported;

		/// <summary>
		/// Signature SNP export is offered only when the QC calls part exists, and genotype export
		/// only when an SNP data reader is open. ATACommand stays null unless allele translation
		/// annotations and translations both exist for the array type package.
		/// </summary>
		public SNPSummaryTabVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService, ILoggingService logService,
			IDirectoryService directoryService, IFileService fileService, ISampleTableTabVM sampleTableTabVM)
			: base("ProbeSet Summary Table", analysisResult, dialogService, configurationService, libraryService, logService, directoryService, fileService)
		{
			_analysisResult = analysisResult;
			_dialogService = dialogService;
			_configurationService = configurationService;
			_libraryService = libraryService;
            _loggingService = logService;
			_directoryService = directoryService;
			_fileService = fileService;

			_sampleTableTabVM = sampleTableTabVM;

			// The message is cleared only after Initialize(true) returns, so it stays up for the
			// whole table load.
			_dialogService.Message = "Loading Probe Set Summary Table";
			Table = new SNPSummaryTableVM(analysisResult, dialogService, configurationService, libraryService, directoryService, fileService);
			Table.Initialize(true);
			_dialogService.Message = null;

			SelectAnnotationCommand = new GenericCommand(OnSelectAnnotation, true);

			ExportSNPListCommand = new GenericCommand(ExportSNPList, true);
			ImportSNPListCommand = new GenericCommand(ImportSNPList, true);
			SaveCurrentSNPListCommand = new GenericCommand(SaveSNPList, true);
			RemoveSNPListCommand = new GenericCommand(RemoveSNPList, true);
			ImportAlternateProbesetIdCommand = new GenericCommand(ImportAlternateProbesetIds, true);

			if (_analysisResult.PartExists(@"QC\AxiomSS1.calls.txt"))
			{
				Table.ExportCommands.Add(new NamedGenericCommand("Signature SNPs", ExportSignatureSNPs));
			}

			if (_analysisResult.CurrentSNPDataReader != null)
			{
				Table.ExportCommands.Add(new NamedGenericCommand("Genotyping Data", OnExportGenotypingData));
			}

			if (ShowAlleleTranslationTool())
			{
				ATACommand = new GenericCommand(OnAlleleTranslationTool, true);
			}
		}

		/// <summary>
		/// True only when the library holds at least one allele translation annotation and at least
		/// one translation for the batch's array type package.
		/// </summary>
		private bool ShowAlleleTranslationTool()
		{
			var annotations = _libraryService.GetAlleleTranslationAnnotations(_analysisResult.ArrayTypePackageName);
			var translations = _libraryService.GetAlleleTranslationTranslations(_analysisResult.ArrayTypePackageName);
			return annotations.Any() && translations.Any();
		}

		public void RaiseSNPMericsRegeneratedEvent()
		{
			SNPMetricsRegenerated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Shows the allele translation dialog and, on OK, runs the translation on a background
		/// task with the progress bar shown. The callback resets progress, ends the process,
		/// reconnects the analysis result and reports any error.
		/// </summary>
		private void OnAlleleTranslationTool()
		{
            try
            {
				var view = new AlleleTranslationView
				{
					HorizontalAlignment = HorizontalAlignment.Stretch,
					VerticalAlignment = VerticalAlignment.Stretch,
					DataContext = new AlleleTranslationVM(_configurationService, _dialogService, _loggingService, _libraryService, _analysisResult, _sampleTableTabVM)
				};

				if (_dialogService.ShowDialog("Perform Allele Translation", view, DialogButtons.Ok_Cancel, 600, 500))
				{
					// If the dialog's DataContext is no longer an AlleleTranslationVM, an error is
					// shown and nothing runs.
					if (!(view.DataContext is AlleleTranslationVM viewModel))
					{
						_dialogService.ShowMessage("Internal error...", "Format Genotyping Results");
						return;
					}

					_dialogService.BeginProcess();
					_dialogService.Progress = 0;
					_dialogService.ShowProgress = true;

					TaskHelper.RunAsync(viewModel.PerformAlleleTranslation, ex =>
					{
						_dialogService.Progress = 1;
						_dialogService.ShowProgress = false;
						_dialogService.EndProcess(false);
						// Runs after success and failure alike, so the analysis result is
						// reconnected in both cases.
						_analysisResult.Connect();
						if (ex != null)
						{
							_dialogService.ShowMessage("An error occurred while performing allele translation:\n" + ex.Message);
						}
					});
				}
			}
			catch (Exception e)
            {
				// Catches exceptions thrown while building or showing the dialog; errors from the
				// task arrive in the callback's ex argument.
				_dialogService.ShowMessage(e.Message, "Perform Allele Transformation");
			}
		}

		/// <summary>
		/// Follows the same dialog-then-background pattern as allele translation, with a
		/// FormatResultsVM over the current table; OK starts FormatGenotypingResults.
		/// </summary>
		private void OnExportGenotypingData()
		{
			if (Table == null) return;

			var view = new FormatResultsView(_dialogService, _directoryService, _fileService)
			{
				DataContext = new FormatResultsVM(_dialogService, _configurationService, _libraryService, _loggingService, Table, _analysisResult, _sampleTableTabVM, _directoryService, _fileService)
			};

			if (_dialogService.ShowDialog("Export Genotyping Data", view, DialogButtons.Ok_Cancel, 805, 670))
			{
				if (!(view.DataContext is FormatResultsVM viewModel))
				{
					_dialogService.ShowMessage("Internal error...", "Format Genotyping Results");
					return;
				}

				_dialogService.BeginProcess();
				_dialogService.Progress = 0;
				_dialogService.ShowProgress = true;

				TaskHelper.RunAsync(viewModel.FormatGenotypingResults, ex =>
				{
					_dialogService.Progress = 1;
					_dialogService.ShowProgress = false;
					_dialogService.EndProcess(false);
					_analysisResult.Connect();
					if (ex != null)
					{
						_dialogService.ShowMessage("An error occurred while formatting results:\n" + ex.Message);
					}
				});
			}
		}

		/// <summary>
		/// Copies the QC calls part to a chosen file. It drops lines starting with '#%' and copies
		/// the first remaining line as the header. Each row keeps its first column unchanged and
		/// passes every other column, an integer call code, through AptCallConverter.
		/// </summary>
		private void ExportSignatureSNPs()
		{
			string path;
			if (!_dialogService.ShowSaveFileDialog("Export Signature SNPs", ".txt", out path)) return;

			// Read before the try block, so a missing or unreadable calls file throws out of this
			// handler instead of showing the error message.
			string calls = File.ReadAllText(Path.Combine(_analysisResult.DirectoryPath, @"QC\AxiomSS1.calls.txt"));
			string[] sepTab = { "\t" };

			try
			{
				using (StreamWriter sw = new StreamWriter(path))
				{
					// Empty lines are dropped. A '\r' left before each '\n' stays on the row's
					// last value, which Convert.ToInt32 accepts as trailing white space.
					var splitCalls = calls.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
					var splitCallsFiltered = new List<string>();

					foreach (string line in splitCalls)
					{
						if (!line.StartsWith("#%") && line != string.Empty)
						{
							splitCallsFiltered.Add(line);
						}
					}

					// The first non-comment line is the header and is copied as is; with no such
					// line the index throws and the catch shows the error.
					sw.WriteLine(splitCallsFiltered[0]);
					splitCallsFiltered.RemoveAt(0);

					foreach (var cols in splitCallsFiltered.Select(line => line.Split(sepTab, StringSplitOptions.None).ToList()))
					{
						sw.Write(cols[0]);
						cols.RemoveAt(0);

						foreach (var col in cols)
						{
							sw.Write("\t");
							// A value that is not an integer makes Convert.ToInt32 throw; the
							// export stops with a message, and the rows written so far remain in
							// the file.
							sw.Write(AptCallConverter.Convert(Convert.ToInt32(col)));
						}
                        sw.Write(Environment.NewLine);
                    }
				}

				// Opened only after the using block disposes the writer, so the file is flushed
				// and closed.
				ResourcesUtils.OpenFileOrFolderInExplorer(path);
			}
			catch (Exception ex)
			{
				_dialogService.ShowMessage("An error occurred while exporting signature snps: " + ex.Message);
			}
		}

		/// <summary>
		/// Asks for a list and then a target file; cancelling either returns without starting. The
		/// chosen names go into fields because ExportList takes no arguments.
		/// </summary>
		private void ExportSNPList()
		{
			if (Table == null)
				return;

			try
			{
				if (!Table.ChooseSNPList(false, out _exportListName, "Choose a ProbeSet List to Export"))
					return;

                if (!_dialogService.ShowSaveFileDialog("Export ProbeSet List", ".ps", out _exportFileName))
                    return;

                _dialogService.ShowProgress = false;
                _dialogService.Message = "Exporting ProbeSet List...";
                _dialogService.BeginProcess();

                // The callback opens the exported file only when the task ended without an
                // exception.
                TaskHelper.RunAsync(ExportList, ex =>
                {
					_dialogService.Message = null;
					_dialogService.EndProcess(true);

					if (ex != null)
					{
						_dialogService.ShowMessage(ex.Message, "Export ProbeSet List Error");
						return;
					}

					ResourcesUtils.OpenFileOrFolderInExplorer(_exportFileName);
				});
            }
			catch (Exception ex)
			{
				_dialogService.ShowMessage("An error occurred while exporting ProbeSet List:\n" + ex.Message);
			}
		}

        /// <summary>
        /// Runs on the background task and reports progress and status through OnProgressChanged.
        /// </summary>
        private void ExportList()
        {
			_analysisResult.SNPListManager.ExportSnpList(_exportFileName, _exportListName, OnProgressChanged);
		}

		/// <summary>
		/// Saves the IDs of the rows now in Table.Collection as a named list in the batch's
		/// snpLists folder, after handling a locked file and an existing list of that name.
		/// </summary>
		private void SaveSNPList()
		{
			var dialog = GetChooseSNPListDialog(true);

			if(_dialogService.ShowDialog("Save ProbeSet List", dialog, DialogButtons.Ok_Cancel, 275, 200, false) && !string.IsNullOrWhiteSpace(dialog.SNPListName))
			{
				// Dots are trimmed from both ends, so '..abc.' becomes 'abc'.
				var snpListName = dialog.SNPListName.Trim('.');
                var path = Path.Combine(_analysisResult.FilePath, "snpLists", snpListName);

                // When the file exists and is locked, the list name is removed and the save
                // abandoned only if the message box returns true; otherwise the save goes on.
                if (File.Exists(path) && Utils.IsFileLocked(path) && _dialogService.ShowMessage(string.Format("The file \"{0}\" is being used by another process.", path),
					"ProbeSet List Error"))
                {
                    _analysisResult.SNPListManager.RemoveSnpListName(snpListName);
                    return;
                }


                // CheckExistingSNPList returns false both when no list file exists and when the
                // user agreed to replace it, so either case saves.
                if (!CheckExistingSNPList(snpListName))
				{
					try
					{
                        // The list is keyed by a relative path with forward slashes: name 'abc'
                        // gives 'snpLists\abc', stored as 'snpLists/abc'.
                        _analysisResult.SNPListManager.CreateOrUpdateSnpList(Path.Combine("snpLists", snpListName).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
							new HashSet<string>(Table.Collection.Select(r => r.ID).ToList()));

						// Passed to the next choose-list dialog built by GetChooseSNPListDialog.
						_analysisResult.SetSetting("Viewer.LastUsedSNPList", snpListName);
						// A filter already using this list is reapplied so the table reflects the
						// new contents.
						if (Table.IsSNPListInUseAsFilter(snpListName))
						{
							Table.UpdateFilterAndSort();
						}
					}
					catch (Exception)
					{
                        // Any failure while saving is reported as the file being in use; the name
                        // is removed only if the message box returns true.
                        if (_dialogService.ShowMessage(string.Format("The file \"{0}\" is being used by another process.", path),
								"ProbeSet List Error"))
                        {
							_analysisResult.SNPListManager.RemoveSnpListName(snpListName);
						}
                    }
            	}
			}
		}

		/// <summary>
		/// Removes the chosen list name from the manager; OK with no selection only shows a
		/// message.
		/// </summary>
		private void RemoveSNPList()
		{
            var dialog = GetChooseSNPListDialog(false);

			if (!_dialogService.ShowDialog("Remove ProbeSet List", dialog, DialogButtons.Ok_Cancel, 275, 110))
				return;

			if (string.IsNullOrEmpty(dialog.SNPListName))
			{
				_dialogService.ShowMessage("ProbeSet list not selected, no ProbeSet list removed.", "Remove ProbeSet List");
				return;
			}

			var snpListName = dialog.SNPListName;
			_analysisResult.SNPListManager.RemoveSnpListName(snpListName);
		}

		/// <summary>
		/// isEditable is true for Save and false for Remove; the dialog lists every name the
		/// manager returns.
		/// </summary>
		private ChooseSNPListDialog GetChooseSNPListDialog(bool isEditable)
		{
			string lastUsed = _analysisResult.GetSetting("Viewer.LastUsedSNPList");

			var dialog = new ChooseSNPListDialog(isEditable, lastUsed, _analysisResult.SNPListManager.GetAllSNPListNames(null));
			return dialog;
		}

		/// <summary>
		/// Returns true only when a list file of that name exists and the user answers No. On Yes
		/// it removes the existing list and returns false. Only the file name part of snpListName
		/// is used, so a full path from import resolves to the batch's snpLists folder.
		/// </summary>
		private bool CheckExistingSNPList(string snpListName)
		{
			SNPListManager.CheckSnpListFolder(_analysisResult.FilePath);
      
			var path = Path.Combine(_analysisResult.FilePath, Path.Combine("snpLists", Path.GetFileName(snpListName)));
			if (File.Exists(path))
			{
				var newSnpListName = Path.Combine("snpLists", Path.GetFileName(snpListName)).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				if (_dialogService.ShowMessage($"The ProbeSet list \"{newSnpListName}\" already exists. Do you want to replace?", "ProbeSet List Already Exists", DialogButtons.Yes_No))
				{
                    _analysisResult.SNPListManager.RemoveSnpListName(newSnpListName);
					return false;
				}

				return true;
			}				

			return false;
		}

		/// <summary>
		/// Progress always updates; the message changes only for a non-empty status, so otherwise
		/// the last status stays shown.
		/// </summary>
		private void OnProgressChanged(object sender, ProgressEventArgs e)
		{
			_dialogService.Progress = e.Progress;
			if (string.IsNullOrEmpty(e.Status)) return;

			_dialogService.Message = e.Status;
		}

        /// <summary>
        /// Runs on the background task. The list name is the file name with dots and spaces trimmed
        /// from both ends, e.g. 'my list.ps ' becomes 'my list.ps'.
        /// </summary>
        private void ImportList()
        {
            string snpListName = Path.GetFileName(_snpListFileName).Trim('.', ' ');

            var source = SNPList.LoadValues(File.OpenRead(_snpListFileName), OnProgressChanged);

            // Progress is reset and shown after the values are loaded, before the list is written.
            _dialogService.Progress = 0;
            _dialogService.ShowProgress = true;
            _analysisResult.SNPListManager.CreateOrUpdateSnpList(Path.Combine("snpLists", snpListName).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), source);
        }

		/// <summary>
		/// Imports a .txt, .ps or .tsv file from outside the batch's snpLists folder on a
		/// background task, as a list named after the file. Afterwards it offers to filter the ID
		/// column by the new list unless a filter already uses it.
		/// </summary>
		private void ImportSNPList()
		{
			string fileName;
            var validFileTypes = new[] { ".txt", ".ps", ".tsv" };

            if (_dialogService.ShowSelectFileDialog("Import ProbeSet List", new[] { string.Join(";", new[] { "*.txt", "*.ps", "*.tsv" })}, out fileName))
            {
				var folderPath = Path.GetDirectoryName(fileName);

				if (folderPath != null)
                {
					// Rejects files already in the batch's snpLists folder; the paths are compared
					// as exact, case-sensitive strings.
					if (!string.IsNullOrEmpty(fileName) && folderPath.Equals(Path.Combine(_analysisResult.FilePath, "snpLists")))
                    {
						_dialogService.ShowMessage("Importing from the batch snplist folder is not allowed.", "Import ProbeSet List");
						return;
                    }
                }

                // The extension check ignores case, so '.PS' is accepted.
                if(!(new List<string>(validFileTypes)).Any(s => s.Equals(Path.GetExtension(fileName), StringComparison.InvariantCultureIgnoreCase)))
                {
					_dialogService.ShowMessage($"Invalid file extension. Supported file extensions for ProbeSet list are: {string.Join(", ", validFileTypes)}");
					return;
                }


                // The full path goes to CheckExistingSNPList, which uses only its file name.
                string snpListName = fileName;

                if (string.IsNullOrEmpty(snpListName))
                {
                    _dialogService.ShowMessage("File name (ProbeSet List name) appears to be empty...");
                    return;
                }

                if (!CheckExistingSNPList(snpListName))
				{
					try
					{
						snpListName = Path.Combine("snpLists", Path.GetFileName(fileName)).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
						// ImportList reads this field, and the callback clears it.
						_snpListFileName = fileName;
						_dialogService.Message = "Importing ProbeSet List...";
						_dialogService.ShowProgress = false;
						_dialogService.BeginProcess();
						
						TaskHelper.RunAsync(ImportList,	ex =>
						{
							_snpListFileName = null;

							_dialogService.Message = null;
							_dialogService.EndProcess(true);
							if (ex != null)
							{
								_dialogService.ShowMessage(ex.Message);
								return;
							}

							// If a filter already uses this list, it is reapplied and no prompt is
							// shown.
							if (Table.IsSNPListInUseAsFilter(snpListName))
							{
								Table.UpdateFilterAndSort();
								return;
							}

							// Without an ID column there is nothing to filter by, so the prompt is
							// skipped.
							var idColumn = Table.AllColumns.FirstOrDefault(c => c.ColumnType == ColumnType.ID);
							if (idColumn == null) return;

							if (_dialogService.ShowMessage("ProbeSet List imported successfully. Do you want to filter the table with the imported ProbeSet List?", "Import ProbeSet List", DialogButtons.Yes_No))
							{
								// Clearing first makes the imported list the ID column's only
								// filter.
								idColumn.Filters.Clear();
								idColumn.Filters.Add(new ProbesetFilterVM(_analysisResult, _dialogService, "In ProbeSet List", snpListName));
								Table.UpdateFilterAndSort();
							}
						});
					}
					catch (Exception e)
					{
						_dialogService.ShowMessage(e.Message, "Import ProbeSet List Error");
					}
                }
                else
				{
                    // Reached when the list file exists and the user chose not to replace it; the
                    // message shows the selected file path.
                    _dialogService.ShowMessage($"ProbeSet list '{snpListName}' already exists for batch. Please rename the ProbeSet list file and Import again.", "Import ProbeSet List");
                }
			}
		}

		/// <summary>
		/// Shows the annotation selection. On OK with an annotation file, it loads the checked
		/// columns, reapplies filter and sort, and saves the file and columns as one setting.
		/// </summary>
		private void OnSelectAnnotation()
		{
			if (Table == null) return;
			try
			{
				var view = new AnnotationSelectionView { VM = new AnnotationSelectionVM(_libraryService, _analysisResult, Table, _dialogService) };
				if (_dialogService.ShowDialog("Select Annotations", view, DialogButtons.Ok_Cancel, 410, 500))
				{
					if (string.IsNullOrEmpty(view.VM.CurrentAnnotationFile)) return;

					string[] newColumns = view.VM.Collection.Where(c => c.IsChecked).Select(c => c.Name).ToArray();
					// Eight or more checked columns bring up a memory warning; answering No
					// cancels before anything loads.
					if (newColumns.Length >= 8 && !_dialogService.ShowMessage(string.Format("It might take a lot of memory to load {0} annotation columns. Do you want to continue?", newColumns.Length), "Select Annotations", DialogButtons.Yes_No))
						return;

					_dialogService.Message = "Loading Annotations";

					_dialogService.BeginProcess(false);
					try
					{
						Table.LoadAnnotationColumns(view.VM.CurrentAnnotationFile, newColumns);
						Table.UpdateFilterAndSort();
						// Tab-separated file then columns: file 'a.csv' with columns X and Y gives
						// 'a.csv<TAB>X<TAB>Y'.
						string setting = string.Format("{0}\t{1}", view.VM.CurrentAnnotationFile, string.Join("\t", newColumns));
						_analysisResult.SetSetting("Viewer.SNPSummaryTable.Annotation", setting);
					}
					finally
					{
						// Ends the process even if loading throws; the outer catch then shows the
						// error.
						_dialogService.EndProcess(false);
						_dialogService.Message = null;
					}
				}
			}
			catch (Exception ex)
			{
				_dialogService.ShowMessage(ex.Message);
			}
		}

		/// <summary>
		/// Adds the alternate probeset IDs of a text file (columns probeset_id and the alternate
		/// IDs) to the table, in place of those imported before.
		/// </summary>
		private void ImportAlternateProbesetIds()
		{
			if (Table == null) return;
			if (!_dialogService.ShowSelectFileDialog("Import Alternate ProbeSet IDs", new[] { "*.txt" }, out var fileName) || string.IsNullOrEmpty(fileName))
				return;

			try
			{
				// The reader comes from the container and is given a stream over the chosen file.
				var reader = Bootstrapper.Resolve<IAlternateProbesetIdTextTableReader>();
				reader.Initialize(File.OpenRead(fileName));
				Table.AddOrReplaceColumns(reader, true, StringComparison.OrdinalIgnoreCase);
				// Raised only after the columns were added without an exception.
				AlternateProbesetIdImported?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				_dialogService.ShowMessage(ex.Message, "Import Alternate ProbeSet IDs");
			}
		}

		/// <summary>
		/// Reads the batch's B-allele frequency test results again into the table's columns.
		/// </summary>
		public void ReloadBAlleleFrequencyTestColumn()
		{
			// Does nothing when the table has been disposed or the batch has no BAC test part.
			if (Table == null || !_analysisResult.PartExists("QC\\BAC_test.txt")) return;

			var reader = Bootstrapper.Resolve<IBAlleleFrequencyTestTextTableReader>();
			reader.Initialize(_analysisResult.GetStreamByName("QC\\BAC_test.txt", FileMode.Open, FileAccess.Read));
			Table.AddOrReplaceColumns(reader, false, StringComparison.OrdinalIgnoreCase);
		}

		protected override FrameworkElement CreateView()
		{
			return new SNPSummaryTabView();
		}

		/// <summary>
		/// Disposes and nulls the table before the base disposal, so later handlers see a null
		/// Table.
		/// </summary>
		protected override void OnDispose()
		{
			if (Table != null)
			{
				Table.Dispose();
				Table = null;
			}

			base.OnDispose();
        }


	}
}
