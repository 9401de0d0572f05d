/*
 * The tab hosts a CN segments table and keeps it in step with the sample table. When IsSyncing is
 * on, every change to the sample collection or its selection reloads the table. The flag also adds
 * a "* " marker to the tab title and is passed on to the table, whose reader then limits rows to
 * the selected samples. Disposing the tab unhooks both events and disposes the table. The export
 * routine copies the CN data files into an empty folder. It then writes a segments file holding
 * only the header, the sample list and the rows of the chosen samples.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    public class CNSegmentsTableTabVM : TabVM
    {
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private readonly SampleTableVM _sampleTableVM;
        private readonly IConfigurationService _configurationService;
        private readonly ILoggingService _logger;
        /// <summary>
        /// This backing field is only changed through the IsSyncing setter, which also updates the
        /// title and the table flag.
        /// </summary>
        private bool _isSyncing;

        public CNSegmentsTableVM Table { get; private set; }

        public CNSegmentsTableTabVM(SampleTableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService, ILoggingService loggingService)
            : base("CN Segments Table")
        {
            _analysisResult = analysisResult;
            _dialogService = dialogService;
            _sampleTableVM = sampleTableVM;
            _configurationService = configurationService;
            _logger = loggingService;
            Table = new CNSegmentsTableVM(sampleTableVM, analysisResult, dialogService, configurationService, libraryService);
            Table.Initialize(false); // Pre-Initialize the table vm so the tab will appear ready.

            // OnDispose removes both handlers. Until then, the sample table's events hold a
            // reference to this tab and keep calling its reload.
            _sampleTableVM.Collection.CollectionChanged += SampleTableCollectionChanged;
            _sampleTableVM.Collection.SelectionChanged += SampleTableSelectionChanged;
        }

        public bool IsSyncing
        {
            get => _isSyncing;

            set
            {
                SetField(ref _isSyncing, value, nameof(IsSyncing));
                // For example, true gives "* CN Segments Table" and false gives "CN Segments
                // Table".
                TabName = (IsSyncing ? "* " : string.Empty) + "CN Segments Table";
                Table.SynchronizeWithSelectedSamples = IsSyncing;
            }
        }

        private void SampleTableSelectionChanged(object sender, EventArgs e)
        {
            // While syncing is off, selection changes are ignored and the table keeps its last
            // loaded rows.
            if (IsSyncing)
            {
                Table.Reload();
            }
        }

        private void SampleTableCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (IsSyncing)
            {
                Table.Reload();
            }
        }

        protected override FrameworkElement CreateView()
        {
            return new CNSegmentsTableTabView();
        }

        protected override void OnDispose()
        {
            if (_sampleTableVM != null)
            {
                _sampleTableVM.Collection.CollectionChanged -= SampleTableCollectionChanged;
                _sampleTableVM.Collection.SelectionChanged -= SampleTableSelectionChanged;
            }

            if (Table != null)
            {
                Table.Dispose();
                // Table is set to null so that the export routine's null check returns early after
                // disposal.
                Table = null;
            }

            base.OnDispose();
        }

        #region ExportCNDataFolder

        /// <summary>
        /// The steps run in order: pick a folder, confirm it exists, is accessible and holds no
        /// files, copy the CN data files, then build the filtered segments file. Any exception is
        /// shown to the user in a message box.
        /// </summary>
        private void ExportCNDataFolder()
        {
            if (Table == null)
            {
                return;
            }

            try
            {
                string destinationFolder;
                if (!_dialogService.ShowSelectFolderDialog("Export CN Data Folder", out destinationFolder))
                {
                    return;
                }

                // A cancelled dialog, a missing folder or an inaccessible folder returns without
                // any message.
                if (!Directory.Exists(destinationFolder))
                {
                    return;
                }

                if (!GlobalConfiguration.CanAccessFolder(destinationFolder))
                {
                    return;
                }

                var cnDataFolder = Path.Combine(_analysisResult.DirectoryPath, "CNData");

                // The destination folder must be empty
                if (Directory.GetFiles(destinationFolder).Length > 0)
                {
                    _dialogService.ShowMessage(string.Format("'{0}' is not empty. Please choose an empty directory.", destinationFolder),
                        "Destination File Exists", DialogButtons.OK, isWarning: true);
                    return;
                }

                // Copy over the CN data files
                foreach (var fileFullPath in Directory.EnumerateFiles(cnDataFolder))
                {
                    var fileName = Path.GetFileName(fileFullPath);

                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }

                    if (fileName.Contains("AxiomCN.") ||
                        fileName.Contains("AxiomCNVMix."))
                    {
                        // File.Copy without overwrite throws if the target exists. Deleting the
                        // target first makes the copy succeed, and File.Delete does nothing when
                        // the file is missing.
                        File.Delete(Path.Combine(destinationFolder, fileName));
                        File.Copy(fileFullPath, Path.Combine(destinationFolder, fileName));
                    }
                }

                // Generate cnsegments file and write to the destination folder

                var cnRegionsCallsFile = _analysisResult.FirstFilenameThatExists(new string[]
                {
                    "CNData\\AxiomCN.cnregioncalls.txt",
                    "CNData\\AxiomCNVMix.cnregioncalls.txt"
                });

                // When neither calls file is found, nothing is written and the warning names both
                // candidates.
                if (!File.Exists(cnRegionsCallsFile))
                {
                    _dialogService.ShowMessage(
                        string.Format("'{0}' and '{1}'", "CNData\\AxiomCN.cnregioncalls.txt",
                            "CNData\\AxiomCNVMix.cnregioncalls.txt") + " files do not exist. CN segment information for " +
                        "selected samples could not be exported.", "File not found", DialogButtons.OK,
                        isWarning: true);
                    return;
                }

                // The output is named after one of the two candidate segment file names, chosen by
                // the analysis result, and placed in the destination folder.
                var cnSegmentsFile = Path.Combine(destinationFolder, _analysisResult.FirstPartThatExists(new[] { "AxiomCN.cnsegments.txt", "AxiomCNVMix.cnsegments.txt" }));
                // When the table has no selected-sample list, every sample ID in the sample table
                // is used, sorted.
                IReadOnlyList<string> selectedSamples = Table.SelectedSamples ?? _sampleTableVM.Collection.Select(row => row.ID).OrderBy(value => value).ToList();

                using (var streamReader = new StreamReader(cnRegionsCallsFile))
                using (var sr = File.Create(cnSegmentsFile))
                using (var streamWriter = new StreamWriter(sr))
                {
                    // This variable holds a line that has been read but not yet written, passing
                    // it between the three loops. Without it, the line that ends one phase would
                    // be lost instead of being handled by the next.
                    string cnRegionLine = null;

                    while (!streamReader.EndOfStream)
                    {
                        cnRegionLine = streamReader.ReadLine();

                        // Write over the file header and sample annotations
                        if (LineIsCommented(cnRegionLine))
                        {
                            streamWriter.WriteLine(cnRegionLine);
                            // Clearing the variable after writing tells the next loop to read a
                            // fresh line.
                            cnRegionLine = null;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // The sample list is numbered from 1. For example, samples A and B give
                    // "#%sample_info-1=A" and "#%sample_info-2=B".
                    streamWriter.WriteLine("#%sample-info-order=ID");

                    var sampleCount = 1;
                    foreach (var cel in selectedSamples)
                    {
                        var line = $"#%sample_info-{sampleCount++}={cel}";
                        streamWriter.WriteLine(line);
                    }

                    // Find the header, and then write only the lines which match the selected samples
                    while (!streamReader.EndOfStream)
                    {
                        if (string.IsNullOrEmpty(cnRegionLine))
                        {
                            cnRegionLine = streamReader.ReadLine();
                        }

                        // Phase two copies header lines. The first non-header line is left pending
                        // so that phase three can test it.
                        if (!LineIsHeader(cnRegionLine))
                        {
                            break;
                        }

                        if (!string.IsNullOrEmpty(cnRegionLine))
                        {
                            streamWriter.WriteLine(cnRegionLine);
                            cnRegionLine = null;
                        }
                    }

                    // The loop also runs while a line is still pending after the stream ends, so
                    // the last line that was read is still checked.
                    while (!streamReader.EndOfStream || !string.IsNullOrEmpty(cnRegionLine))
                    {
                        if (string.IsNullOrEmpty(cnRegionLine))
                        {
                            cnRegionLine = streamReader.ReadLine();
                        }

                        // Matches by the first tab-delimited field, so only rows whose sample
                        // name equals a selected name are copied.
                        if (selectedSamples.Any(sampleName => cnRegionLine?.StartsWith(sampleName + "\t") ?? false))
                        {
                            // For example, with S1 selected, a row starting "S1\t" is written but
                            // one starting "S10\t" is not.
                            streamWriter.WriteLine(cnRegionLine);
                        }
                        // The variable is cleared whether or not the line was written, so each row
                        // is read and tested once.
                        cnRegionLine = null;
                    }
                }

                // The folder opens only after the using blocks have closed the reader and writer,
                // so the new file is complete.
                ResourcesUtils.OpenFolderInExplorer(destinationFolder);
            }
            catch (Exception ex)
            {
                // The message has no title and shows only the exception text.
                _dialogService.ShowMessage(ex.Message, null, DialogButtons.OK, isWarning: false);
            }
        }


        /// <summary>
        /// Blank and whitespace-only lines count as comments, so phase one copies them too. For
        /// example, "  # note" returns true.
        /// </summary>
        private static bool LineIsCommented(string line)
        {
            return string.IsNullOrWhiteSpace(line) || string.IsNullOrEmpty(line) || line.TrimStart().StartsWith("#");
        }

        /// <summary>
        /// A header line starts with cel_files or CN_Region after its leading whitespace is
        /// trimmed. Null or blank input returns false.
        /// </summary>
        private static bool LineIsHeader(string line)
        {
            return !string.IsNullOrWhiteSpace(line) && (line.TrimStart().StartsWith("cel_files") || line.TrimStart().StartsWith("CN_Region"));
        }
        #endregion ExportCNDataFolder
    }
}
