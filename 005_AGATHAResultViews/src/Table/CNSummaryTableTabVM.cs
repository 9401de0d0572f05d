/*
 * A WPF tab view model wraps a copy-number region summary table and exports its data to a folder,
 * and two small adapters follow it. The constructor builds the table view model, attaches two
 * export commands to it, subscribes to selection changes and widens the region ID column to fit
 * its longest label. Exporting copies files from the analysis result's CNData folder into an empty
 * folder the user picks. A full export copies the files as they are, while a selected-regions
 * export copies the summary file and rewrites the region-calls file without the rows and
 * region-info metadata of unselected regions. The adapters are a case-insensitive membership test
 * and an enumerator that exposes a sample table's rows as table reader rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AGATHA_Library;
using AGATHA_ResultViews.FormatResults.IgvExport;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Tab for the CN summary table. Table stays non-null from construction until OnDispose, and
    /// ExportCNDataFolder returns at once once it is null.
    /// </summary>
    public class CNSummaryTableTabVM : TabVM
    {
        private readonly AnalysisResultVM _analysisVM;
        private readonly SampleTableVM _samplesTableVM;
        public CNSummaryTableVM Table { get; private set; }
        private string _showMegaRegionText = @"Show Mega Region CN Plot";
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private readonly IConfigurationService _configurationService;
        private readonly ILoggingService _logger;

        public ICommand ShowMegaRegionCommand { get; set; }

        public string ShowMegaRegionText
        {
            get => _showMegaRegionText;
            set => SetField(ref _showMegaRegionText, value, "ShowMegaRegionText");
        }


        /// <summary>
        /// Order matters here: both export commands are added to Table.ExportCommands before
        /// Table.Initialize runs. The column width step runs last because it reads Table.AllColumns
        /// and Table.Collection.
        /// </summary>
        public CNSummaryTableTabVM(AnalysisResultVM analysisVM, IAnalysisResult analysisResult, IDialogService dialogService,
                                   IConfigurationService configurationService, ILoggingService logger, SampleTableVM samplesTableVM)
            : base("CN Summary Table")
        {
            _analysisVM = analysisVM;
            _analysisResult = analysisResult;
            _dialogService = dialogService;
            _configurationService = configurationService;
            _logger = logger;
            _samplesTableVM = samplesTableVM;

            Table = new CNSummaryTableVM(analysisResult, dialogService, configurationService);

            // Starts enabled even with nothing selected. Only TableSelectionChanged switches it
            // off, and ExportCNDataFolder still shows a message when it runs with no selection.
            ExportSelectedRegionsCommand = new NamedGenericCommand("Selected Regions", () => ExportCNDataFolder(true))
            {
                IsEnabled = true
            };

            Table.ExportCommands.Add(ExportSelectedRegionsCommand);

            ExportCNDataCommand = new NamedGenericCommand("Copy Number Data", () => ExportCNDataFolder(false))
            {
                IsEnabled = true
            };

            Table.ExportCommands.Add(ExportCNDataCommand);

            Table.Initialize();

            Table.Collection.SelectionChanged += TableSelectionChanged;

            AdjustFirstColumnWidthByMaxContentLength();
        }

        /// <summary>
        /// Sizes the CN_Region column to its widest rendered value in 12 pt Segoe UI, then copies
        /// that width into every saved view setting for the column.
        /// </summary>
        private void AdjustFirstColumnWidthByMaxContentLength()
        {
            if (Table.AllColumns != null && Table.AllColumns.Count > 0)
            {
                // Single throws unless exactly one column has the key CN_Region, compared
                // case-insensitively.
                var idColumn = Table.AllColumns.Single(column => string.Equals(@"CN_Region", column.ColumnKey, StringComparison.InvariantCultureIgnoreCase));

                // Resetting to the default first means an empty collection leaves the column at
                // its default width instead of an earlier measured one.
                idColumn.ColumnWidth = idColumn.DefaultWidth;

                if (Table.Collection != null && Table.Collection.Any())
                {
                    var valueRetriever = idColumn.GetStringValueRetriever();

                    var culture = CultureInfo.CurrentUICulture;
                    var typeFace = new Typeface(new FontFamily(@"Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                    // Rows whose value cannot be retrieved are measured as an empty string. If the
                    // widest label measures 96.4 px, the column gets 104.4 and the views get 104,
                    // because the int cast truncates.
                    var maxContentWidth = 
                        Table.Collection.Select(row => valueRetriever.TryGetValue(row, out var value) ? value : string.Empty)
                                        .Select(label =>
                                        {
                                            var originalText = new FormattedText(label,
                                                                                 culture,
                                                                                 FlowDirection.LeftToRight,
                                                                                 typeFace,
                                                                                 12.0,
                                                                                 Brushes.Black,
                                                                                 null,
                                                                                 TextFormattingMode.Display);

                                            return originalText.Width;
                                        }).Max() + 8;

                    idColumn.ColumnWidth = maxContentWidth;

                    UpdateAllViewsWithNewDefaultWidth(idColumn, (int)maxContentWidth);
                }
            }
        }

        /// <summary>
        /// Each saved view that has a setting for the ID column gets the new width, and views
        /// without one are left alone. SingleOrDefault throws if a view holds two settings with the
        /// same key.
        /// </summary>
        private void UpdateAllViewsWithNewDefaultWidth(ColumnVM idColumn, int maxContentWidth)
        {
            foreach (var viewSetting in Table.ViewSettings)
            {
                var columnSettingForIdColumn = viewSetting.ColumnSettings.SingleOrDefault(cs => cs.ColumnKey == idColumn.ColumnKey);

                if (columnSettingForIdColumn != null)
                {
                    columnSettingForIdColumn.ColumnWidth = maxContentWidth;
                }
            }
        }

        /// <summary>
        /// Keeps the selected-regions command enabled only while at least one row is selected.
        /// </summary>
        private void TableSelectionChanged(object sender, EventArgs e)
        {
            ((GenericCommand) ExportSelectedRegionsCommand).IsEnabled = Table.Collection.SelectionCount > 0;
        }

        protected override FrameworkElement CreateView() => new CNSummaryTableTabView();


        /// <summary>
        /// The handler is removed before the table is disposed so that disposal cannot reach back
        /// into this tab. Table is then cleared, which makes later export calls no-ops.
        /// </summary>
        protected override void OnDispose()
        {
            if (Table != null)
            {
                Table.Collection.SelectionChanged -= TableSelectionChanged;
                Table.Dispose();
                Table = null;
            }

            base.OnDispose();
        }

        public NamedGenericCommand ExportCNDataCommand { get; }
        public NamedGenericCommand ExportSelectedRegionsCommand { get; }

        /// <summary>
        /// selectedRegions picks the mode: false copies every CN file, true filters the
        /// region-calls file down to the selected regions.
        /// </summary>
        private void ExportCNDataFolder(bool selectedRegions)
        {
            if (Table == null) return;

            try
            {
                var selectCount = Table?.Collection.SelectionCount;

                if (selectedRegions)
                {
                    if (selectCount <= 0)
                    {
                        _dialogService.ShowMessage(
                            @"There are no selected regions. CN summary information for selected samples could not be exported.", 
                            @"Export Selected regions", DialogButtons.OK, true);
                        return;
                    }
                }

                var targetParentFolderPath = (string)null;
                var dialogTitle = selectedRegions ? @"Export Selected Regions" : @"Export Copy Number Data";

                if (!_dialogService.ShowSelectFolderDialog(dialogTitle, out targetParentFolderPath))
                {
                    return;
                }
                
                try
                {
                    // The listing is thrown away. It only surfaces a folder access error as a
                    // message, and execution then goes on to the existence and access check below.
                    var unused = Directory.GetFiles(targetParentFolderPath).ToList();
                }
                catch (Exception exception)
                {
                    _dialogService.ShowMessage(exception.Message, @"Export failed", DialogButtons.OK, true);
                }

                // Returns without any message if the folder is missing or CanAccessFolder rejects
                // it.
                if (!Directory.Exists(targetParentFolderPath) || !GlobalConfiguration.CanAccessFolder(targetParentFolderPath))
                {
                    return;
                }

                var sourceParentFolderPath = Path.Combine(_analysisResult.DirectoryPath, @"CNData");

                // Only files count, because Directory.GetFiles ignores subfolders, so a folder
                // that holds nothing but subfolders is accepted.
                if (Directory.GetFiles(targetParentFolderPath).Length > 0)
                {
                    _dialogService.ShowMessage(string.Format(@"'{0}' is not empty. Please choose an empty directory.", targetParentFolderPath), @"Destination File Exists", DialogButtons.OK, true);
                    return;
                }

                // Each array lists two alternative relative paths for the same kind of file. The
                // target file names come from whichever variant the analysis result reports.
                var allCNRegionCallsFilenames = new[] { @"CNData\AxiomCN.cnregioncalls.txt", @"CNData\AxiomCNVMix.cnregioncalls.txt" };
                var txtSummaryFilenames = new[] { @"CNData\AxiomCN.cnregions.summary.txt", @"CNData\AxiomCNVMix.cnregions.summary.txt" };
                var summaryAmpFilePath = _analysisResult.FirstPartThatExists(txtSummaryFilenames);
                var summaryCnrCallsPath = _analysisResult.FirstPartThatExists(allCNRegionCallsFilenames);
                var summaryCnrCallsFilename = Path.GetFileName(summaryCnrCallsPath);
                var txtFilename = Path.GetFileName(summaryAmpFilePath);

                // Filtering works by exclusion: unSelectedRegionIds is every table ID minus the
                // selected ones, so a region in the file that is missing from FullCollection is
                // kept. Except also drops duplicate IDs.
                var allRegionIds = Table.FullCollection.Select(r => r.ID).ToList();
                var selectedRegionIds = Table.Collection.SelectedRows.Select(r => r.ID).ToList();
                var unSelectedRegionIds = allRegionIds.Except(selectedRegionIds).ToList();

                if (!selectedRegions)
                {
                    // Copies each CNData file whose name contains "AxiomCN." or "AxiomCNVMix.".
                    // "AxiomCNVMix." does not contain "AxiomCN.", so both name lists need their
                    // own test. File.Delete does not throw when the target is absent.
                    foreach (var sourceNextFilePath in Directory.EnumerateFiles(sourceParentFolderPath))
                    {
                        var nextTargetFilename = Path.GetFileName(sourceNextFilePath);

                        if (!string.IsNullOrEmpty(nextTargetFilename) && (nextTargetFilename.Contains(@"AxiomCN.")
                                                                          || nextTargetFilename.Contains(@"AxiomCNVMix.")))
                        {
                            File.Delete(Path.Combine(targetParentFolderPath, nextTargetFilename));
                            File.Copy(sourceNextFilePath, Path.Combine(targetParentFolderPath, nextTargetFilename));
                        }
                    }
                }
                else
                {
                    // write cnr calls of the selected regions

                    var sourceCnrCallsFilePath = _analysisResult.FirstFilenameThatExists(allCNRegionCallsFilenames);

                    // Both candidate region-calls files are named in the message because neither
                    // could be found.
                    if (!File.Exists(sourceCnrCallsFilePath))
                    {
                        _dialogService.ShowMessage(
                            string.Format(@"'{0}' and '{1}'", allCNRegionCallsFilenames[0], allCNRegionCallsFilenames[1]) +
                            @" files do not exist. CN summary information for selected samples could not be exported.", @"File not found", DialogButtons.OK, true);
                        return;
                    }

                    if (!File.Exists(_analysisResult.FirstFilenameThatExists(txtSummaryFilenames)))
                    {
                        _dialogService.ShowMessage(
                            string.Format(@"'{0}' and '{1}' files do not exist.", txtSummaryFilenames[0], txtSummaryFilenames[1])
                            + @" CN summary information for selected samples could not be exported.", @"File not found", DialogButtons.OK, true);
                        return;
                    }

                    var targetCnrCallsFilePath = Path.Combine(targetParentFolderPath, summaryCnrCallsFilename);
                    var targetAmpFilePath = Path.Combine(targetParentFolderPath, txtFilename);

                    // The summary file is copied whole and is not filtered.
                    File.Copy(_analysisResult.FirstFilenameThatExists(txtSummaryFilenames), targetAmpFilePath);

                    const string regionInfoPrefix = @"#%region-info-";

                    // Matches numbered metadata lines such as "#%region-info-7="
                    // case-insensitively. The "#%region-info-order=" line does not match, because
                    // the digits are required.
                    var metadataRgx = new Regex($@"^{Regex.Escape(regionInfoPrefix)}[0-9]+=", RegexOptions.IgnoreCase);

                    var cnrIdHeaders = @"CN_Region";

                    var summaryIdHeaders = @"ID";

                    using (var inputFileReader = new StreamReader(sourceCnrCallsFilePath))
                    {
                        using (var stream = File.Create(targetCnrCallsFilePath))
                        {
                            using (var writer = new StreamWriter(stream))
                            {

                                // idIndex defaults to 0 when no order line appears. cnIdIndex
                                // stays -1 if no header names CN_Region, and then GetItemSafe
                                // returns null and every data row is dropped.
                                var idIndex = 0;
                                var cnIdIndex = -1; 

                                string nextLine = null;

                                // First pass over the leading comment lines. The first line that
                                // is not a comment is kept in nextLine for the header pass. For
                                // example, "#%region-info-order=ID:Chr" gives idIndex 0, and then
                                // "#%region-info-7=R12:chr1" resolves to region R12 and is skipped
                                // if R12 is unselected.
                                while (!inputFileReader.EndOfStream)
                                {
                                    nextLine = inputFileReader.ReadLine();

                                    if (!LineIsCommented(nextLine))
                                    {
                                        break;
                                    }

                                    if (nextLine.StartsWith(regionInfoPrefix + "order="))
                                    {
                                        idIndex = GetItemIndex(ParseRegionInfoLine(nextLine), summaryIdHeaders);
                                    }
                                    else if (metadataRgx.IsMatch(nextLine))
                                    {
                                        // A metadata line whose region field is missing or blank
                                        // is dropped as well.
                                        var region = GetItemSafe(ParseRegionInfoLine(nextLine), idIndex);

                                        if (string.IsNullOrWhiteSpace(nextLine) || string.IsNullOrWhiteSpace(region) || unSelectedRegionIds.Any(unSelectedRegion =>
                                                region.Equals(unSelectedRegion, StringComparison.OrdinalIgnoreCase)))
                                        {
                                            nextLine = null;
                                            continue;
                                        }
                                    }
                                    
                                    writer.WriteLine(nextLine);
                                    nextLine = null;
                                }

                                // Second pass: copies header lines that start with cel_files or
                                // CN_Region. Each one overwrites cnIdIndex, so the last header
                                // line decides which column holds the region ID.
                                while (!string.IsNullOrEmpty(nextLine) || !inputFileReader.EndOfStream)
                                {
                                    if (string.IsNullOrEmpty(nextLine))
                                    {
                                        nextLine = inputFileReader.ReadLine();
                                    }

                                    if (!LineIsHeader(nextLine))
                                    {
                                        break;
                                    }

                                    cnIdIndex = GetItemIndex(nextLine.Split('\t'), cnrIdHeaders);

                                    if (!string.IsNullOrEmpty(nextLine))
                                    {
                                        writer.WriteLine(nextLine);
                                        nextLine = null;
                                    }
                                }

                                // Third pass over the data rows: blank lines, rows with no region
                                // value and rows whose region is unselected (compared
                                // case-insensitively) are dropped, and all others are written as
                                // they are.
                                while (!string.IsNullOrEmpty(nextLine) || !inputFileReader.EndOfStream)
                                {
                                    if (string.IsNullOrEmpty(nextLine))
                                    {
                                        nextLine = inputFileReader.ReadLine();
                                    }

                                    var region = GetItemSafe(nextLine.Split('\t'), cnIdIndex);

                                    if (string.IsNullOrWhiteSpace(nextLine) || string.IsNullOrWhiteSpace(region) || unSelectedRegionIds.Any(unSelectedRegion =>
                                            region.Equals(unSelectedRegion, StringComparison.OrdinalIgnoreCase)))
                                    {
                                        nextLine = null;
                                    }
                                    else
                                    {
                                        writer.WriteLine(nextLine);
                                        nextLine = null;
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs after both kinds of export to show the destination folder.
                ResourcesUtils.OpenFolderInExplorer(targetParentFolderPath);
            }
            catch (Exception exception)
            {
                // Any failure ends up here as a bare message. Files already copied or partly
                // written to the target folder are left where they are.
                _dialogService.ShowMessage(exception.Message);
            }
        }        

        /// <summary>
        /// Returns null for a null array or an out-of-range index, including -1, instead of
        /// throwing.
        /// </summary>
        private static string GetItemSafe(string[] items, int index) => items != null && index >= 0 && index < items.Length ? items[index] : null;

        /// <summary>
        /// Gives the position of the first case-insensitive match, or -1 when either argument is
        /// null or there is no match.
        /// </summary>
        private static int GetItemIndex(string[] items, string item)
        {
            if (items != null && item != null)
            {
                for (var i = 0; i < items.Length; i++)
                {
                    if (item.Equals(items[i], StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Takes the second field of the '=' split and splits it on ':'. Without a second field the
        /// result is empty, so GetItemIndex then gives -1 and GetItemSafe gives null.
        /// </summary>
        private static string[] ParseRegionInfoLine(string line)
        {
            var fields = Utils.SplitString(line, '=');
            return fields.Length > 1 ? fields[1].Split(':') : new string[0];
        }

        /// <summary>
        /// Leading whitespace is ignored, and blank lines never count as comments.
        /// </summary>
        private static bool LineIsCommented(string line) => !string.IsNullOrWhiteSpace(line) && line.TrimStart().StartsWith("#");

        private static bool LineIsHeader(string line) => !string.IsNullOrWhiteSpace(line)
                                                         && ((line.TrimStart().StartsWith("cel_files"))
                                                             || (line.TrimStart().StartsWith("CN_Region")));

        /// <summary>
        /// Shows an IGV export dialog of 775 by 335. When the user confirms, the dialog's view
        /// model runs Export in the background with the progress display reset to 0. The callback
        /// resets the progress state and shows any error.
        /// </summary>
        private void OnExportIGV()
        {
            var view = new IgvExportView();
            var viewModel = new IgvExportVm(_dialogService, _configurationService, this._analysisResult, _logger, _samplesTableVM);

            view.DataContext = viewModel;

            var title = "Export Igv";

            var dialogResult = _dialogService.ShowDialog(title, view, DialogButtons.OKCancel, 775, 335);

            if (dialogResult)
            {
                // Re-reads the view model from the view's DataContext and stops if it is no longer
                // an IgvExportVm.
                if (!(view.DataContext is IgvExportVm viewModelFromView))
                {
                    _dialogService.ShowMessage(@"Internal error...", title);
                    return;
                }

                _dialogService.BeginProcess(true);
                _dialogService.Progress = 0;
                _dialogService.ShowProgress = true;

                TaskHelper.RunAsync(viewModelFromView.Export, ex =>
                {
                    _dialogService.Progress = 1;
                    _dialogService.ShowProgress = false;
                    _dialogService.EndProcess(false);

                    if (ex != null)
                        _dialogService.ShowMessage(@"An error occurred while exporting Igv:" + "\n" + ex.Message);
                });
            }
        }
    }

    /// <summary>
    /// Membership test that upper-cases both the stored values and each tested value, which makes
    /// matching case-insensitive. filterString is ignored by both methods.
    /// </summary>
    public class ProbesetListComparer : IListComparer
    {
        private readonly HashSet<string> _values;

        public ProbesetListComparer(HashSet<string> values)
        {
            _values = new HashSet<string>(values.Select(i => i.ToUpper()));
        }

        #region IListComparer Members
        public bool InList(string filterString, string value)
        {
            return _values.Contains(value.ToUpper());
        }

        public bool NotInList(string filterString, string value)
        {
            return !_values.Contains(value.ToUpper());
        }
        #endregion
    }

    /// <summary>
    /// Walks a SampleTableVM's FullCollection as ITableReader rows, keyed by the "Sample Filename"
    /// column name.
    /// </summary>
    public class SampleTableVmToTableReader : AGATHA_Library.DataAccess.ITableReader
    {
        private readonly SampleTableVM _table;
        /// <summary>
        /// -1 places the reader before the first row, so the first MoveNext lands on row 0.
        /// </summary>
        private int _currentRowIndex = -1;

        public SampleTableVmToTableReader(SampleTableVM table)
        {
            _table = table;
        }

        #region IEnumerator Members
        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            _currentRowIndex++;
            // The index keeps growing past the end, and Current then returns null.
            return _currentRowIndex < _table.FullCollection.Length;
        }

        public void Reset()
        {
            _currentRowIndex = -1;
        }

        public AGATHA_Library.DataAccess.ITableRow Current
        {
            get
            {
                // Returns null before the first MoveNext and after the last row. Otherwise it
                // builds a new TableRow from the row's ID, values and row index on every read.
                if (_currentRowIndex < 0 || _currentRowIndex >= _table.FullCollection.Length)
                {
                    return null;
                }

                var row = _table.FullCollection[_currentRowIndex];
                return new AGATHA_Library.DataAccess.TableRow(row.ID, row.Values, row.RowIndex);
            }
        }

        object System.Collections.IEnumerator.Current => this.Current;
        #endregion

        #region ITableReader Members
        public AGATHA_Library.DataAccess.ITableColumn[] Columns => _table.LoadedTableReader.Columns;

        public int RowCount => _table.FullCollection.Length;

        public void Initialize() { }

        public string IDColumnName => "Sample Filename";
        #endregion
    }
}
