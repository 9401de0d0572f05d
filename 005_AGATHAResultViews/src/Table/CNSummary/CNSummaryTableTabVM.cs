/*
 * Provides the copy-number summary tab. It builds the table, adds two export commands to it,
 * widens the region column to its longest label, and enables selected-region export only while
 * rows are selected. An export first asks for a folder, which must exist, be accessible and hold
 * no files. A full export then copies the matching CNData files. A selected-region export copies
 * the regions summary unchanged and rewrites the region calls file in three passes: comment lines,
 * header lines, then data rows. The passes share one lookahead line. Failures are shown as dialog
 * messages instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_ResultViews.Analysis;
using AGATHA_ResultViews.FormatResults.IgvExport;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.CellBackgroundConverter;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;

using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

using AGATHA_Library;

using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using System.Text.RegularExpressions;

// ReSharper disable LocalizableElement

namespace AGATHA_ResultViews.Table.CNSummary
{
	/// <summary>
	/// Tab view model that owns a CNSummaryTableVM and adds its own export commands to that table's
	/// ExportCommands.
	/// </summary>
	public class CNSummaryTableTabVM : TabVM
	{
		private readonly AnalysisResultVM _analysisVM;
		private readonly ISampleTableVM _samplesTableVM;
		/// <summary>
		/// Source of DirectoryPath and the candidate-file lookups used by the export.
		/// </summary>
		private readonly IAnalysisResult _analysisResult;
		private readonly IDialogService _dialogService;
		private readonly IConfigurationService _configurationService;
		private readonly ILoggingService _logger;
		private readonly IDirectoryService _directoryService;
		private readonly IFileService	_fileService;
		/// <summary>
		/// Created in the constructor and set to null on dispose; ExportCnDataFolder returns at
		/// once when it is null.
		/// </summary>
		public CNSummaryTableVM Table { get; private set; }

		public ICommand ShowMegaRegionCommand { get; set; }

		/// <summary>
		/// Default caption; the setter goes through SetField so bindings are notified.
		/// </summary>
		private string _showMegaRegionText = "Show Mega Region CN Plot";
		public string ShowMegaRegionText
		{
			get => this._showMegaRegionText;
			set => this.SetField(ref this._showMegaRegionText, value, nameof(ShowMegaRegionText));
		}

		public CNSummaryTableTabVM(AnalysisResultVM analysisVM, IAnalysisResult analysisResult,
			IDialogService dialogService, IConfigurationService configurationService, ILoggingService logger,
			IDirectoryService  directoryService, IFileService fileService,
			ISampleTableVM samplesTableVM) : base("CN Summary Table")
		{
			this._analysisVM = analysisVM;
			this._analysisResult = analysisResult;
			this._dialogService = dialogService;
			this._configurationService = configurationService;
			this._logger = logger;
			this._directoryService = directoryService;
			this._fileService = fileService;
			this._samplesTableVM = samplesTableVM;
			// The table must exist here, because the export commands below are added to its
			// ExportCommands list.
			this.Table = new CNSummaryTableVM(analysisResult, dialogService, configurationService);

			// Enabled from the start; TableSelectionChanged then keeps IsEnabled in step with the
			// selection count.
			this.ExportSelectedRegionsCommand = new NamedGenericCommand("Selected Regions", () => this.ExportCnDataFolder(true))
			{
				IsEnabled = true
			};
			this.Table.ExportCommands.Add(this.ExportSelectedRegionsCommand);

			this.ExportCNDataCommand = new NamedGenericCommand("Copy Number Data", () => this.ExportCnDataFolder(false))
			{
				IsEnabled = true
			};
			this.Table.ExportCommands.Add(this.ExportCNDataCommand);

			// The selection handler and the width pass come after Initialize; the width pass skips
			// its work when AllColumns or Collection is null or empty.
			this.Table.Initialize(false);
			this.Table.Collection.SelectionChanged += this.TableSelectionChanged;
			this.AdjustFirstColumnWidthByMaxContentLength();
        }

        /// <summary>
        /// Resets the CN_Region column to its default width, then measures each row's label at em
        /// size 12 in Segoe UI and takes the widest plus 8 padding. Example: a widest label of 92.5
        /// gives 100.5 on the column and (int)100.5 = 100 in every saved view.
        /// </summary>
        private void AdjustFirstColumnWidthByMaxContentLength()
        {
            if (Table.AllColumns != null && Table.AllColumns.Count > 0)
            {
                // Single throws unless exactly one column has the key CN_Region in any letter
                // case, and this runs from the constructor.
                ColumnVM idColumn = Table.AllColumns.Single(column =>
                        string.Equals("CN_Region", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase));
                // Resetting first means the default width stays when there are no rows to measure.
                idColumn.ColumnWidth = idColumn.DefaultWidth;

                if (Table.Collection != null && Table.Collection.Any())
                {
                    IValueRetriever<string> valueRetriever = idColumn.GetStringValueRetriever();
                    CultureInfo culture = CultureInfo.CurrentUICulture;
                    Typeface typeFace = new Typeface(new FontFamily("Segoe UI"),
                                                   FontStyles.Normal,
                                                   FontWeights.Normal,
                                                   FontStretches.Normal);

                    double maxContentWidth = Table.Collection.Select(row =>
                        {
                            // A row whose value cannot be read adds an empty label, which measures
                            // 0 and never wins the Max.
                            if (valueRetriever.TryGetValue(row, out string id))
                                return id;

                            return string.Empty;
                        })
                        .Select(label =>
                        {
                            FormattedText formattedText = new FormattedText(label,
                                                         culture,
                                                         FlowDirection.LeftToRight,
                                                         typeFace,
                                                         12,
                                                         Brushes.Black,
                                                         null,
                                                         TextFormattingMode.Display,
                                                         GetPixelsPerDip());
                            return formattedText.Width;
                        })
                        .Max() + 8;


                    idColumn.ColumnWidth = maxContentWidth;
                    // Views store an int, so the fraction is truncated rather than rounded.
                    UpdateAllViewsWithNewDefaultWidth(idColumn, (int)maxContentWidth);
                }
            }
        }

        /// <summary>
        /// Pixels per device-independent unit of the main window, 1 when there is none.
        /// </summary>
        private static double GetPixelsPerDip()
        {
            return Application.Current?.MainWindow?.GetPixelsPerDip() ?? 1d;
        }

        /// <summary>
        /// Gives each saved view's setting for this column the new width. Views without that column
        /// are skipped. SingleOrDefault throws if a view holds two settings with the same key.
        /// </summary>
        private void UpdateAllViewsWithNewDefaultWidth(ColumnVM idColumn, int maxContentWidth)
        {
            foreach (TableViewSettingVM view in Table.ViewSettings)
            {
                ColumnSetting  columnSetting = view.ColumnSettings.SingleOrDefault(cs=>cs.ColumnKey == idColumn.ColumnKey);
                if (columnSetting != null)
                    columnSetting.ColumnWidth = maxContentWidth;
            }
        }


        private void TableSelectionChanged(object sender, EventArgs e)
        {
            // Re-evaluated on every selection change, so the command turns off as soon as the last
            // row is deselected.
            this.ExportSelectedRegionsCommand.IsEnabled = this.Table.Collection.SelectionCount > 0;
        }

        protected override FrameworkElement CreateView()
		{
			return Bootstrapper.Resolve<CNSummaryTableTabView>();
		}

		/// <summary>
		/// The handler is removed before the table is disposed so it does not stay attached. Table
		/// is then set to null so later export calls stop at the null check.
		/// </summary>
		protected override void OnDispose()
		{
			if (this.Table != null)
			{
				if (this.Table.Collection != null)
					this.Table.Collection.SelectionChanged -= this.TableSelectionChanged;

				this.Table.Dispose();
				this.Table = null;
			}

            base.OnDispose();
		}

		public NamedGenericCommand ExportCNDataCommand { get; }

		public NamedGenericCommand ExportSelectedRegionsCommand { get; }
        
        /// <summary>
        /// Exports to a user-chosen empty folder: all CNData files when selectedRegions is false,
        /// otherwise a calls file filtered to the selected regions. Every error ends in a message
        /// box.
        /// </summary>
        private void ExportCnDataFolder(bool selectedRegions)
        {
            if (this.Table == null) return;

            try
            {
                // Check to see if there is at least one row selected
                // ReSharper disable once PossibleNullReferenceException
                var selectedCount = this.Table?.Collection.SelectionCount;
                // Only the selected-regions mode needs a selection; with a null count the
                // comparison is false and the export goes on.
                if (selectedRegions && selectedCount <= 0)
                {
                    _dialogService.ShowMessage("There are no selected regions. CN summary information for selected samples could not be exported.",
                        "Export Selected regions", DialogButtons.OK);
                    return;
                }

                string folderPath = null;
                string title = selectedRegions ? "Export Selected Regions" : "Export Copy Number Data";
                // Cancelling the folder dialog ends the export with nothing written.
                if (!this._dialogService.ShowSelectFolderDialog(title, out folderPath))
                    return;

                try
                {
                    // Listing the folder turns access errors into a message; execution still
                    // continues to the existence and access check below.
                    _directoryService.GetFiles(folderPath).ToList();
                }
                catch (Exception ex)
                {
                    this._dialogService.ShowMessage($"{ex.Message}", "Export failed", DialogButtons.OK);
                }


                // A missing or inaccessible folder ends the export without a further message.
                if (!_directoryService.Exists(folderPath) || !GlobalConfiguration.CanAccessFolder(folderPath))
                    return;

                string ekdCNDataFolderPath = Path.Combine(_analysisResult.DirectoryPath, "CNData");
                
                // Any existing file blocks the export, so nothing already in the folder is
                // overwritten or mixed into the output.
                if (_directoryService.GetFiles(folderPath).Length>0)
                {
                    _dialogService.ShowMessage($"'{folderPath}' is not empty. Please choose an empty directory.", "Destination File Exists", DialogButtons.OK);
                    return;
                }

                // These two names take the first of AxiomCN or AxiomCNVMix that exists; they name
                // the output files.
                string inputRegionsFileName = Path.GetFileName(_analysisResult.FirstPartThatExists(new[] {@"CNData\AxiomCN.cnregions.summary.txt",
		                                                                                         @"CNData\AxiomCNVMix.cnregions.summary.txt" }));
				// Only the file name is kept; the output file takes the same name as whichever
				// candidate was found.
				string inputCalledRegionsFileName = Path.GetFileName(_analysisResult.FirstPartThatExists(new[] { @"CNData\AxiomCN.cnregioncalls.txt",
		                                                              @"CNData\AxiomCNVMix.cnregioncalls.txt" }));

                // Full export: every CNData file whose name contains either prefix is copied, then
                // the folder is opened and the method returns, so no filtering runs.
                if (selectedRegions == false)
                {
                    //just copy all files
                    foreach (string filePath in _directoryService.EnumerateFiles(ekdCNDataFolderPath))
                    {
                        string filename = Path.GetFileName(filePath);
                        if (!string.IsNullOrEmpty(filename))
                        {
                            if (filename.Contains("AxiomCN.") ||
                                filename.Contains("AxiomCNVMix."))
                            {
                                // Deleting first means Copy never meets an existing target of the
                                // same name.
                                _fileService.Delete(Path.Combine(folderPath, filename));
                                _fileService.Copy(filePath, Path.Combine(folderPath, filename));
                            }
                        }
                    }

                    ResourcesUtils.OpenFolderInExplorer(folderPath);
                    return;
                }

                // Create new cn data now
                string inCalledRegionsPath = _analysisResult.FirstFilenameThatExists(new[] { @"CNData\AxiomCN.cnregioncalls.txt",
                                                 @"CNData\AxiomCNVMix.cnregioncalls.txt" });
                // The filtered export needs both input files; if either is missing, a message is
                // shown and nothing more is written.
                if (_fileService.Exists(inCalledRegionsPath) == false)
                {
                    _dialogService.ShowMessage("'CNData\\AxiomCN.cnregioncalls.txt' and 'CNData\\AxiomCNVMix.cnregioncalls.txt' files do not exist. " +
                                               "CN summary information for selected samples could not be exported.",
                        "File not found", DialogButtons.OK);
                    return;
                }
                string inRegionsPath = _analysisResult.FirstFilenameThatExists(new[] { @"CNData\AxiomCN.cnregions.summary.txt",
                                           @"CNData\AxiomCNVMix.cnregions.summary.txt" });
                if (_fileService.Exists(inRegionsPath) == false)
                {
                    _dialogService.ShowMessage("'CNData\\AxiomCN.cnregions.summary.txt' and 'CNData\\AxiomCNVMix.cnregions.summary.txt' files do not exist. " +
                                               "CN summary information for selected samples could not be exported.",
                        "File not found", DialogButtons.OK);
                    return;
                }
                string outCalledRegionsPath = Path.Combine(folderPath, inputCalledRegionsFileName);
                string outRegionsPath = Path.Combine(folderPath, inputRegionsFileName);
                // The regions summary is copied whole; only the calls file is filtered by
                // selection.
                _fileService.Copy(inRegionsPath, outRegionsPath);

                //List of all selected rows
                var selectedRows = Table.Collection.SelectedRows.Select(row => row.ID).ToList();

                //List of all unselected rows
                var unSelectedRows = Table.FullCollection.Select(row => row.ID).Except(selectedRows).ToList();

                // Rows are dropped only when their ID matches an unselected row of the full table,
                // ignoring case. IDs that the table does not know are kept.
                using (StreamReader inCalledRegionsReader = new StreamReader(inCalledRegionsPath))
                {
                    using (StreamWriter outRegionsWriter = this._fileService.GetStreamWriter(outCalledRegionsPath))
                    {
                        //Last read comment line from input file (null after its dealt with)
                        string commentLine = null;

                        //copy and skip commented lines
                        int idColumnIndex = 0;
                        // Matches lines such as "#%region-info-12=..." but not
                        // "#%region-info-order=", which is handled on its own to find where the ID
                        // sits.
                        Regex regionInfoIdRegex = new Regex("^" + Regex.Escape("#%region-info-") + "[0-9]+=", RegexOptions.IgnoreCase);

                        // First pass: copy comment lines. The first non-comment line read stays in
                        // commentLine so the header pass can use it.
                        while (inCalledRegionsReader.EndOfStream == false)
                        {
                            if (string.IsNullOrEmpty(commentLine))
                                commentLine = inCalledRegionsReader.ReadLine();

                            // Breaking here keeps the line just read, so the next pass starts from
                            // it instead of losing it.
                            if (!LineIsCommented(commentLine))
                                break;

                            // look for the "ID" item
                            if (commentLine.StartsWith("#%region-info-order="))
                                idColumnIndex = GetItemIndex(ParseRegionInfoLine(commentLine), "ID");
                            else if (regionInfoIdRegex.IsMatch(commentLine))
                            {
                                // idColumnIndex stays 0 if no order line came first, and becomes
                                // -1 if the order line has no ID item. In that case GetItemSafe
                                // returns null and the line is dropped. Example: after
                                // "#%region-info-order=ID:chr", the ID is the first
                                // colon-separated item.
                                string regionInfoValue = GetItemSafe(ParseRegionInfoLine(commentLine), idColumnIndex);
                                // If id is not selected, skip it.
                                if (string.IsNullOrWhiteSpace(commentLine) ||
                                    string.IsNullOrWhiteSpace(regionInfoValue) ||
                                    unSelectedRows.Any(unSelectedRegion => regionInfoValue.Equals(unSelectedRegion, StringComparison.OrdinalIgnoreCase)))
                                {
                                    // A region-info line for an unselected or blank ID is dropped;
                                    // commentLine is cleared so the next loop reads a fresh line.
                                    commentLine = null;
                                    continue;
                                }
                            }

                            // Comment lines other than region-info entries are copied unchanged.
                            outRegionsWriter.WriteLine(commentLine);
                            commentLine = null;
                        }

                        //Second, copy the header lines
                        int regionColumnIndex = -1;
                        // Second pass: lines starting with cel_files or CN_Region are headers. The
                        // first other line stays pending for the data pass.
                        while (inCalledRegionsReader.EndOfStream == false)
                        {
                            if (string.IsNullOrEmpty(commentLine))
                                commentLine = inCalledRegionsReader.ReadLine();
                            // look for the "CN_Region" column
                            if (!LineIsHeader(commentLine))
                                break;

                            // Set again for each header line, so the last header decides the
                            // column; -1 when it has no CN_Region item.
                            regionColumnIndex = GetItemIndex(commentLine.Split('\t'), "CN_Region");

                            // LineIsHeader already rules out blank lines, so this test always
                            // passes here.
                            if (!string.IsNullOrEmpty(commentLine))
                            {
                                outRegionsWriter.WriteLine(commentLine);
                                commentLine = null;
                            }
                        }

                        //Finally, just write out the selected rows
                        while (!inCalledRegionsReader.EndOfStream || !string.IsNullOrEmpty(commentLine))
                        {
                            // The data loop also runs when the stream has ended but a line from
                            // the header pass is still pending.
                            if (string.IsNullOrEmpty(commentLine))
                                commentLine = inCalledRegionsReader.ReadLine();

                            // A regionColumnIndex of -1 gives a null region. Without a CN_Region
                            // header every data row is therefore dropped.
                            string region = GetItemSafe(commentLine.Split('\t'), regionColumnIndex);
                            // ReSharper disable once PossibleNullReferenceException
                            // If region is not selected, skip it.
                            if (string.IsNullOrWhiteSpace(commentLine) ||
                                string.IsNullOrWhiteSpace(region) ||
                                unSelectedRows.Any(unSelectedRegion => region.Equals(unSelectedRegion, StringComparison.OrdinalIgnoreCase)))
                            {
                                // Blank rows, rows with no region value and rows of unselected
                                // regions are skipped.
                                commentLine = null;
                                continue;
                            }

                            outRegionsWriter.WriteLine(commentLine);
                            commentLine = null;
                        }
                    } // using (StreamWriter outRegionsWriter...
                }

                // Reached only after both files are written and the streams are closed.
                ResourcesUtils.OpenFolderInExplorer(folderPath);
            }
            catch (Exception ex)
            {
                // Shows the exception message with a null title.
                this._dialogService.ShowMessage($"{ex.Message}", null, DialogButtons.OK, false);
            }
        }

        #region Private methods

        /// <summary>
        /// Returns null for a null array or for an index out of range, including -1.
        /// </summary>
        static string GetItemSafe(string[] items, int index)
        {
            if (items != null && index >= 0 && index < items.Length)
                return items[index];

            return null;
        }

        /// <summary>
        /// Returns the position of the first case-insensitive match, or -1 when the array or item
        /// is null or nothing matches.
        /// </summary>
        static int GetItemIndex(string[] items, string item)
        {
            if (items != null && item != null)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (item.Equals(items[i], StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Splits the second '='-separated piece on ':' and returns an empty array when there is no
        /// such piece.
        /// </summary>
        static string[] ParseRegionInfoLine(string line)
        {
            var split = Utils.SplitString(line, '=');
            if (split.Length <= 1)
                return new string[0];

            return split[1].Split(':');
        }

        /// <summary>
        /// Leading whitespace is ignored; blank or null lines never count as comments.
        /// </summary>
        static bool LineIsCommented(string line)
        {
            return !string.IsNullOrWhiteSpace(line) && line.TrimStart().StartsWith("#");
        }

        /// <summary>
        /// Prefixes are compared case-sensitively after trimming leading whitespace.
        /// </summary>
        static bool LineIsHeader(string line)
        {
            return !string.IsNullOrWhiteSpace(line) &&
                   (line.TrimStart().StartsWith("cel_files") || line.TrimStart().StartsWith("CN_Region"));
        }

		/// <summary>
		/// Shows an IGV export dialog at 775 by 335. After OK, it runs that view model's Export in
		/// the background while the dialog service shows progress.
		/// </summary>
		private void OnExportIGV()
		{
			IgvExportVm exportVm = new IgvExportVm(this._dialogService, this._configurationService, this._analysisResult, this._logger, this._samplesTableVM);
			IgvExportView exportView = new IgvExportView { DataContext = exportVm };
			bool exportConfirmed = this._dialogService.ShowDialog("Export Igv", exportView, DialogButtons.OK_Cancel, 775, 335);
			if (!exportConfirmed) return;

			// The view model is read back from the view's DataContext, and a message is shown if
			// it is no longer an IgvExportVm.
			IgvExportVm vm = exportView.DataContext as IgvExportVm;
			if (vm == null)
			{
				this._dialogService.ShowMessage("Internal error...", "Export Igv", DialogButtons.OK);
				return;
			}

			// The busy state and progress bar are set before the background task starts, so the
			// callback can always clear them.
			this._dialogService.BeginProcess(true);
			this._dialogService.Progress = 0;
			this._dialogService.ShowProgress = true;

			TaskHelper.RunAsync(() => vm.Export(),
				ex =>
				{
					// Runs on success and on failure alike: progress is closed first, and a
					// message appears only when an exception came back.
					this._dialogService.Progress = 1;
					this._dialogService.ShowProgress = false;
					this._dialogService.EndProcess(false);

					if (ex == null)
					{
						return;
					}
					this._dialogService.ShowMessage($"An error occurred while exporting Igv:\n{ex.Message}");
				});
		}

		#endregion
	}
}
