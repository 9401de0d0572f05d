/*
 * Collects the options for exporting genotyping results as text, one of two PLINK layouts or VCF,
 * turns them into one argument string and runs an external export executable through an
 * APT2EngineHandler. Setting CurrentFileFormat sets off a cascade of enable flags, call-format and
 * annotation settings. The text-format choices are saved when the user leaves text and restored on
 * return. Turning IsIncludePedigree on opens a mapping dialog and writes a tab-separated pedigree
 * file into the output folder. FormatGenotypingResults first calls a FormatCmd_ builder, which may
 * pick a temporary sample-list path, then writes that list, runs the executable and opens the
 * output folder.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using AGATHA_ResultViews.FormatResults;
using AGATHA_ResultViews.FormatResults.GenotypeExport;
using AGATHA_ResultViews.PreSelectFeatures.SNPPolisher;
using AGATHA_ResultViews.PreSelectFeatures.SuitcaseMover;
using AGATHA_ResultViews.Selections;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Annotation;
using AGATHA_ResultViews.PreSelectFeatures;
using System.IO;

namespace AGATHA_ResultViews
{
    public class FormatResultsVM : BaseVM
    {
        /// <summary>
        /// The numeric value of each member is used as an index into _extensions, so the order here
        /// must match that array.
        /// </summary>
        public enum FileFormats
        {
            Txt,
            Plink,
            Plink_T,
            Vcf
        }

        /// <summary>
        /// Cast to int, each member indexes CallFormatList: base_call maps to "base_call",
        /// call_codes to "call_code" and numeric_call_codes to "translated". Reordering either list
        /// breaks the argument passed to the exporter.
        /// </summary>
        public enum CallFormats
        {
            base_call,
            call_codes,
            numeric_call_codes
        }


        /// <summary>
        /// A named, checkable entry. Only IsChecked raises a change notification; assigning Name
        /// does not.
        /// </summary>
        public class Item : BaseVM
        {
            public string Name { get; set; }

            private bool _isChecked;
            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Error flags bound to the view. The OutputFolder, OutputName and SnpListFile setters
        /// clear them. In this class only the pedigree path sets one to true.
        /// </summary>
        private bool _hasErrorFolder;
        private bool _hasErrorSnpList;
        private bool _hasErrorPedigree;
        private bool _hasErrorFile;
        /// <summary>
        /// Besides its property setter, CheckForCnCallsFileAndUpdateProperty writes this field
        /// directly and raises the notification by hand.
        /// </summary>
        private bool _includeCallsFile;
        private bool _isCallsFileChecked;

        /// <summary>
        /// The same dictionary instance is handed to every PedigreeWrapperVM this view model
        /// creates, so it lives as long as this object.
        /// </summary>
        private readonly Dictionary<string, string> _pedigreeMap;
        private readonly SampleTableTabVM _sampleTableTab;

        public bool HasErrorFolder
        {
            get { return _hasErrorFolder; }
            set
            {
                _hasErrorFolder = value;
                OnPropertyChanged("HasErrorFolder");
            }
        }

        public bool HasErrorSnpList
        {
            get { return _hasErrorSnpList; }
            set
            {
                _hasErrorSnpList = value;
                OnPropertyChanged("HasErrorSnpList");
            }
        }

        public bool HasErrorPedigree
        {
            get { return _hasErrorPedigree; }
            set
            {
                _hasErrorPedigree = value;
                OnPropertyChanged("HasErrorPedigree");
            }
        }

        public bool HasErrorFile
        {
            get { return _hasErrorFile; }
            set
            {
                _hasErrorFile = value;
                OnPropertyChanged("HasErrorFile");
            }
        }

        public bool IncludeCallsFile
        {
            get { return _includeCallsFile; }
            set
            {
                _includeCallsFile = value;
                OnPropertyChanged("IncludeCallsFile");
            }
        }

        public bool IsCallsFileChecked
        {
            get { return _isCallsFileChecked; }
            set
            {
                _isCallsFileChecked = value;
                OnPropertyChanged("IsCallsFileChecked");
            }
        }

        private readonly IConfigurationService _configurationService;
        private readonly IDialogService _dialogService;
        private readonly ILoggingService _loggingService;
        private readonly IAnalysisResult _result;

        public ICommand BrowseSnpListCommand { get; }

        public ICommand BrowseOutputCommand { get; }

        public ICommand ClearSnpListCommand { get; }


        private bool _isEnableCallFormats = false;
        private bool _exportConfidence;
        private bool _exportSignal;
        private bool _exportSelectedSamplesOnly;
        private bool _isEnabledConfidenceData;
        private bool _isEnabledSignal;
        private bool _isEnabledAnnotationData;
        /// <summary>
        /// Backing field of IsUseAnnotation.
        /// </summary>
        private bool _isAnnotatopnData;
        private bool _isExportUseAltSampleNames;
        private bool _isEnabledAltSampleNames;
        private bool _isEnabledSelectedSamples;
        private bool _isPedigreeEnabled;
        private bool _isPedigreeUsed;

        private FileFormats _currentFileFormat;
        private CallFormats _currentCallFormat;

        private List<Item> _annotColumns;
        private string _outputFolder;
        private string _outputName;
        private string _snpListFile;
        private string _extension;
        private string _pedigreeFile;

        private List<string> _suitcaseSnpList;
        private string _selectedSnpListFile;
        /// <summary>
        /// Empty until a FormatCmd_ builder assigns a fresh temporary file path while
        /// ExportSelectedSamplesOnly is set. FormatGenotypingResults then writes the sample list
        /// into that path.
        /// </summary>
        private string _fileSampleListTemp = String.Empty;

        /// <summary>
        /// Starts true, so by default the text argument string carries the divider flag without
        /// "False".
        /// </summary>
        private bool _isSeparatorBetweenAllele = true;
        private bool _txtFormat = true;

        /// <summary>
        /// Indexed by (int)CurrentCallFormat; see CallFormats for the pairing.
        /// </summary>
        private string[] CallFormatList = new string[] { "base_call", "call_code", "translated" };
        /// <summary>
        /// Indexed by (int)FileFormats. The two PLINK entries are empty because FormatCmd_Ped
        /// passes the output path without an extension.
        /// </summary>
        private string[] _extensions = { ".txt", "", "", ".vcf" };
        /// <summary>
        /// Wraps a path in double quotes. It is used for the executable path, the log path in error
        /// messages and the VCF annotation file.
        /// </summary>
        private const string _quotedPath = "\"{0}\"";

        /// <summary>
        /// A snapshot of the annotation columns that were checked while text format was active. The
        /// Txt branch of CurrentFileFormat restores it; it stays unchanged if the annotation
        /// collection is null when it is taken.
        /// </summary>
        private string[] selectedColumns;
        /// <summary>
        /// True after switching into Txt. The Vcf and Plink branches take the snapshot of text-mode
        /// choices only while it is true, so moving from VCF to PLINK does not overwrite the saved
        /// text settings.
        /// </summary>
        private bool _fromTxtFile = false;
        /// <summary>
        /// Text-mode call format, signal and confidence choices, saved on leaving Txt and restored
        /// on returning to it.
        /// </summary>
        private CallFormats lastSelectedFormat;
        private bool lastExportConfidence;
        private bool lastExportSignal;

        /// <summary>
        /// Order matters. AnnotationSelector must exist before CurrentFileFormat is set, because
        /// the setter reads it. _sampleTableTab is still null during that setter, which is why
        /// AltSampleNameSetter uses a null-conditional. The pedigree setter is only called with
        /// false there, so it never touches the table.
        /// </summary>
        public FormatResultsVM(IDialogService dialogsvrService, IConfigurationService configurationService,
            ILibraryService libService, ILoggingService logService, TableVM table, IAnalysisResult result, SampleTableTabVM sampleTab)
        {
            _pedigreeMap = new Dictionary<string, string>();
            _result = result;
            _dialogService = dialogsvrService;
            _configurationService = configurationService;
            _loggingService = logService;

            AnnotationSelector = new AnnotationSelectionVM(libService, result, table, _dialogService) { DisplaySNPIdentifier = true };

            // Takes the initial annotation column snapshot before the Txt branch of the format
            // setter tries to restore it.
            CaptureSelectedColumns();

            // Runs the full Txt cascade. At this point lastSelectedFormat still holds the enum
            // default, so the call format is set again below.
            CurrentFileFormat = FileFormats.Txt;
            OutputFolder = _configurationService.ExportPath;

            BrowseSnpListCommand = new GenericCommand(OnBrowseSnpListCommand, true);
            BrowseOutputCommand = new GenericCommand(OnBrowseOutputCommand, true);
            ClearSnpListCommand = new GenericCommand(OnClearSnpListCommand, true);
            _sampleTableTab = sampleTab;

            // Overrides the call format the Txt branch restored from the still-default
            // lastSelectedFormat. The following lines then record call_codes and the current
            // signal and confidence flags as the saved text-mode choices.
            CurrentCallFormat = CallFormats.call_codes;
            lastSelectedFormat = CurrentCallFormat;
            lastExportSignal = ExportSignal;
            lastExportConfidence = ExportConfidence;
            // The suitcase's SNP list names are fetched with a set of six .ps file names passed
            // through to GetAllSNPListNames.
            SuitcaseSnpList = result.SNPListManager.GetAllSNPListNames(new HashSet<string>{"Recommended.ps", "PolyHighResolution.ps", "MonoHighResolution.ps",
                "NoMinorHom.ps", "CallRateBelowThreshold.ps", "OffTargetVariant.ps" });
            // Builds "SNPolisher/Recommended.ps" with the alternate separator. A case-insensitive
            // substring match preselects that list when one is present, or gives null when none
            // is.
            string rec = Path.Combine("SNPolisher", "Recommended.ps");
            rec = rec.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // A non-empty selection also copies itself into SnpListFile through the
            // SelectedSnpListFile setter.
            SelectedSnpListFile = SuitcaseSnpList.FirstOrDefault(s => s.Contains(rec, StringComparison.InvariantCultureIgnoreCase));
            // Sorting before the insert keeps the null entry at index 0, which gives the list a
            // blank first choice.
            SuitcaseSnpList.Sort();
            SuitcaseSnpList.Insert(0, null);
            // isStart is true so that an existing CN region calls file pre-checks
            // IsCallsFileChecked only at construction.
            CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat, true);

            IsExportUseAltSampleNames = false;
            AltSampleNameSetter();
            // Exporting only selected samples is offered only if at least one row in the sample
            // table is selected at construction time.
            IsEnabledSelectedSamples = sampleTab.Table.FullCollection.Any(r => r.IsSelected);
        }

        /// <summary>
        /// True when the result contains the sample attributes part that the alternate-sample-name
        /// argument points at.
        /// </summary>
        private bool HasSampleAttributes()
        {
            return _result.PartExists("AxiomAnalysisSuiteData/SampleAttributes.txt");
        }

        /// <summary>
        /// Looks up the first of two CN region call file names that the result reports as existing.
        /// If that file is on disk, IncludeCallsFile becomes true for VCF and false for every other
        /// format. If no file is found, neither flag changes, but the IsCallsFileChecked
        /// notification is still raised.
        /// </summary>
        private void CheckForCnCallsFileAndUpdateProperty(FileFormats fileType, bool isStart = false)
        {
            var cnCallsFileName = _result.FirstFilenameThatExists("CNData\\AxiomCN.cnregioncalls.txt", "CNData\\AxiomCNVMix.cnregioncalls.txt");

            if (File.Exists(cnCallsFileName))
            {
                if (isStart)
                {
                    IsCallsFileChecked = true;
                }

                if (fileType == FileFormats.Vcf)
                {
                    _includeCallsFile = true;
                    OnPropertyChanged("IncludeCallsFile");
                }
                else 
                {
                    _includeCallsFile = false;
                    OnPropertyChanged("IncludeCallsFile");
                }
            }
            OnPropertyChanged("IsCallsFileChecked");

        }

        /// <summary>
        /// A browsed file replaces the SNP list. SelectedSnpListFile is cleared after the
        /// assignment; because that setter ignores null, the browsed path in SnpListFile survives.
        /// </summary>
        public void OnBrowseSnpListCommand()
        {
            string fileName;
            var result = _dialogService.ShowSelectFileDialog("Select ProbeSet List File",
                "All (*.ps,*.txt,*.tsv)|*.ps;*.txt;*.tsv" +
                "|Probeset List (*.ps)|*.ps" +
                "|Probeset List (*.txt)|*.txt" +
                "|Probeset List (*.tsv)|*.tsv",
                out fileName);

            if (!result) return;

            SnpListFile = fileName;
            SelectedSnpListFile = null;
        }

        /// <summary>
        /// Persists the chosen folder as the configured export path. If a pedigree file is in use,
        /// it is moved along with the output folder.
        /// </summary>
        public void OnBrowseOutputCommand()
        {
            string dir;
            var result = _dialogService.ShowSelectFolderDialog("Select output directory", out dir, _result.DirectoryPath);
            if (!result) return;

            if (_isPedigreeUsed)
            {
                // The pedigree file always takes the fixed name sample_ped_info.txt inside the new
                // folder.
                var newFileName =  Path.Combine(dir, "sample_ped_info.txt");

                // Asks before overwriting only when the target differs from the current pedigree
                // file and already exists. Cancelling resets OutputFolder to the configured export
                // path and keeps the old pedigree file.
                if (string.Compare(newFileName, PedigreeFile, StringComparison.OrdinalIgnoreCase) != 0 && File.Exists(newFileName))
                {
                    var msg = string.Format("Pedigree File already exists.\n{0}\n\nOk to proceed and overwrite.\n\nCancel to abort.", newFileName);
                    if (!_dialogService.ShowMessage(msg, "Map Pedigree Fields", DialogButtons.OkCancel))
                    {
                        OutputFolder = _configurationService.ExportPath;
                        return;
                    }
                }

                // Copies only when the paths differ, so choosing the folder that already holds the
                // pedigree file does no copy.
                if (string.Compare(newFileName, PedigreeFile, StringComparison.OrdinalIgnoreCase) != 0)
                    File.Copy(PedigreeFile, newFileName, overwrite: true);

                PedigreeFile = newFileName;
            }

            OutputFolder = dir;
            _configurationService.ExportPath = OutputFolder;
        }

        public void OnClearSnpListCommand()
        {
            SnpListFile = null;
            SelectedSnpListFile = null;
        }

        public bool IsEnabledCallFormats
        {
            get { return _isEnableCallFormats; }
            set
            {
                _isEnableCallFormats = value;
                OnPropertyChanged("IsEnabledCallFormats");
            }
        }

        public bool ExportConfidence
        {
            get { return _exportConfidence; }
            set
            {
                _exportConfidence = value;
                OnPropertyChanged("ExportConfidence");
            }
        }

        public bool ExportSignal
        {
            get { return _exportSignal; }
            set
            {
                _exportSignal = value;
                OnPropertyChanged("ExportSignal");
            }
        }

        public bool ExportSelectedSamplesOnly
        {
            get { return _exportSelectedSamplesOnly; }
            set
            {
                _exportSelectedSamplesOnly = value;
                OnPropertyChanged("ExportSelectedSamplesOnly");
            }
        }

        public bool IsEnabledConfidenceData
        {
            get { return _isEnabledConfidenceData; }
            set
            {
                _isEnabledConfidenceData = value;
                OnPropertyChanged("IsEnabledConfidenceData");
            }
        }

        public bool IsEnabledSignal
        {
            get { return _isEnabledSignal; }
            set
            {
                _isEnabledSignal = value;
                OnPropertyChanged("IsEnabledSignal");
            }
        }

        public bool IsEnabledAnnotationData
        {
            get { return _isEnabledAnnotationData; }
            set
            {
                _isEnabledAnnotationData = value;
                OnPropertyChanged("IsEnabledAnnotationData");
            }
        }

        /// <summary>
        /// Any change also clears the pedigree error flag.
        /// </summary>
        public bool IsUseAnnotation
        {
            get { return _isAnnotatopnData; }
            set
            {
                _isAnnotatopnData = value;
                OnPropertyChanged("IsUseAnnotation");
                HasErrorPedigree = false;
            }
        }

        public bool IsExportUseAltSampleNames
        {
            get { return _isExportUseAltSampleNames; }
            set
            {
                _isExportUseAltSampleNames = value;
                OnPropertyChanged("IsExportUseAltSampleNames");
            }
        }
        /// <summary>
        /// Disabling forces IsExportUseAltSampleNames off, so the alternate-name option cannot stay
        /// on while it is disabled.
        /// </summary>
        public bool IsEnabledAltSampleNames
        {
            get { return _isEnabledAltSampleNames; }
            set
            {
                _isEnabledAltSampleNames = value;
                OnPropertyChanged("IsEnabledAltSampleNames");
                if (!value)
                {
                    IsExportUseAltSampleNames = false;
                }
            }
        }
        public bool IsEnabledSelectedSamples
        {
            get { return _isEnabledSelectedSamples; }
            set
            {
                _isEnabledSelectedSamples = value;
                OnPropertyChanged("IsEnabledSelectedSamples");
            }
        }

        /// <summary>
        /// Alternate sample names are offered only when three things hold: the result has the
        /// sample attributes part, the format is not Plink_T, and the sample table has a column
        /// named exactly "Alternate Sample Name".
        /// </summary>
        private void AltSampleNameSetter()
        {
            IsEnabledAltSampleNames = HasSampleAttributes() && (CurrentFileFormat != FileFormats.Plink_T)
                && _sampleTableTab?.Table.AllColumns.FirstOrDefault(c => c.ColumnName.Equals("Alternate Sample Name")) != null;
        }

        /// <summary>
        /// Each change re-evaluates whether alternate sample names can be offered.
        /// </summary>
        public bool IsPedigreeEnabled
        {
            get { return _isPedigreeEnabled; }
            set
            {
                _isPedigreeEnabled = value;
                OnPropertyChanged("IsPedigreeEnabled");
                AltSampleNameSetter();
            }
        }

        public AnnotationSelectionVM AnnotationSelector { get; set; }

        public bool IsSeparatorBetweenAlleles
        {
            get { return _isSeparatorBetweenAllele; }
            set
            {
                _isSeparatorBetweenAllele = value;
                OnPropertyChanged("IsSeparatorBetweenAlleles");
            }
        }

        public bool TxtFormat
        {

            get { return _txtFormat; }
            set
            {
                _txtFormat = value;
                OnPropertyChanged("TxtFormat");
            }
        }

        /// <summary>
        /// Turning this on requires sample attribute columns and an accepted mapping dialog. On
        /// success it writes sample_ped_info.txt into OutputFolder. Cancelling, refusing an
        /// overwrite or any failure resets the backing field to false.
        /// </summary>
        public bool IsIncludePedigree
        {
            get { return _isPedigreeUsed; }
            set
            {
                _isPedigreeUsed = value;
                OnPropertyChanged("IsIncludePedigree");

                if (_isPedigreeUsed)
                {
                    // First needs the sample table to have a column of ColumnType.ID; it becomes
                    // the sample-name source at retriever index 0.
                    var sampleIdCol = _sampleTableTab.Table.AllColumns.First(c => c.ColumnType == ColumnType.ID);
                    // Attribute columns are those whose key starts with "sample_attribute_". The
                    // query is deferred, so each later enumeration reads the table's columns
                    // again.
                    var attributeCols = _sampleTableTab.Table.AllColumns.Where(c => c.ColumnKey.StartsWith("sample_attribute_"));

                    // With no attribute columns, the user is told to import sample information and
                    // the error flag is raised, while the backing field stays true.
                    if ( !attributeCols.Select(c => c.ColumnName).Any() )
                    {
                        _dialogService.ShowMessage("Pedigree information was not found. Please import sample information and try again.", "Export Genotype Data", DialogButtons.Ok);
                        IsUseAnnotation = true;
                        HasErrorPedigree = true;
                        _isPedigreeUsed = true;
                        OnPropertyChanged("IsIncludePedigree");
                        AltSampleNameSetter();
                        return;
                    }

                    PedigreeMapperView pedigreeView = new PedigreeMapperView();
                    PedigreeWrapperVM pedigreeVM = new PedigreeWrapperVM(_dialogService,sampleIdCol , attributeCols, _pedigreeMap);
                    pedigreeView.DataContext = pedigreeVM;

                    // The mapping is applied only when ShowDialog returns true; otherwise the else
                    // branch turns pedigree off.
                    if (_dialogService.ShowDialog("Map Pedigree Fields", pedigreeView, DialogButtons.OkCancel,
                        325, 250, true, true, false))
                    {
                        PedigreeWrapperVM pedigreeDataContext = pedigreeView.DataContext as PedigreeWrapperVM;
                        // Keys are the seven pedigree field names, all starting at retriever index
                        // 0.
                        Dictionary<string, int> pedigreeColMapping  = new Dictionary<string, int>();
                        pedigreeColMapping = GetPedigreeColumns();

                        var colNames = attributeCols.Select(c => c.ColumnName).ToList();

                        // Iterating over a copy of the keys lets the loop assign values without
                        // enumerating the dictionary it is changing.
                        foreach (var key in new List<string>(pedigreeColMapping.Keys)) 
                        {
                            // Example: if the user maps Sex to the third attribute column,
                            // GetMappedColumn returns 3 and that column's retriever is used. The
                            // SampleName key matches no branch in GetMappedColumn, so it normally
                            // gets 0, the sample ID column.
                            pedigreeColMapping[key] = GetMappedColumn(key, pedigreeDataContext, colNames);
                        }

                        // PedigreeFile is assigned before the overwrite question, so it keeps this
                        // path even if the user cancels.
                        PedigreeFile = Path.Combine(OutputFolder, "sample_ped_info.txt");
                        var tempFileNamePath = Path.Combine(_configurationService.TempDirectory, "sample_ped_info.txt");

                        try
                        {
                            if (File.Exists(PedigreeFile))
                            {
                                var msg = string.Format("Pedigree File already exists.\n{0}\n\nOk to proceed and overwrite.\n\nCancel to go back and change.", PedigreeFile);
                                if (!_dialogService.ShowMessage(msg, "Map Pedigree Fields", DialogButtons.OkCancel))
                                {
                                    HasErrorPedigree = false;
                                    _isPedigreeUsed = false;
                                    AltSampleNameSetter();
                                    return;
                                }                                
                            }                         


                            // The whole file is written to the temp directory first. It is copied
                            // over PedigreeFile only after the writer finishes, so a failure
                            // partway through leaves any existing pedigree file untouched.
                            using (var file = new StreamWriter(tempFileNamePath, false))
                            {
                                var headerLine = "";

                                // Both the header and every row enumerate pedigreeColMapping, so
                                // the field names and the values line up column by column.
                                headerLine = string.Join("\t", pedigreeColMapping.Keys);
                                file.WriteLine(headerLine);

                                // Retriever index 0 is the sample ID column, and index i+1 is the
                                // i-th attribute column. This matches the 1-based index that
                                // GetMappedColumn returns.
                                var valueRetrievers = attributeCols.Select(c => c.GetStringValueRetriever()).ToList();
                                valueRetrievers.Insert(0, sampleIdCol.GetStringValueRetriever());

                                // One line is written per row of the full table, whether or not
                                // the row is selected.
                                foreach (var r in _sampleTableTab.Table.FullCollection)
                                {
                                    string[] cols = new string[pedigreeColMapping.Count];
                                    var index = 0;
                                    foreach(var val in pedigreeColMapping)
                                    {
                                        var s = string.Empty;
                                        valueRetrievers[val.Value].TryGetValue(r, out s);

                                        cols[index] = s;
                                        index++;
                                    }
                                    file.WriteLine(string.Join("\t", cols));
                                }

                                file.Close();
                            }

                            HasErrorPedigree = false;

                            // Ok to move 
                            File.Copy(tempFileNamePath, PedigreeFile, overwrite: true);
                        }
                        catch (Exception e)
                        {
                            _dialogService.Message = e.Message;
                            _dialogService.ShowMessage(e.Message, "Export Genotype Data", DialogButtons.Ok);
                            HasErrorPedigree = false;
                            _isPedigreeUsed = false;
                            AltSampleNameSetter();
                            return;
                        }
                    }
                    else
                    {
                        HasErrorPedigree = false;
                        _isPedigreeUsed = false;
                    }
                }
                else
                {
                    HasErrorPedigree = false;
                }


                // Reached on success, when the user unchecks the option and after a cancelled
                // dialog; not after the early returns.
                AltSampleNameSetter();
            }
        }

        /// <summary>
        /// Finds the column name the dialog chose for pedigree field p and returns its 1-based
        /// position in colNames, stopping at the first match. It returns 0 when p is none of the
        /// six handled fields or the chosen name is not in the list. The caller reads 0 as the
        /// sample ID retriever.
        /// </summary>
        private int GetMappedColumn(string p, PedigreeWrapperVM vm, List<string> colNames)
        {
            var name = "";

            if (p == PedigreeConstants.FamilyId)
            {
                name = vm.FamilyID;
            }
            if (p == PedigreeConstants.IndividualId)
            {
                name = vm.IndividualID;
            }
            if (p == PedigreeConstants.FatherId)
            {
                name = vm.PaternalID;
            }
            if (p == PedigreeConstants.MotherId)
            {
                name = vm.MaternalID;
            }
            if (p == PedigreeConstants.Sex)
            {
                name = vm.Sex;
            }
            if (p == PedigreeConstants.AffectionStatus)
            {
                name = vm.AffectionStatus;
            }


            var column = 0;
            for(var i = 0; i < colNames.Count; i++)
            {
                if (name == colNames[i])
                {
                    column = i + 1;
                    break;
                }
            }


            return column;
        }

        /// <summary>
        /// Returns a new dictionary on each call. Its insertion order sets the column order of the
        /// pedigree file header.
        /// </summary>
        private Dictionary<string, int> GetPedigreeColumns()
        {
            return new Dictionary<string, int>()
                    {
                        {PedigreeConstants.SampleName , 0},
                        {PedigreeConstants.FamilyId , 0},
                        {PedigreeConstants.IndividualId , 0},
                        {PedigreeConstants.FatherId , 0},
                        {PedigreeConstants.MotherId , 0},
                        {PedigreeConstants.Sex , 0},
                        {PedigreeConstants.AffectionStatus , 0}
                    };
        }

        /// <summary>
        /// The setter drives the whole option panel for the chosen format. The extension comes from
        /// _extensions: ".txt" for Txt, ".vcf" for Vcf, empty for both PLINK layouts.
        /// AltSampleNameSetter runs last because Plink_T disables alternate names.
        /// </summary>
        public FileFormats CurrentFileFormat
        {
            get { return _currentFileFormat; }
            set
            {
                _currentFileFormat = value;
                OnPropertyChanged("CurrentFileFormat");
                Extension = _extensions[(int)_currentFileFormat];

                if(_currentFileFormat == FileFormats.Txt)
                {
                    // Text format enables the confidence, signal and call-format options, and
                    // turns pedigree off.
                    IsEnabledConfidenceData = true;
                    IsEnabledSignal = true;
                    IsEnabledAnnotationData = true;
                    IsUseAnnotation = true;
                    IsPedigreeEnabled = false;
                    IsIncludePedigree = false;
                    TxtFormat = true;
                    IncludeCallsFile = false;
                    IsEnabledCallFormats = true;
                    AnnotationSelector.ShowAsEnabled = true;

                    // This overrides the true set a few lines above. The CurrentCallFormat
                    // assignment below then sets IsEnabledAnnotationData again to match the
                    // restored call format.
                    IsEnabledAnnotationData = false;

                    IsUseAnnotation = true;
                    _fromTxtFile = true;
                    // Restores the choices saved when text format was last left, and marks that
                    // text is now the active format.
                    CurrentCallFormat = lastSelectedFormat;
                    ExportSignal = lastExportSignal;
                    ExportConfidence = lastExportConfidence;
                    OnPropertyChanged("CurrentCallFormat");

                    // The saved annotation columns are re-applied. An empty snapshot is retaken
                    // first; if it is still empty, annotation is switched off and its selector
                    // disabled.
                    if (AnnotationSelector.Collection != null)
                    {
                        if (AnnotationSelector.Collection.Count > 0)
                        {
                            if (selectedColumns.Length == 0)
                            {
                                CaptureSelectedColumns();
                            }

                            if (selectedColumns != null && selectedColumns.Length != 0)
                            {
                                AnnotationSelector.SetSelectedColumns(selectedColumns);
                            }
                            else
                            {
                                AnnotationSelector.AllChecked = false;
                                AnnotationSelector.ShowAsEnabled = false;
                                IsEnabledAnnotationData = false;
                                IsUseAnnotation = false;
                                AnnotationSelector.ShowAsEnabled = false;
                            }
                        }
                        else
                        {
                            AnnotationSelector.AllChecked = false;
                            AnnotationSelector.ShowAsEnabled = false;
                        }
                    }
                    CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat);
                }
                else if(_currentFileFormat == FileFormats.Vcf)
                {
                    // The CN check runs first, so IncludeCallsFile becomes true whenever a CN
                    // region calls file exists.
                    CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat);
                    // Text-mode settings are saved only when coming from Txt, before confidence
                    // and signal are cleared below.
                    if (_fromTxtFile)
                    {
                        CaptureSelectedColumns();
                        lastSelectedFormat = CurrentCallFormat;
                        lastExportSignal = ExportSignal;
                        lastExportConfidence = ExportConfidence;
                        _fromTxtFile = false;
                    }
                    // VCF exports neither confidence nor signal, uses no pedigree and offers no
                    // call-format choice. Annotation use stays true, while the column selector is
                    // unchecked and disabled.
                    ExportConfidence = false;
                    ExportSignal = false;
                    IsEnabledConfidenceData = false;
                    IsEnabledSignal = false;
                    IsPedigreeEnabled = false;
                    IsIncludePedigree = false;
                    TxtFormat = false;
                    IsEnabledCallFormats = false;
                    AnnotationSelector.AllChecked = false;
                    AnnotationSelector.ShowAsEnabled = false;
                    IsUseAnnotation = true;
                }
                else if(_currentFileFormat == FileFormats.Plink || _currentFileFormat == FileFormats.Plink_T)
                {
                    CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat);
                    // Forced false after the CN check, which already sets it false for PLINK
                    // whenever the file exists.
                    IncludeCallsFile = false;

                    if (_fromTxtFile)
                    {
                        lastSelectedFormat = CurrentCallFormat;
                        lastExportSignal = ExportSignal;
                        lastExportConfidence = ExportConfidence;
                        CaptureSelectedColumns();
                        _fromTxtFile = false;
                    }
                    
                    // A pedigree chosen for the other PLINK layout is dropped, so switching
                    // between Plink and Plink_T always needs a new mapping.
                    if (IsIncludePedigree)
                    {
                        IsIncludePedigree = false;
                    }
                    ExportConfidence = false;
                    ExportSignal = false;
                    IsEnabledConfidenceData = false;
                    IsEnabledSignal = false;
                    IsEnabledAnnotationData = false;
                    IsUseAnnotation = true;
                    // Only the PLINK branch enables the pedigree option.
                    IsPedigreeEnabled = true;
                    TxtFormat = false;
                    IsEnabledCallFormats = false;
                    AnnotationSelector.AllChecked = false;
                    AnnotationSelector.ShowAsEnabled = false;
                }
                AltSampleNameSetter();
            }
        }

        /// <summary>
        /// base_call keeps annotation on with its checkbox disabled. Any other format uses
        /// annotation only when the annotation collection has entries, and enables the checkbox.
        /// </summary>
        public CallFormats CurrentCallFormat
        {
            get { return _currentCallFormat; }
            set {
                _currentCallFormat = value;
                OnPropertyChanged("CurrentCallFormat");

                if(_currentCallFormat == CallFormats.base_call)
                {
                    IsUseAnnotation = true;
                    IsEnabledAnnotationData = false;
                }
                else
                {
                    IsUseAnnotation = false;
                    if(AnnotationSelector.Collection != null && AnnotationSelector.Collection.Count > 0)
                    {
                        IsUseAnnotation = true;
                    }
                    IsEnabledAnnotationData = true;
                }
            }
        }

        public List<Item> AnnotColumns
        {
            get { return _annotColumns; }
            set
            {
                _annotColumns = value;
                OnPropertyChanged("AnnotColumns");
            }
        }

        /// <summary>
        /// A new folder clears both the folder and file error flags.
        /// </summary>
        public string OutputFolder
        {
            get { return _outputFolder; }
            set
            {
                _outputFolder = value;
                OnPropertyChanged("OutputFolder");
                HasErrorFolder = false;
                HasErrorFile = false;
            }
        }

        public string OutputName
        {
            get { return _outputName; }
            set
            {
                _outputName = value;
                OnPropertyChanged("OutputName");
                HasErrorFile = false;
                HasErrorFolder = false;
            }
        }

        public string SnpListFile
        {
            get { return _snpListFile; }
            set
            {
                _snpListFile = value;
                OnPropertyChanged("SnpListFile");
                HasErrorSnpList = false;
            }
        }

        public string Extension
        {
            get { return _extension; }
            set
            {
                _extension = value;
                OnPropertyChanged("Extension");
            }
        }

        public string PedigreeFile
        {
            get { return _pedigreeFile; }
            set
            {
                _pedigreeFile = value;
                OnPropertyChanged("PedigreeFile");
            }
        }

        public List<string> SuitcaseSnpList
        {
            get { return _suitcaseSnpList; }
            set
            {
                _suitcaseSnpList = value;
                OnPropertyChanged("SuitcaseSnpList");
            }
        }

        /// <summary>
        /// A non-empty choice also becomes SnpListFile. Null or empty leaves SnpListFile as it is,
        /// which OnBrowseSnpListCommand and OnClearSnpListCommand rely on.
        /// </summary>
        public string SelectedSnpListFile
        {
            get { return _selectedSnpListFile; }
            set
            {
                _selectedSnpListFile = value;
                OnPropertyChanged("SelectedSnpListFile");

                if (!string.IsNullOrEmpty(value))
                {
                    SnpListFile = _selectedSnpListFile;
                }
            }
        }

        /// <summary>
        /// Builds the argument string for the current format and runs the export executable from
        /// the application's base directory. On success it opens OutputFolder in the file explorer.
        /// Any exception is logged and shown, and no folder is opened.
        /// </summary>
        public void FormatGenotypingResults()
        {
            string tempFileName = string.Empty;
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory;
                // The executable path is quoted so that a base directory containing spaces stays a
                // single argument.
                path = string.Format(_quotedPath, Path.Combine(path, FormatResultsConstants.exportExeFile));
                var processHandler = new APT2EngineHandler();
                processHandler.GuiStatusMessage += OnGuiStatusMessages;
                processHandler.ProgressChanged += OnProgressChanged;
                processHandler.ProgressStart += OnProgressStart;
                processHandler.ProgressEnd += OnProgressEnd;
                processHandler.ErrorStatusMessage += OnErrorStatusmessage;
                _dialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";

                ((AnalysisResult)_result).ProgressChanged += OnProgressChanged;
                // The result is disconnected before the external process runs on the same
                // suitcase.
                _result.Disconnect();
                string info = string.Empty;
                if (CurrentFileFormat == FileFormats.Txt)
                {
                    info = FormatCmd_Txt();
                }
                else if (CurrentFileFormat == FileFormats.Vcf)
                {
                    info = FormatCmd_Vcf();
                }
                else if(CurrentFileFormat == FileFormats.Plink || CurrentFileFormat == FileFormats.Plink_T)
                {
                    info = FormatCmd_Ped();
                }
                // This must follow the builder call, which assigned _fileSampleListTemp. Example:
                // selected IDs a and b produce "cel_files\na\nb" with no trailing newline.
                if (ExportSelectedSamplesOnly)
                {
                    var cels = from s in _sampleTableTab.Table.FullCollection where s.IsSelected select s.ID;
                    using (var file = new StreamWriter(_fileSampleListTemp, false))
                    {
                        file.Write("cel_files\n" + string.Join("\n", cels));
                    }
                }

                _loggingService.LogMessage("Info " + path + "  " + info);

                _dialogService.Message = "Calling Format Results ...";
                _dialogService.Progress = 0;
                processHandler.RunApt2Exe(path, info, true);
                // Handlers are removed only after a normal return from RunApt2Exe.
                processHandler.GuiStatusMessage -= OnGuiStatusMessages;
                processHandler.ErrorStatusMessage -= OnErrorStatusmessage;
                processHandler.ProgressChanged -= OnProgressChanged;
                processHandler.ProgressStart -= OnProgressStart;
                processHandler.ProgressEnd -= OnProgressEnd;
                _dialogService.Message = null;
                ResourcesUtils.OpenFolderInExplorer(OutputFolder);
                return;
            }
            catch (Exception e)
            {
                // Any exception here is logged and shown to the user, and no open folder follows.
                Console.WriteLine(e);
                _loggingService.LogMessage(e.ToString());
                _dialogService.Message = null;
                _dialogService.ShowMessage(e.Message, "Export Genotyping Data", DialogButtons.Ok);
                return;
            }
            finally
            {
                if (!String.IsNullOrEmpty(tempFileName) && File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
            }
        }

        /// <summary>
        /// Leaves the previous snapshot in place when the annotation collection is null.
        /// </summary>
        private void CaptureSelectedColumns()
        {
            if (AnnotationSelector.Collection != null)
            {
                selectedColumns = AnnotationSelector.GetCheckedColumns().ToArray();
            }
        }

        /// <summary>
        /// Both the start and the end of a progress run reset the bar to zero.
        /// </summary>
        private void OnProgressEnd(object sender, EventArgs e)
        {
            _dialogService.Progress = 0;
        }

        private void OnProgressStart(object sender, ProgressStartEventArgs e)
        {
            _dialogService.Progress = 0;
        }

        /// <summary>
        /// Copies both the progress value and the status text into the dialog service.
        /// </summary>
        private void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            _dialogService.Progress = e.Progress;
            _dialogService.Message = e.Status;
        }

        private void OnGuiStatusMessages(object sender, GuiStatusMessageEventArgs e)
        {
            _dialogService.Message = e.Message;
        }

        /// <summary>
        /// Shows the error together with the export log path, which is built the same way as the
        /// log argument in the FormatCmd_ builders. If building, logging or showing that message
        /// throws, the raw message is shown instead, without a title.
        /// </summary>
        private void OnErrorStatusmessage(object sender, ErrorStatusMessageEventArgs e)
        {
            try
            {
                _dialogService.Message = e.Message;
                string msg = e.Message + "\n\nPlease review the following log for more information:\n" +
                        string.Format(_quotedPath, Path.Combine(OutputFolder, OutputName + FormatResultsConstants.logExtension));
                _loggingService.LogMessage(msg);

                _dialogService.ShowMessage(msg, "Export Genotyping Data", DialogButtons.Ok);
            }
            catch
            {
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message, null, DialogButtons.Ok);
            }
        }

        /// <summary>
        /// Arguments are built by plain concatenation, with each constant followed directly by its
        /// value; no separator is added here. Example: OutputFolder C:\out and OutputName run1 give
        /// C:\out\run1.txt as the text file and C:\out\run1 plus the log extension as the log.
        /// </summary>
        private string FormatCmd_Txt()
        {
            string info = FormatResultsConstants.argSuitcaseFile;
            info = info + KeyValueParameter.QuoteArg(_result.FilePath);
            info += FormatResultsConstants.argLogFile +
                    KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) +
                                               FormatResultsConstants.logExtension);
            info += FormatResultsConstants.argTxtFile;
            info = info + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + Extension);

            if(IsExportUseAltSampleNames)
            {
                // Points the exporter at the sample attributes file inside the result folder, with
                // forward slashes turned into backslashes.
                info += FormatResultsConstants.sampleAltName + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath,
                    "AxiomAnalysisSuiteData/SampleAttributes.txt").Replace('/', '\\'));
                info += FormatResultsConstants.sampleAltNameUsed;
            }
            if (!string.IsNullOrEmpty(SnpListFile))
            {
                // Path.Combine returns SnpListFile itself when it is rooted. So a browsed absolute
                // path passes through, while a relative suitcase list name resolves under the
                // result's file path.
                var snpListFile = Path.Combine(_result.FilePath, SnpListFile);
                if (!string.IsNullOrEmpty(snpListFile))
                {
                    info += FormatResultsConstants.argSnpListFile + KeyValueParameter.QuoteArg(snpListFile);
                }
            }
            if (ExportConfidence)
            {
                info += FormatResultsConstants.argConfidence;
            }
            if (ExportSignal)
            {
                info += FormatResultsConstants.argLogRatio;
                info += FormatResultsConstants.argStrength;
            }
            // The divider flag is always sent: on its own when a separator is wanted, followed by
            // " False" when it is not.
            if (!IsSeparatorBetweenAlleles)
            {
                info += FormatResultsConstants.argEnableDivider + " False";
            }
            else
            {
                info += FormatResultsConstants.argEnableDivider;
            }
            // GetTempFileName creates the empty file now; FormatGenotypingResults fills it after
            // this method returns.
            if (ExportSelectedSamplesOnly)
            {
                _fileSampleListTemp = Path.GetTempFileName();
                info += FormatResultsConstants.samplesFilterOnly + KeyValueParameter.QuoteArg(_fileSampleListTemp);
            }
            info += FormatResultsConstants.argCallFormat + CallFormatList[(int)CurrentCallFormat];

            // Adds nothing when the identifier is the probe set ID or blank.
            info += CheckForUniqueSNPIdentifier();

            // Annotation arguments need both IsUseAnnotation and an annotation file. The checked
            // column names are joined with commas, and the short chromosome name flag is sent only
            // when at least one column is checked.
            if (IsUseAnnotation)
            {
                var annotColumns = from j in AnnotationSelector.Collection.FindAll(c => c.IsChecked) select j.Name;

                if (!string.IsNullOrEmpty(AnnotationSelector.CurrentAnnotationFile) && IsUseAnnotation)
                {
                    info += FormatResultsConstants.argAnnotFile +
                            KeyValueParameter.QuoteArg(AnnotationSelector.CurrentAnnotationFile);

                    string strColumns = string.Join(",", annotColumns);
                    if (!string.IsNullOrEmpty(strColumns))
                    {
                        info += FormatResultsConstants.argAnnotColumns + KeyValueParameter.QuoteArg(strColumns);

                        info += FormatResultsConstants.argChrShortName + true.ToString();
                    }
                }
            }
            return (info);
        }

        /// <summary>
        /// Builds the same base arguments as the text builder, plus a VCF output path. It never
        /// sends confidence, signal or divider flags.
        /// </summary>
        private string FormatCmd_Vcf()
        {
            string info = FormatResultsConstants.argSuitcaseFile;
            info = info + KeyValueParameter.QuoteArg(_result.FilePath);
            info = info + FormatResultsConstants.argLogFile +
                KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) +
                   FormatResultsConstants.logExtension);
            info += FormatResultsConstants.argVcfFile;
            info = info + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + Extension);

            if (IsExportUseAltSampleNames)
            {
                info += FormatResultsConstants.sampleAltName + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath,
                    "AxiomAnalysisSuiteData/SampleAttributes.txt").Replace('/', '\\'));
                info += FormatResultsConstants.sampleAltNameUsed;
            }

            // The CN region calls file is added only when checked and present on disk. Otherwise
            // the missing path is logged and the export goes on without it.
            if (IsCallsFileChecked)
            {
                var cnCallsFileName = _result.FirstFilenameThatExists("CNData\\AxiomCN.cnregioncalls.txt", "CNData\\AxiomCNVMix.cnregioncalls.txt");

                if (File.Exists(cnCallsFileName))
                {
                    info += FormatResultsConstants.argCnRegionCallsFile + KeyValueParameter.QuoteArg(cnCallsFileName);
                }
                else
                    _loggingService.LogMessage("@@@@@@@@@ file does not exist " + cnCallsFileName);
            }
            
            if (!string.IsNullOrEmpty(SnpListFile))
            {
                var snpListFile = Path.Combine(_result.FilePath, SnpListFile);
                if (!string.IsNullOrEmpty(snpListFile))
                {
                    info += FormatResultsConstants.argSnpListFile + KeyValueParameter.QuoteArg(snpListFile);
                }
            }
            if (ExportSelectedSamplesOnly)
            {
                _fileSampleListTemp = Path.GetTempFileName();
                info += FormatResultsConstants.samplesFilterOnly + KeyValueParameter.QuoteArg(_fileSampleListTemp);
            }
            info += FormatResultsConstants.argCallFormat + CallFormatList[(int)CurrentCallFormat];
            info += CheckForUniqueSNPIdentifier();

            // VCF sends the annotation file with the short chromosome name flag but no column
            // list. Here the file is quoted with _quotedPath rather than QuoteArg.
            if (!string.IsNullOrEmpty(AnnotationSelector.CurrentAnnotationFile) && IsUseAnnotation)
            {
                info += FormatResultsConstants.argAnnotFile +
                        string.Format(_quotedPath, AnnotationSelector.CurrentAnnotationFile);
                info += FormatResultsConstants.argChrShortName + true.ToString();
            }

            return info;
        }

        /// <summary>
        /// Chooses the PLINK or transposed PLINK flag. The output is a base path without extension,
        /// since the PLINK entries in _extensions are empty.
        /// </summary>
        private string FormatCmd_Ped()
        {
            string info = FormatResultsConstants.argSuitcaseFile;
            info = info + KeyValueParameter.QuoteArg(_result.FilePath);
            info = info + FormatResultsConstants.argLogFile +
                    KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) +
                                               FormatResultsConstants.logExtension);
            info += CurrentFileFormat == FileFormats.Plink ? FormatResultsConstants.argPlinkFile : FormatResultsConstants.argPlinkTFile;
            info = info + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName));

            if (IsExportUseAltSampleNames)
            {
                info += FormatResultsConstants.sampleAltName + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath,
                    "AxiomAnalysisSuiteData/SampleAttributes.txt").Replace('/', '\\'));
                info += FormatResultsConstants.sampleAltNameUsed;
            }

            if (!string.IsNullOrEmpty(SnpListFile))
            {
                var snpListFile = Path.Combine(_result.FilePath, SnpListFile);
                if (!string.IsNullOrEmpty(snpListFile))
                {
                    info += FormatResultsConstants.argSnpListFile + KeyValueParameter.QuoteArg(snpListFile);
                }
            }
            if (ExportSelectedSamplesOnly)
            {
                _fileSampleListTemp = Path.GetTempFileName();
                info += FormatResultsConstants.samplesFilterOnly + KeyValueParameter.QuoteArg(_fileSampleListTemp);
            }
            info += FormatResultsConstants.argCallFormat + CallFormatList[(int)CurrentCallFormat];
            info += CheckForUniqueSNPIdentifier();

            var annotColumns = from j in AnnotationSelector.Collection.FindAll(c => c.IsChecked) select j.Name;

            if (!string.IsNullOrEmpty(AnnotationSelector.CurrentAnnotationFile) && IsUseAnnotation)
            {
                info += FormatResultsConstants.argAnnotFile +
                        KeyValueParameter.QuoteArg(AnnotationSelector.CurrentAnnotationFile);

                string strColumns = string.Join(",", annotColumns);
                if (!string.IsNullOrEmpty(strColumns))
                {
                    info += FormatResultsConstants.argAnnotColumns + KeyValueParameter.QuoteArg(strColumns);
                }
            }

            // The pedigree file is sent whenever pedigree use is on, even if the output folder
            // changed after it was written.
            if (_isPedigreeUsed)
            {
                info = info + FormatResultsConstants.argPedigreeFile + KeyValueParameter.QuoteArg(PedigreeFile);
            }

            // Sorting by chromosome position is always the last argument for PLINK output.
            info += FormatResultsConstants.argSortByChrpos;

            return info;
        }

        /// <summary>
        /// Returns an empty string when the selected identifier is "PROBE_SET_ID" in any letter
        /// case, or is only whitespace. Otherwise it returns the identifier flag followed by the
        /// quoted identifier name.
        /// </summary>
        private string CheckForUniqueSNPIdentifier()
        {

            if (AnnotationSelector.SelectedSNPIdentifier.ToUpper() == "PROBE_SET_ID" || AnnotationSelector.SelectedSNPIdentifier.Trim() == "")
            {
                return "";
            }
            else
            {
                return FormatResultsConstants.argSnpIdentifier + KeyValueParameter.QuoteArg(AnnotationSelector.SelectedSNPIdentifier);
            }

        }
    }
}
