using AGATHA_Resources;
using AGATHA_ResultViews.Table.SampleTable;
using DataAccess;
using DataAccess.Services;
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using AGATHA_Library;

namespace AGATHA_ResultViews.Table.CNSegments
{
    /// <summary>
    /// ViewModel for CN_Segments Table
    /// </summary>
    /// <seealso cref="AGATHA_Resources.TabVM" />
    /// <seealso cref="AGATHA_Resources.ISyncingVM" />
    public class CNSegmentsTableTabVM : TabVM, ISyncingVM
    {
        /// <summary>
        /// The analysis result
        /// </summary>
        private readonly IAnalysisResult _analysisResult;

        /// <summary>
        /// The dialog service
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// The sample table vm
        /// </summary>
        private readonly ISampleTableVM _sampleTableVM;

        /// <summary>
        /// The configuration service
        /// </summary>
        private readonly IConfigurationService _configurationService;

        /// <summary>
        /// The logger service
        /// </summary>
        private readonly ILoggingService _logger;

        /// <summary>
        /// Gets the table.
        /// </summary>
        /// <value>
        /// The table.
        /// </value>
        public CNSegmentsTableVM Table { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CNSegmentsTableTabVM" /> class.
        /// </summary>
        /// <param name="sampleTableVM">The sample table vm.</param>
        /// <param name="analysisResult">The analysis result.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="configurationService">The configuration service.</param>
        /// <param name="libraryService">The library service.</param>
        /// <param name="loggingService">The logging service.</param>
        public CNSegmentsTableTabVM(ISampleTableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService, ILoggingService loggingService)
            : base("CN Segments Table")
        {
            _analysisResult = analysisResult;
            _dialogService = dialogService;
            _sampleTableVM = sampleTableVM;
            _configurationService = configurationService;
            _logger = loggingService;
            Table = new CNSegmentsTableVM(_sampleTableVM, analysisResult, dialogService, configurationService, libraryService);
            Table.ExportCommands.Add(new NamedGenericCommand("CN Data Folder", ExportCNDataFolder));
            // The table is loaded once up front; later reloads come only from the sample-table
            // events below, and only while syncing.
            Table.Initialize(false);
            // These handlers hold this tab in the sample table's event lists until OnDispose
            // removes them.
            _sampleTableVM.Collection.CollectionChanged += SampleTableCollectionChanged;
            _sampleTableVM.Collection.SelectionChanged += SampleTableSelectionChanged;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is syncing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is syncing; otherwise, <c>false</c>.
        /// </value>
        public bool IsSyncing
        {
            get => _isSyncing;

            set
            {
                SetField(ref _isSyncing, value);
                // A leading "* " in the tab title shows that the table follows the sample
                // selection.
                TabName = (IsSyncing ? "* " : string.Empty) + "CN Segments Table";
                // The flag is passed on to the table, but the rows change only on the next Reload.
                Table.SynchronizeWithSelectedSamples = IsSyncing;
            }
        }

        /// <summary>
        /// Samples the table selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void SampleTableSelectionChanged(object sender, EventArgs e)
        {
            if (IsSyncing)
            {
                // Reload rebuilds the reader, which re-reads the selection and filters rows to the
                // selected samples.
                Table.Reload();
            }
        }

        /// <summary>
        /// Samples the table collection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        private void SampleTableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsSyncing)
            {
                // Changes to the sample collection can change which rows are selected, so the
                // table is rebuilt here as well.
                Table.Reload();
            }
        }

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <returns></returns>
        protected override FrameworkElement CreateView()
        {
            return new CNSegmentsTableTabView();
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        protected override void OnDispose()
        {
            if (_sampleTableVM != null)
            {
                // Handlers are detached before the table is disposed, so an event raised during
                // teardown never reaches a disposed table.
                _sampleTableVM.Collection.CollectionChanged -= SampleTableCollectionChanged;
                _sampleTableVM.Collection.SelectionChanged -= SampleTableSelectionChanged;
            }

            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }

            base.OnDispose();
        }

        /// <summary>
        /// Exports the cn data folder.
        /// </summary>
        private void ExportCNDataFolder()
        {
            // After OnDispose, Table is null and the export does nothing.
            if (Table == null)
            {
                return;
            }

            try
            {
                //// Get a destination folder.
                string newDirectory;
                if (!_dialogService.ShowSelectFolderDialog("Export CN Data Folder", out newDirectory))
                {
                    return;
                }

                // A missing or inaccessible folder ends the export without any message.
                if (!Directory.Exists(newDirectory) ||
                    !GlobalConfiguration.CanAccessFolder(newDirectory))
                {
                    return;
                }

                var cnDataPath = Path.Combine(_analysisResult.DirectoryPath, "CNData");

                //// Check if target folder is empty
                var files = Directory.GetFiles(newDirectory);
                // Only files are counted, so a folder holding subfolders alone still counts as
                // empty.
                if (files.Length > 0)
                {
                    _dialogService.ShowMessage(
                        $"'{newDirectory}' is not empty. Please choose an empty directory.",
                        "Destination File Exists", DialogButtons.OK, true);
                    return;
                }

                //// Copy cnCall.txt files
                foreach (var filePath in Directory.EnumerateFiles(cnDataPath))
                {
                    var file = Path.GetFileName(filePath);
                    if (string.IsNullOrEmpty(file))
                    {
                        continue;
                    }

                    // Only files whose names contain one of the two prefixes are copied; anything
                    // else in CNData is left behind.
                    if (file.Contains("AxiomCN.") || file.Contains("AxiomCNVMix.")) // both AxiomCN and AxiomCNVMix names
                    {
                        // Any same-named file is deleted first because File.Copy without overwrite
                        // throws when the target exists.
                        File.Delete(Path.Combine(newDirectory, file));
                        File.Copy(filePath, Path.Combine(newDirectory, file));
                    }
                }

                //// Create new cnsegments.txt file with only cnsegments of selected samples

                // Read the source text file and examine each line.  Copy the line to the new file only when appropriate
                var oldFilePath =
                    _analysisResult.FirstFilenameThatExists(new[]
                        {@"CNData\AxiomCN.cnregioncalls.txt", @"CNData\AxiomCNVMix.cnregioncalls.txt"});
                // When neither candidate region-call file exists, the CN files have already been
                // copied, yet the segment file is not written.
                if (!File.Exists(oldFilePath))
                {
                    _dialogService.ShowMessage(
                        "'CNData\\AxiomCN.cnregioncalls.txt' and " +
                        "'CNData\\AxiomCNVMix.cnregioncalls.txt' " +
                        "files do not exist. " +
                        "CN segment information for selected samples could not be exported.",
                        "File not found", DialogButtons.OK, true);
                    return;
                }

                // The output name is chosen from whichever segments file exists; it can come from
                // a different prefix than the region-call file being read.
                var filename =
                    _analysisResult.FirstPartThatExists(new string[]
                        {@"AxiomCN.cnsegments.txt", @"AxiomCNVMix.cnsegments.txt"});
                var newFilePath = Path.Combine(newDirectory, filename);
                var selectedSamples = Table.SelectedSamples;
                // With no sample filter, every sample in the sample table is listed, in sorted
                // order, and every one is matched below.
                if (selectedSamples == null)
                {
                    selectedSamples = _sampleTableVM.Collection
                        .Select(row => row.ID).OrderBy(value => value).ToList();
                }

                using (var reader = new StreamReader(oldFilePath))
                {
                    //// Create a file to write to
                    using (var stream = File.Create(newFilePath))
                    {
                        using (var writer = new StreamWriter(stream))
                        {
                            // line carries the first non-comment line across loops, so it is not
                            // lost when the comment loop stops on it.
                            string line = null;
                            while (!reader.EndOfStream)
                            {
                                line = reader.ReadLine();
                                if (!LineIsCommented(line))
                                {
                                    break;
                                }
                                writer.WriteLine(line);
                                // A null line tells the next loop that it must read a fresh line.
                                line = null;
                            }

                            // Write out commented properties for each sample
                            writer.WriteLine("#%sample-info-order=ID");
                            var count = 1;
                            foreach (var sampleName in selectedSamples)
                            {
                                var sampleProperty = string.Format("#%sample_info-{0}={1}", count++, sampleName);
                                writer.WriteLine(sampleProperty);
                            }

                            // Copy the header lines at the start of the data.
                            while (!reader.EndOfStream)
                            {
                                // The held-over line is consumed first, and a new line is read
                                // only when none is pending.
                                if (string.IsNullOrEmpty(line))
                                {
                                    line = reader.ReadLine();
                                }

                                // The first line that is not a header stays in line, so the data
                                // loop below handles it as its first row.
                                if (!LineIsHeader(line))
                                {
                                    break;
                                }

                                if (!string.IsNullOrEmpty(line))
                                {
                                    writer.WriteLine(line);
                                    line = null;
                                }
                            }

                            // Copy only the lines of the selected samples.
                            while (!reader.EndOfStream || !string.IsNullOrEmpty(line))
                            {
                                if (string.IsNullOrEmpty(line))
                                {
                                    line = reader.ReadLine();
                                }

                                // Matching is by the first tab-delimited field, so only rows whose
                                // sample name equals a selected name are copied.
                                if (selectedSamples.Any(sampleName => line?.StartsWith(sampleName + "\t") ?? false))
                                {
                                    writer.WriteLine(line);
                                }
                                // line is cleared even for rows that are not written, so each loop
                                // pass reads exactly one new line.
                                line = null;
                            }
                        }
                    }
                }

                ResourcesUtils.OpenFolderInExplorer(newDirectory);
            }
            catch (Exception ex)
            {
                // Any failure, including I/O during copying, is shown as its bare message, and
                // files already written stay in place.
                _dialogService.ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Lines the is commented.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>True if the line is empty or starts with a comment symbol.</returns>
        private static bool LineIsCommented(string line)
        {
            // Blank lines count as comments, so blank lines inside the leading block are copied
            // along with it.
            return string.IsNullOrWhiteSpace(line) ||
                   string.IsNullOrEmpty(line) || line.TrimStart(new char[] { }).StartsWith("#");
        }

        /// <summary>
        /// Lines the is header.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>True if this is a not empty, not commented line and starts with
        /// a key word indicating it contains the header.</returns>
        private static bool LineIsHeader(string line)
        {
            // A header line must start with "cel_files" or "CN_Region"; leading whitespace is
            // removed first.
            return !string.IsNullOrWhiteSpace(line) &&
                   (line.TrimStart(new char[] { }).StartsWith("cel_files") ||
                    line.TrimStart(new char[] { }).StartsWith("CN_Region"));
        }

        /// <summary>
        /// The is syncing
        /// </summary>
        private bool _isSyncing;
    }
}
