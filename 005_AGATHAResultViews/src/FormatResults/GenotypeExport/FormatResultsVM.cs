/*
 * Collects a genotype-export configuration from the user, turns it into a command line for
 * apt-format-result.exe, and runs that tool through an IAPT2EngineHandler while passing progress
 * and errors to the dialog service. The CurrentFileFormat setter is the hub. Switching among Txt,
 * Vcf, Plink and Plink_T enables or forces options, saves the Txt-only choices when leaving Txt
 * and restores them on return. Before the tool runs, helper files are written: a selected-sample
 * list, an additional SNP-data table, a best-probeset list and, when pedigree is chosen, a
 * tab-separated pedigree file. The FormatCmd_* builder must run before the sample list is written,
 * because it picks that file's temp name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Annotation;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.Services;
using DataAccess.TextFile;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    public class FormatResultsVM : BaseVM, IFormatResultsVM
    {
		/// <summary>
		/// Snapshot of Txt-mode choices. The annotation columns, call format, confidence and signal
		/// are saved when leaving Txt and put back by the CurrentFileFormat setter on return. The
		/// additional-data names are saved when moving to a Plink format, which unchecks them.
		/// </summary>
		private string[] _selectedAnnotationColumns;
		private string[] _selectedAdditionalDataColumns;
		private CallFormats _lastSelectedFormat;
		private bool _lastExportConfidence;
		private bool _lastExportSignal;

		private bool _hasErrorFolder;
        public bool HasErrorFolder
        {
            get { return _hasErrorFolder; }
            set
            {
                _hasErrorFolder = value;
                OnPropertyChanged(nameof(HasErrorFolder));
            }
        }

        private bool _hasErrorSnpList;
        public bool HasErrorSnpList
        {
            get { return _hasErrorSnpList; }
            set
            {
                _hasErrorSnpList = value;
                OnPropertyChanged(nameof(HasErrorSnpList));
            }
        }
        private bool _hasErrorPedigree;
        public bool HasErrorPedigree
        {
            get { return _hasErrorPedigree; }
            set
            {
                _hasErrorPedigree = value;
                OnPropertyChanged(nameof(HasErrorPedigree));
            }
        }
        private bool _hasErrorFile;
        public bool HasErrorFile
        {
            get { return _hasErrorFile; }
            set
            {
                _hasErrorFile = value;
                OnPropertyChanged(nameof(HasErrorFile));
            }
        }
        private bool _includeCallsFile;
        public bool IncludeCallsFile
        {
            get { return _includeCallsFile; }
            private set
            {
                _includeCallsFile = value;
                OnPropertyChanged(nameof(IncludeCallsFile));
            }
        }
        private bool _isCallsFileChecked;
        public bool IsCallsFileChecked
        {
            get { return _isCallsFileChecked; }
            set
            {
                _isCallsFileChecked = value;
                OnPropertyChanged(nameof(IsCallsFileChecked));
            }
        }

        private List<AdditionalDataColumnVM> _additionalDataCollection;
        public List<AdditionalDataColumnVM> AdditionalDataCollection
        {
            get { return _additionalDataCollection; }
            private set
            {
                _additionalDataCollection = value;
                OnPropertyChanged(nameof(_additionalDataCollection));
            }
        }
        /// <summary>
        /// Reads true only when the list exists, is non-empty and every item is checked, so a null
        /// or empty list always reads false. The setter pushes one value to every item.
        /// </summary>
        public bool AdditionalDataAllChecked
        {
            get
            {
                if(_additionalDataCollection != null)
                {
                    if(_additionalDataCollection.Count > 0)
                    {
                        return _additionalDataCollection.All(c => c.IsChecked);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if(_additionalDataCollection != null)
                {
                    if (_additionalDataCollection.Count > 0)
                    {
                        _additionalDataCollection.ForEach(c => c.IsChecked = value);
                    }
                    OnPropertyChanged(nameof(_additionalDataCollection));
                }
                OnPropertyChanged(nameof(AdditionalDataAllChecked));
            }
        }

        public ICommand BrowseSnpListCommand { get; }
        public ICommand BrowseOutputCommand { get; }
		public ICommand ClearSnpListCommand { get;}

		/// <summary>
		/// Pedigree field mappings handed to the PedigreeWrapperVM that IsIncludePedigree creates;
		/// the same instance is passed each time the mapping dialog opens.
		/// </summary>
		private readonly Dictionary<string, string>  _pedigreeMap;
        private readonly ISampleTableTabVM _sampleTableTab;
        private readonly ITableVM _snpSummaryTableVM;
        private readonly IConfigurationService _configurationService;
        private readonly IDialogService _dialogService;
        private readonly ILoggingService _loggingService;
        private readonly IDirectoryService _directoryService;
        private readonly IFileService _fileService;
        private readonly IAnalysisResult _result;

        /// <summary>
        /// Indexed by (int)CurrentCallFormat, so base_call sends "base_call", call_codes sends
        /// "call_code" and numeric_call_codes sends "translated".
        /// </summary>
        private readonly string[] CallFormatList = { "base_call", "call_code", "translated" };
        /// <summary>
        /// Indexed by (int)CurrentFileFormat to set Extension, so the order of this array must
        /// follow the declared order of FileFormat. An empty entry gives an output name with no
        /// suffix.
        /// </summary>
        private readonly string[] _extensions = { ".txt", "", "", ".vcf" };

		private bool _isEnableCallFormats;
		private bool _exportConfidence;
		private bool _exportSignal;
		private bool _exportSelectedSamplesOnly;
		private bool _isSeparatorBetweenAllele = true;

		/// <summary>
		/// Temp path of the selected-sample list. A FormatCmd_* method assigns it, and
		/// FormatGenotypingResults then writes the list to it.
		/// </summary>
		private string _fileSampleListTemp = string.Empty;

		private bool _isEnabledConfidence;
		private bool _isEnabledSignal;
		private bool _isEnabledAnnotationData;

		private bool _isAnnotatopnData;

		private bool _isExportUseAltSampleNames;
		private bool _isEnabledAltSampleNames;

		private bool _isExportUseAltProbesetNames;
		private bool _isEnabledAltProbesetNames;

		private bool _isEnabledSelectedSamples;

		private bool _isPedigreeEnabled;
		private bool _isPedigreeUsed;

		private bool _useBestProbeSetAsFilter;
		private bool _isSingleSampleSelected;
		private bool _isEnabledBestProbeSet = true;
		private bool _useStandardChromosomes;
		private bool _isEnabledStandardChromosomes = true;

		/// <summary>
		/// Only the directory and file services are null-checked; the other services are used
		/// directly. The order of steps matters. AnnotationSelector must exist before
		/// GetAdditionalDataCollection, which excludes annotation names. Both selection snapshots
		/// must be taken before CurrentFileFormat is set, because its Txt branch reads them.
		/// </summary>
		public FormatResultsVM(IDialogService dialogService, IConfigurationService configurationService, ILibraryService libService, ILoggingService logService, ITableVM table, IAnalysisResult result, ISampleTableTabVM sampleTab, IDirectoryService directoryService, IFileService fileService)
        {
            Ensure.NotNull(directoryService, nameof(directoryService));
            Ensure.NotNull(fileService, nameof(fileService));

            _pedigreeMap = new Dictionary<string, string>();
            _result = result;
            _dialogService = dialogService;
            _configurationService = configurationService;
            _loggingService = logService;
            _directoryService = directoryService;
            _fileService = fileService;

            AnnotationSelector = new AnnotationSelectionVM(libService, result, table, _dialogService, _configurationService) { DisplaySNPIdentifier = true };

            _snpSummaryTableVM = table;

            AdditionalDataCollection = GetAdditionalDataCollection();
			CaptureSelectedColumns();
			CaptureSelectedAdditionaDataColumns();
            
            // _sampleTableTab is still null here. The setter reaches it only through the
            // null-conditional access in AltSampleNameSetter, and AltSampleNameSetter is called
            // again once the field is assigned below.
            CurrentFileFormat = FileFormat.Txt;
			
            OutputFolder = _configurationService.ExportPath;
            BrowseSnpListCommand = new GenericCommand(OnBrowseSnpListCommand);
            BrowseOutputCommand = new GenericCommand(OnBrowseOutputCommand);
			ClearSnpListCommand = new GenericCommand(OnClearSnpListCommand);

			_sampleTableTab = sampleTab;

			// Setting the call format here overrides the default-valued format that the Txt branch
			// restored. The snapshot is then refreshed so that a later return to Txt restores
			// call_codes and the current signal and confidence flags.
			CurrentCallFormat = CallFormats.call_codes;
			_lastSelectedFormat = CurrentCallFormat;
			_lastExportSignal = ExportSignal;
			_lastExportConfidence = ExportConfidence;

			SuitcaseSnpList = result.SNPListManager.GetAllSNPListNames(new HashSet<string>()
			{
				"Recommended.ps", 
				"PolyHighResolution.ps", 
				"MonoHighResolution.ps", 
				"NoMinorHom.ps", 
				"OffTargetVariant.ps"
			});

            // default to the recommend SNP list
            var recommendPath = Path.Combine("SNPolisher", "Recommended.ps");
            // Path.Combine uses the platform separator. Replacing it with the alternate separator
            // ('/' on Windows) lets the case-insensitive substring search match list names written
            // with forward slashes. If nothing matches, SelectedSnpListFile stays null.
            recommendPath = recommendPath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            SelectedSnpListFile = SuitcaseSnpList.FirstOrDefault(s => s.Contains(recommendPath, StringComparison.InvariantCultureIgnoreCase));

            // The default pick is made before sorting, so it does not depend on list order. The
            // null inserted at the head is an empty choice. Choosing it leaves SnpListFile
            // untouched, because SelectedSnpListFile copies only non-empty values.
            SuitcaseSnpList.Sort();
            SuitcaseSnpList.Insert(0, null);
			// With isStart set, the copy-number calls option is ticked by default when a calls
			// file exists.
			CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat, true);
			IsExportUseAltSampleNames = false;

			IsExportUseAltProbesetNames = false;

			IsEnabledAltProbesetNames = HasAlternateProbesetNames();

			AltSampleNameSetter();

			// Exporting only the selected samples is offered only if some sample row is selected
			// at construction; nothing else in this class sets the flag.
			IsEnabledSelectedSamples = sampleTab.Table.FullCollection.Any(r => r.IsSelected);

            // The cached setting is read before IsEnabledBestProbeSet is assigned, so a missing
            // bestprobeset column clears the filter. Swapping the two lines would let the cached
            // value survive.
            UseBestProbeSetAsFilter = configurationService.GetCachedValue("HideSNPQCClassification") == "True";
            IsEnabledBestProbeSet = HasBestProbeset();

		}

		/// <summary>
		/// Reports whether SNPolisher\Ps.performance.txt exists under the result directory and its
		/// header has a bestprobeset column. Headings are lower-cased before the comparison, so
		/// "BestProbeSet" also counts. A missing file gives false without opening anything.
		/// </summary>
		private bool HasBestProbeset()
		{
			var result = false;
			var performanceFile = Path.Combine(_result.DirectoryPath, $"SNPolisher\\Ps.performance.txt");
            if(_fileService.Exists(performanceFile))
			{
				using(var fs = new FileStream(performanceFile,FileMode.Open,FileAccess.Read))
				using(var textFile = new TextStream(fs))
				{
					var headings = textFile.GetHeadings().Select(s => s.ToLowerInvariant()).ToArray();
					if(Array.IndexOf(headings, "bestprobeset") != -1)
					{
						result = true;
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Lists every SNP-summary column except probeset_id and any column whose key matches an
        /// annotation column name, so the two pickers never offer the same field. Each item is
        /// built with whether the column is in the table's current view. The null-conditional
        /// lookup treats a missing annotation collection as no overlap.
        /// </summary>
        private List<AdditionalDataColumnVM> GetAdditionalDataCollection()
        {
            var result = new List<AdditionalDataColumnVM>();

            foreach(var item in _snpSummaryTableVM.AllColumns)
            {
                if(item.ColumnKey == "probeset_id")
                {
                    //skip
                }
                else if (AnnotationSelector?.Collection?.FirstOrDefault(x => x.Name == item.ColumnKey) is null)
                {
                    var isVisible = _snpSummaryTableVM.CurrentColumns.FirstOrDefault(x => x.ColumnKey == item.ColumnKey) != null;
					result.Add(new AdditionalDataColumnVM(item.ColumnKey, item.ColumnName, this, isVisible));
                }

            }

            return result;
        }

		private bool HasSampleAttributes()
		{
			return _result.PartExists(Path.Combine("AxiomAnalysisSuiteData", "SampleAttributes.txt"));
		}

		private bool HasAlternateProbesetNames()
		{
			return _result.PartExists(Path.Combine("AxiomAnalysisSuiteData", "AlternateMarkerId.txt"));
		}

		/// <summary>
		/// Looks for the AxiomCN calls file first, then the AxiomCNVMix one. When a file exists,
		/// IncludeCallsFile becomes true for Vcf and false for every other format. With no file,
		/// IncludeCallsFile keeps its previous value. The change notice for IsCallsFileChecked is
		/// raised in every case.
		/// </summary>
		private void CheckForCnCallsFileAndUpdateProperty(FileFormat fileType, bool isStart = false)
		{
			var cnCallsFile = _result.FirstFilenameThatExists(Path.Combine("CNData", "AxiomCN.cnregioncalls.txt"), Path.Combine("CNData", "AxiomCNVMix.cnregioncalls.txt"));

			if(_fileService.Exists(cnCallsFile))
			{
				if(isStart)
				{
					IsCallsFileChecked = true;
				}

				if(fileType == FileFormat.Vcf)
				{
					_includeCallsFile = true;
					OnPropertyChanged(nameof(IncludeCallsFile));
				}
				else
				{
					_includeCallsFile = false;
					OnPropertyChanged(nameof(IncludeCallsFile));
				}
			}

			OnPropertyChanged(nameof(IsCallsFileChecked));
		}

        /// <summary>
        /// The filter offers .ps, .txt and .tsv files. A browsed file replaces any suitcase choice.
        /// Clearing SelectedSnpListFile afterwards does not wipe SnpListFile, since that setter
        /// copies only non-empty values.
        /// </summary>
        public void OnBrowseSnpListCommand()
        {
            if (!_dialogService.ShowSelectFileDialog("Select ProbeSet List File", "All (*.ps,*.txt,*.tsv)|*.ps;*.txt;*.tsv|Probeset List (*.ps)|*.ps|Probeset List (*.txt)|*.txt|Probeset List (*.tsv)|*.tsv", out string fileName))
                return;
            SnpListFile = fileName;
            SelectedSnpListFile = null;
        }

        /// <summary>
        /// Opens the picker at the current folder, or at the result directory when none is set.
        /// Choosing the same folder (case-insensitive) does nothing. When a pedigree file is in
        /// use, it is copied to sample_ped_info.txt in the new folder after asking before any
        /// overwrite. Cancel abandons the whole folder change, so OutputFolder and the saved
        /// ExportPath stay as they were.
        /// </summary>
        internal void OnBrowseOutputCommand()
        {
        	var initialFolder = string.IsNullOrEmpty(OutputFolder)
        		? _result.DirectoryPath
        		: OutputFolder;

            if (!_dialogService.ShowSelectFolderDialog("Select output directory", out string newFolder, initialFolder))
                return;

            if (String.Equals(newFolder, OutputFolder, StringComparison.InvariantCultureIgnoreCase))
                return;

            if (IsIncludePedigree && !string.IsNullOrEmpty(PedigreeFile))
            {
                var newPedFile = Path.Combine(newFolder, "sample_ped_info.txt");
                if(!String.Equals(newPedFile, PedigreeFile, StringComparison.OrdinalIgnoreCase))
                {
                    if(_fileService.Exists(newPedFile))
                    {
                        var message = "Pedigree File already exists." +
                                           "\n" + newPedFile + "\n\n" +
                                           "Ok to proceed and overwrite." + "\n\n" +
                                           "Cancel to abort.";

                        if(!_dialogService.ShowMessage(message, "Map Pedigree Fields", DialogButtons.OkCancel))
                            return;
                    }

                    _fileService.Copy(PedigreeFile, newPedFile, true);
                    PedigreeFile = newPedFile;
                }
            }

            OutputFolder = newFolder;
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
			private set
			{
				_isEnableCallFormats = value;
				OnPropertyChanged(nameof(IsEnabledCallFormats));
			}
		}

		public bool ExportConfidence
		{
			get { return _exportConfidence; }
			set
			{
				_exportConfidence = value;
				OnPropertyChanged(nameof(ExportConfidence));
			}
		}

		public bool ExportSignal
		{
			get { return _exportSignal; }
			set
			{
				_exportSignal = value;
				OnPropertyChanged(nameof(ExportSignal));
			}
		}

		public bool ExportSelectedSamplesOnly
		{
			get { return _exportSelectedSamplesOnly; }
			set
			{
				_exportSelectedSamplesOnly = value;
				OnPropertyChanged(nameof(ExportSelectedSamplesOnly));
			}
		}

		public bool IsEnabledConfidence
		{
			get { return _isEnabledConfidence; }
			private set
			{
				_isEnabledConfidence = value;
				OnPropertyChanged(nameof(IsEnabledConfidence));
			}
		}

		public bool IsEnabledSignal
		{
			get { return _isEnabledSignal; }
			private set
			{
				_isEnabledSignal = value;
				OnPropertyChanged(nameof(IsEnabledSignal));
			}
		}

		public bool IsEnabledAnnotationData
		{
			get { return _isEnabledAnnotationData; }
			private set
			{
				_isEnabledAnnotationData = value;
				OnPropertyChanged(nameof(IsEnabledAnnotationData));
			}
		}

		/// <summary>
		/// Any change to annotation use also clears the pedigree error flag.
		/// </summary>
		public bool IsUseAnnotation
		{
			get { return _isAnnotatopnData; }
			set
			{
				_isAnnotatopnData = value;
				OnPropertyChanged(nameof(IsUseAnnotation));
                HasErrorPedigree = false;
			}
		}

		public bool IsExportUseAltSampleNames
		{
			get { return _isExportUseAltSampleNames; }
			set
			{
				SetField(ref _isExportUseAltSampleNames, value, "IsExportUseAltSampleNames");
			}
		}

		/// <summary>
		/// Disabling also forces the export flag off, so an unavailable option cannot stay
		/// selected.
		/// </summary>
		public bool IsEnabledAltSampleNames
		{
			get { return _isEnabledAltSampleNames; }
			private set
			{
				SetField(ref _isEnabledAltSampleNames, value, "IsEnabledAltSampleNames");
				if (!value)
				{
					IsExportUseAltSampleNames = false;
				}
			}
		}

		public bool IsExportUseAltProbesetNames
		{
			get { return _isExportUseAltProbesetNames; }
			set
			{
				SetField(ref _isExportUseAltProbesetNames, value, "IsExportUseAltProbesetNames");
			}
		}

		/// <summary>
		/// As with sample names, disabling alternate probeset names also turns their export flag
		/// off.
		/// </summary>
		public bool IsEnabledAltProbesetNames
		{
			get { return _isEnabledAltProbesetNames; }
			internal set
			{
				_isEnabledAltProbesetNames = value;
				OnPropertyChanged(nameof(IsEnabledAltProbesetNames));
				if (!value)
				{
					IsExportUseAltProbesetNames = false;
				}
			}
		}

		public bool IsEnabledSelectedSamples
		{
			get { return _isEnabledSelectedSamples; }
			private set
			{
				_isEnabledSelectedSamples = value;
				OnPropertyChanged(nameof(IsEnabledSelectedSamples));
			}
		}

		/// <summary>
		/// Alternate sample names are offered only when the result has
		/// AxiomAnalysisSuiteData/SampleAttributes.txt, the format is not Plink_T, and the sample
		/// table has a column named exactly "Alternate Sample Name" (case-sensitive). A null sample
		/// tab gives false. Any false outcome also clears IsExportUseAltSampleNames through that
		/// setter.
		/// </summary>
		private void AltSampleNameSetter()
		{
			if (HasSampleAttributes() && CurrentFileFormat != FileFormat.Plink_T)
			{
				IsEnabledAltSampleNames = _sampleTableTab?.Table.AllColumns.FirstOrDefault(c => c.ColumnName.Equals("Alternate Sample Name")) != null;
			}
			else
			{
				IsEnabledAltSampleNames = false;
			}
		}

		/// <summary>
		/// Every change re-evaluates alternate sample names.
		/// </summary>
		public bool IsPedigreeEnabled
		{
			get { return _isPedigreeEnabled; }
			set
			{
				_isPedigreeEnabled = value;
				OnPropertyChanged(nameof(IsPedigreeEnabled));
				AltSampleNameSetter();
			}
		}

        public bool IsSeparatorBetweenAlleles
		{
			get { return _isSeparatorBetweenAllele; }
			set
			{
				_isSeparatorBetweenAllele = value;
				OnPropertyChanged(nameof(IsSeparatorBetweenAlleles));
			}
		}

		/// <summary>
		/// Turning pedigree on runs a mapping workflow. It needs sample_attribute_ columns, and
		/// without them it warns and reverts. It then shows the mapping dialog and writes a
		/// tab-separated file to the temp directory, which is copied to sample_ped_info.txt in
		/// OutputFolder. Cancel, a declined overwrite or a write error leaves pedigree off. Those
		/// paths change the backing field directly, so the setter does not run again.
		/// </summary>
		public bool IsIncludePedigree
        {
            get { return _isPedigreeUsed; }
            set
            {
                _isPedigreeUsed = value;
				OnPropertyChanged(nameof(IsIncludePedigree));

                if (_isPedigreeUsed)
                {
                    List<ColumnVM> pedigreeCollection = _sampleTableTab.Table.AllColumns.Where(c => c.ColumnKey.StartsWith("sample_attribute_")).ToList();

                    if (!pedigreeCollection.Any())
                    {
                        _dialogService.ShowMessage("Pedigree information was not found. Please import sample information and try again.", "Export Genotyping Data", DialogButtons.Ok);

                        // In this revert path, annotation use is forced on and the off state is
                        // announced explicitly, because the field was already set true and
                        // notified above.
                        IsUseAnnotation = true;
                        HasErrorPedigree = false;
                        _isPedigreeUsed = false;
                        OnPropertyChanged(nameof(IsIncludePedigree));
                        AltSampleNameSetter();
                        return;
                    }
                    // The sample ID column feeds the "Sample Filename" field. First throws if the
                    // table has no ID column.
                    var filenameCol = _sampleTableTab.Table.AllColumns.First(c=>c.ColumnType == ColumnType.ID);

                    PedigreeMapperView view = new PedigreeMapperView { DataContext = new PedigreeWrapperVM(_dialogService, filenameCol, pedigreeCollection, _pedigreeMap) };
                    if (_dialogService.ShowDialog("Map Pedigree Fields", view, DialogButtons.OkCancel, 325, 250, true))
                    {
                        PedigreeWrapperVM vm = view.DataContext as PedigreeWrapperVM;

                        // Every key starts at 0, and GetMappedColumn replaces it with an index
                        // into the retriever list built below. In that list, 0 is the ID column
                        // and mapped attribute columns start at 1. The loop walks a copy of the
                        // keys because the dictionary is updated inside it.
                        IDictionary<string, int> colIndMap = GetPedigreeColumns();
                        var colNames = pedigreeCollection.Select(c => c.ColumnName).ToList();

                        foreach (string key in new List<string>(colIndMap.Keys))
                        {
                            colIndMap[key] = GetMappedColumn(key, vm, colNames);
                        }

						// The temp file is written first and copied over the output path only
						// after a complete write, so a failed write leaves an existing output
						// pedigree file unchanged.
						PedigreeFile = Path.Combine(OutputFolder, "sample_ped_info.txt");
						var tempPed = Path.Combine(_configurationService.TempDirectory, "sample_ped_info.txt");
						try
						{
							if(_fileService.Exists(PedigreeFile))
							{
								var message = "Pedigree File already exists." +
											  "\n" + PedigreeFile + "\n\n" +
											  "Ok to proceed and overwrite." + "\n\n" +
											  "Cancel to go back and change.";

								if(!_dialogService.ShowMessage(message, "Map Pedigree Fields", DialogButtons.OkCancel))
								{
									HasErrorPedigree = false;
									_isPedigreeUsed = false;
									AltSampleNameSetter();
									return;
								}
							}

							using (StreamWriter sw = _fileService.GetStreamWriter(tempPed))
							{
								// The header and every row iterate the same dictionary, so the
								// values line up under their headings.
								string headerLine = string.Join("\t", colIndMap.Keys);
								sw.WriteLine(headerLine);

								List<IValueRetriever<string>> pedigreeVRCollection = pedigreeCollection.Select(c => c.GetStringValueRetriever()).ToList();
								pedigreeVRCollection.Insert(0, filenameCol.GetStringValueRetriever());

								// Writes one line per sample in the full table, not just the
								// selected ones.
								foreach (RowVM item in _sampleTableTab.Table.FullCollection)
								{
									var outputVals = new string[colIndMap.Count];
									int valIndex = 0;
									foreach (var kvp in colIndMap)
									{
										var cellValue = "";
										pedigreeVRCollection[kvp.Value].TryGetValue(item, out cellValue);
										outputVals[valIndex++] = cellValue;
									}

									sw.WriteLine(string.Join("\t", outputVals));
								}

								sw.Close();
							}

							HasErrorPedigree = false;
							_fileService.Copy(tempPed, PedigreeFile, true);
						}
						catch (Exception e)
						{
							_dialogService.Message = e.Message;
							_dialogService.ShowMessage(e.Message, "Export Genotyping Data", DialogButtons.Ok);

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

				AltSampleNameSetter();
            }
        }

		public bool UseBestProbeSetAsFilter
		{
			get { return _useBestProbeSetAsFilter; }
			set
			{
				_useBestProbeSetAsFilter = value;
				OnPropertyChanged(nameof(UseBestProbeSetAsFilter));
			}
		}

		/// <summary>
		/// Disabling best probesets also clears the filter, so the export cannot ask for a list
		/// that cannot be built.
		/// </summary>
		public bool IsEnabledBestProbeSet	
		{
			get	{ return _isEnabledBestProbeSet; }
			private set
			{
				_isEnabledBestProbeSet = value;
				OnPropertyChanged(nameof(IsEnabledBestProbeSet));
				if(!value)
				{
					UseBestProbeSetAsFilter = false;
				}
			}
		}

        public bool IsSingleSampleSelected
        {
            get { return _isSingleSampleSelected; }
            set { SetField(ref _isSingleSampleSelected, value, "IsSingleSampleSelected"); }
        }

		public bool UseStandardChromosomes
		{
			get { return _useStandardChromosomes; }
			set { SetField(ref _useStandardChromosomes, value, "UseStandardChromosomes"); }
		}

		/// <summary>
		/// Disabling the standard-chromosome option also turns it off.
		/// </summary>
		public bool IsEnabledStandardChromsomes
		{
			get { return _isEnabledStandardChromosomes; }
			private set
			{
				_isEnabledStandardChromosomes = value;
				OnPropertyChanged(nameof(IsEnabledStandardChromsomes));
				if(!value)
				{
					UseStandardChromosomes = false;
				}
			}
		}

		/// <summary>
		/// Maps a pedigree field to the chosen sample-attribute column and returns that column's
		/// position plus one, because slot 0 of the retriever list holds the ID column. For
		/// example, with colNames {"Family", "Gender"} and vm.Sex set to "gender", the match is at
		/// index 1 (case-insensitive) and the result is 2. "Sample Filename", unknown fields and
		/// unmatched or unassigned choices all return 0, which reads the ID column.
		/// </summary>
		private static int GetMappedColumn(string p, PedigreeWrapperVM vm, IReadOnlyList<string> colNames)
        {
            string assignedCol = null;

            switch (p)
            {
                case "Family_ID":
                    assignedCol = vm.FamilyID;
                    break;
                case "Individual_ID":
                    assignedCol = vm.IndividualID;
                    break;
                case "Father_ID":
                    assignedCol = vm.PaternalID;
                    break;
                case "Mother_ID":
                    assignedCol = vm.MaternalID;
                    break;
                case "Sex":
                    assignedCol = vm.Sex;
                    break;
                case "Affection Status":
                    assignedCol = vm.AffectionStatus;
                    break;
                default:
                    return 0;
            }

            for (int i = 0; i < colNames.Count; i++)
            {
                if (string.Equals(assignedCol, colNames[i], StringComparison.InvariantCultureIgnoreCase))
                {
                    return i + 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// The keys become the pedigree header and set the column order of each row. Every value
        /// starts at 0 until GetMappedColumn fills it in.
        /// </summary>
        private static IDictionary<string, int> GetPedigreeColumns()
        {
            var colOrder = new Dictionary<string, int>
            {
                {"Sample Filename", 0},
                {"Family_ID", 0},
                {"Individual_ID", 0},
                {"Father_ID", 0},
                {"Mother_ID", 0},
                {"Sex", 0},
                {"Affection Status", 0},
            };

            return colOrder;
        }

		public IAnnotationSelectionVM AnnotationSelector { get; set; }

		private FileFormat _currentFileFormat;
		/// <summary>
		/// Extension is looked up from _extensions before any branch runs. Txt restores the saved
		/// call format, signal, confidence and annotation picks. Vcf and Plink first save those Txt
		/// choices when leaving Txt, then turn off confidence, signal, call-format selection and
		/// annotation checks. The Plink formats also enable pedigree and uncheck all
		/// additional-data columns, after saving them when coming from Txt or Vcf.
		/// </summary>
		public FileFormat CurrentFileFormat
        {
            get { return _currentFileFormat; }
            set
            {
                var lastFileType = _currentFileFormat;
                _currentFileFormat = value;
				OnPropertyChanged(nameof(CurrentFileFormat));
                Extension = _extensions[(int)_currentFileFormat];

                if (_currentFileFormat == FileFormat.Txt)
				{
					IsEnabledConfidence = true;
					IsEnabledSignal = true;
					IsEnabledAnnotationData = true;

					IsPedigreeEnabled = false;
					IsIncludePedigree = false;

					IncludeCallsFile = false;
					IsEnabledCallFormats = true;
					AnnotationSelector.ShowAsEnabled = true;

					// IsEnabledAnnotationData is set true above and false here, but the
					// CurrentCallFormat assignment below sets it again from the call format, so
					// that assignment decides the final value.
					IsEnabledAnnotationData = false;
					IsUseAnnotation =  true;

					CurrentCallFormat = _lastSelectedFormat;
					ExportSignal = _lastExportSignal;
					ExportConfidence = _lastExportConfidence;

					OnPropertyChanged(nameof(CurrentCallFormat));

					// populate selections if its necessary
					UpdateAnnotationSelectorStateForTxt();
					// Vcf leaves the additional-data checks alone, so they need restoring only
					// when arriving from a Plink format, whose branch cleared them.
					if(lastFileType != FileFormat.Vcf)
					{
						UpdateAdditionalDataStateForTxt();
					}

					CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat);
				}
                else if (_currentFileFormat == FileFormat.Vcf)
				{
					// In the same way, checks are restored only when arriving from a Plink format;
					// coming from Txt they are still in place.
					if(lastFileType != FileFormat.Txt)
					{
						UpdateAdditionalDataStateForTxt();
					}

					CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat);

					// necessary to capture the choices at time of exit from txt (which will have to be resurrected later)
					if(lastFileType == FileFormat.Txt)
					{
						// AnnotationSelector.AllChecked = false below clears the annotation
						// checks, so they must be saved first.
						CaptureSelectedColumns();
						_lastSelectedFormat = CurrentCallFormat;
						_lastExportSignal = ExportSignal;
						_lastExportConfidence = ExportConfidence;
					}

					// vcf has defaults, mostly predetermined for us
					ExportConfidence = false;
					ExportSignal = false;
					IsEnabledConfidence = false;
					IsEnabledSignal = false;
					IsPedigreeEnabled = false;
					IsIncludePedigree = false;
					IsEnabledCallFormats = false;

					AnnotationSelector.AllChecked = false;
					AnnotationSelector.ShowAsEnabled = true;
					IsUseAnnotation = true;

				}
                else if (_currentFileFormat == FileFormat.Plink || _currentFileFormat == FileFormat.Plink_T)
				{
					CheckForCnCallsFileAndUpdateProperty(CurrentFileFormat);

					IncludeCallsFile = false;

					// necessary to capture the choices at time of exit from txt
					if(lastFileType == FileFormat.Txt)
					{
						_lastSelectedFormat = CurrentCallFormat;
						_lastExportSignal = ExportSignal;
						_lastExportConfidence = ExportConfidence;
						CaptureSelectedColumns();
					}
					// Moving between the two Plink formats finds the checks already cleared, and
					// capturing again would overwrite the saved names with an empty list.
					if(lastFileType == FileFormat.Txt || lastFileType == FileFormat.Vcf)
					{
						CaptureSelectedAdditionaDataColumns();
					}

					// ped has defaults, mostly predetermined for us
					if(IsIncludePedigree)
					{
						IsIncludePedigree = false;
					}
					ExportConfidence = false;
					ExportSignal = false;
					IsEnabledConfidence = false;
					IsEnabledSignal = false;
					IsEnabledAnnotationData = false;
					IsUseAnnotation = true;
					IsPedigreeEnabled = true;
					IsEnabledCallFormats = false;

					AnnotationSelector.AllChecked = false;
					AnnotationSelector.ShowAsEnabled = false;
					AdditionalDataAllChecked = false;
				}
				// Plink_T disables alternate sample names, so this runs after every branch.
				AltSampleNameSetter();
            }
        }

		/// <summary>
		/// Restores the saved annotation picks when the selector has columns. If the snapshot is
		/// empty, it is first retaken from the current checks. With nothing to restore, annotation
		/// output is turned off and the selector is shown disabled.
		/// </summary>
		private void UpdateAnnotationSelectorStateForTxt()
		{
			if(AnnotationSelector.Collection != null)
			{
				if(AnnotationSelector.Collection.Count > 0)
				{
					if(_selectedAnnotationColumns.Length == 0)
					{
						CaptureSelectedColumns();
					}
					if(_selectedAnnotationColumns != null && _selectedAnnotationColumns.Length > 0)
					{
						AnnotationSelector.SetSelectedColumns(_selectedAnnotationColumns);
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
		}

		/// <summary>
		/// Does the same restore for additional-data columns. An empty snapshot is retaken first,
		/// and if nothing is selected every item is unchecked.
		/// </summary>
		private void UpdateAdditionalDataStateForTxt()
		{
			if(_additionalDataCollection != null)
			{
				if(_additionalDataCollection.Count > 0)
				{
					if(_selectedAdditionalDataColumns.Length == 0)
					{
						CaptureSelectedAdditionaDataColumns();
					}
					if(_selectedAdditionalDataColumns != null && _selectedAdditionalDataColumns.Length > 0)
					{
						SetSelectedAdditionalDataColumns(_selectedAdditionalDataColumns);
					}
					else
					{
						AdditionalDataAllChecked = false;
					}
				}
				else
				{
					AdditionalDataAllChecked = false;
				}
			}
		}

		/// <summary>
		/// Only checks items. Names not in the list are ignored, and items already checked are
		/// never unchecked. For example, selectedCols {"a","c"} over items a, b and c checks a and
		/// c and leaves b as it was.
		/// </summary>
		public void SetSelectedAdditionalDataColumns(string[] selectedCols)
		{
			foreach(var item in _additionalDataCollection)
			{
				foreach(var col in selectedCols)
				{
					if(item.Name == col)
					{
						item.IsChecked = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Lets code elsewhere in the assembly refresh the aggregate checkbox; each
		/// AdditionalDataColumnVM receives this instance in its constructor.
		/// </summary>
		internal void RaiseAdditionalDataAllCheckedPropertyChanged()
		{
			OnPropertyChanged(nameof(AdditionalDataAllChecked));
		}

		public enum CallFormats { base_call, call_codes, numeric_call_codes }
        private CallFormats _currentCallFormat;
        /// <summary>
        /// base_call always forces annotation on and locks the option. The other formats turn
        /// annotation on only when the annotation selector has columns, and unlock the option.
        /// </summary>
        public CallFormats CurrentCallFormat
        {
            get { return _currentCallFormat; }
            set
            {
                _currentCallFormat = value;
                OnPropertyChanged(nameof(CurrentCallFormat));

                if (_currentCallFormat == CallFormats.base_call)
                {
                    IsUseAnnotation = true;
					IsEnabledAnnotationData = false;

				}
				else
				{
					IsUseAnnotation = false;
					if ((AnnotationSelector.Collection != null) && AnnotationSelector.Collection.Count > 0)
					{
						IsUseAnnotation = true;
					}

					IsEnabledAnnotationData = true;
				}
            }
        }

		private string _outputFolder;
		public string OutputFolder
        {
            get
            {
                return _outputFolder;
            }
            // The error flags clear only when SetField returns true, so assigning the same folder
            // keeps them.
            set
            {
                if (SetField(ref _outputFolder, value, nameof(OutputFolder)))
                {
                    HasErrorFolder = false;
                    HasErrorFile = false;
                }
            }
        }

        private string _outputName;
        public string OutputName
        {
            get { return _outputName; }
            set
            {
                _outputName = value;
                OnPropertyChanged(nameof(OutputName));
                HasErrorFile = false;
                HasErrorFolder = false;
            }
        }

        private string _snpListFile;
        public string SnpListFile
        {
            get
            {
                return _snpListFile;
            }
            set
            {
                _snpListFile = value;
                OnPropertyChanged(nameof(SnpListFile));
                HasErrorSnpList = false;
            }
        }

        private string _extension;
        public string Extension
        {
            get { return _extension; }
            private set { _extension = value; OnPropertyChanged(nameof(Extension)); }
        }

        private string _pedigreeFile;
        public string PedigreeFile
        {
            get { return _pedigreeFile; }
            set
            {
                _pedigreeFile = value;
                OnPropertyChanged(nameof(PedigreeFile));
            }
        }


        private List<string> _suitcaseSnpList;
        public List<string> SuitcaseSnpList
        {
            get { return _suitcaseSnpList; }
            set { _suitcaseSnpList = value; OnPropertyChanged(nameof(SuitcaseSnpList)); }
        }

        private string _selectedSnpListFile;
        /// <summary>
        /// A non-empty pick is copied to SnpListFile. Null or empty leaves SnpListFile unchanged,
        /// which is how a browsed file survives SelectedSnpListFile being cleared.
        /// </summary>
        public string SelectedSnpListFile
        {
            get { return _selectedSnpListFile; }
            set
            {
                _selectedSnpListFile = value;
                OnPropertyChanged(nameof(SelectedSnpListFile));
                if (!string.IsNullOrEmpty(value))
                    SnpListFile = _selectedSnpListFile;
            }
        }

        private const string _quotedPath = "\"{0}\"";
        /// <summary>
        /// Returns silently when the folder or name is blank. The additional-data file is rewritten
        /// or deleted first, so the tool only sees the current selection. The argument string is
        /// built before the sample list is written, because the builder picks that file's temp
        /// name. Failures inside the try are logged and shown, and the engine-handler events are
        /// detached in finally.
        /// </summary>
        public void FormatGenotypingResults()
        {
            if (string.IsNullOrWhiteSpace(OutputFolder) || string.IsNullOrWhiteSpace(OutputName))
                return;

            if (IsAnyAdditionalDataColumnChecked)
            {
                SaveAdditionalDataColumns();
            }
            else
            {
                // remove any additional data selections, if any
                if (_fileService.Exists(AdditionalDataFilename))
                {
                    _fileService.Delete(AdditionalDataFilename);
                }
            }

            // Stays null if the exe check fails or an earlier step throws, so finally detaches
            // only from a resolved handler.
            IAPT2EngineHandler aptEngineHandler = null;

            try
            {
                // The tool must sit in the application base directory. If it is missing, the
                // method logs, tells the user and stops before touching the result.
                var exePath = _directoryService.BaseDirectory;
                exePath = Path.Combine(exePath, "apt-format-result.exe");
                if(!_fileService.Exists(exePath))
                {
                    var msg = $"The system cannot find the file \"{exePath}\". Export could not be run.";
                    _loggingService.Error(msg);
                    _dialogService.ShowMessage(msg, "Export Genotyping Data", DialogButtons.Ok);
                    return;
                }
                // The path is wrapped in double quotes so that spaces in it survive.
                exePath = string.Format(_quotedPath, exePath);

                aptEngineHandler = Bootstrapper.Resolve<IAPT2EngineHandler>();
                aptEngineHandler.GuiStatusMessage += OnGuiStatusMessages;
                aptEngineHandler.ProgressChanged += OnProgressChanged;
                aptEngineHandler.ProgressStart += OnProgressStart;
                aptEngineHandler.ProgressEnd += OnProgressEnd;
                aptEngineHandler.ErrorStatusMessage += OnErrorStatusmessage;

                _dialogService.Message = "Updating Batch files, please wait. This may take a few minutes...";

                _result.ProgressChanged += OnProgressChanged;
                _result.Disconnect();
                
                string s = string.Empty;
                // Any other format leaves the argument string empty.
                if (CurrentFileFormat == FileFormat.Txt)
                    s = FormatCmd_Txt();
                else if (CurrentFileFormat == FileFormat.Vcf)
                    s = FormatCmd_Vcf();
                else if (CurrentFileFormat == FileFormat.Plink || CurrentFileFormat == FileFormat.Plink_T)
                    s = FormatCmd_Ped();

				// The list has a "cel_files" header and then one selected sample ID per line. It
				// is written to the temp file named in the arguments.
				if(ExportSelectedSamplesOnly)
				{
					var selectedSamples = _sampleTableTab.Table.FullCollection.Where(r => r.IsSelected).Select(i=>i.ID);
					using (StreamWriter sw = new StreamWriter(_fileSampleListTemp, false))
						sw.Write("cel_files\n" + String.Join("\n", selectedSamples));
				}

                _loggingService.Information("Info " + exePath + "  " + s);
                _dialogService.Message = "Calling Format Results ...";
                _dialogService.Progress = 0;
                aptEngineHandler.RunApt2Exe(exePath, s, true);
                _dialogService.Message = null;
                // The output folder is opened only after RunApt2Exe returns without throwing.
                ResourcesUtils.OpenFolderInExplorer(OutputFolder); 
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                _loggingService.Error(ex.Message);
                _dialogService.Message = null;
                _dialogService.ShowMessage(ex.Message, "Export Genotyping Data", DialogButtons.Ok);
            }
            finally
            {
                if (aptEngineHandler != null)
                {
                aptEngineHandler.GuiStatusMessage -= OnGuiStatusMessages;
                aptEngineHandler.ErrorStatusMessage -= OnErrorStatusmessage;
                aptEngineHandler.ProgressChanged -= OnProgressChanged;
                aptEngineHandler.ProgressStart -= OnProgressStart;
                aptEngineHandler.ProgressEnd -= OnProgressEnd;
                }
            }
        }

		/// <summary>
		/// Writes a tab-separated table whose header holds column display names with probeset_id
		/// first, followed by one line per SNP-summary row. Strings and bools are read as strings.
		/// Every numeric kind is read through the float retriever and written with float.ToString
		/// under the current culture. Any other value type throws NotSupportedException.
		/// </summary>
		private void SaveAdditionalDataColumns()
		{
			using(var sw = _fileService.GetStreamWriter(AdditionalDataFilename))
			{
				// Checked names are resolved to columns by key; names with no matching column are
				// dropped.
				var selectedCols = AdditionalDataCollection.Where(x=>x.IsChecked).Select(x => _snpSummaryTableVM.AllColumns.FirstOrDefault(y => y.ColumnKey == x.Name)).Where(x=>x != null).ToList();
				selectedCols.Insert(0, _snpSummaryTableVM.AllColumns.FirstOrDefault(y => y.ColumnKey == "probeset_id"));
				var headingLine = string.Join("\t", selectedCols.Select(x => x.ColumnName));
				sw.WriteLine(headingLine);

				foreach(var row in _snpSummaryTableVM.FullCollection)
				{
					var values = new List<string>();
					foreach(var col in selectedCols)
					{
						switch(col.ValueType)
						{
							case SupportedColumnValueType.String:
							case SupportedColumnValueType.Bool:
								string val;
								col.GetStringValueRetriever().TryGetValue(row, out val);
								values.Add(val);
								break;
							case SupportedColumnValueType.Float:
							case SupportedColumnValueType.Double:
							case SupportedColumnValueType.Int:
							case SupportedColumnValueType.Long:
								float valD;
								col.GetFloatValueRetriever().TryGetValue(row, out valD);
								values.Add(valD.ToString());
								break;
							default:
								throw new NotSupportedException(string.Format("The value type {0} is not supported.", col.ValueType));
						}
					}

					var line = string.Join("\t", values);
					sw.WriteLine(line);
				}
			}
		}

		/// <summary>
		/// Leaves the snapshot unchanged when the selector has no collection.
		/// </summary>
		private void CaptureSelectedColumns()
		{
			if (AnnotationSelector.Collection != null)
			{
				_selectedAnnotationColumns = AnnotationSelector.GetCheckedColumns().ToArray();
			}
		}

		private void CaptureSelectedAdditionaDataColumns()
		{
			if(_additionalDataCollection != null)
			{
				_selectedAdditionalDataColumns = GetCheckedAdditionalDataColumns().ToArray();
			}
		}

		/// <summary>
		/// Returns the Name (the column key) of each checked item, in list order.
		/// </summary>
		public IEnumerable<string> GetCheckedAdditionalDataColumns()
		{
			return _additionalDataCollection.FindAll(c=>c.IsChecked).Select(i=>i.Name);
		}

        private void OnProgressEnd(object sender, EventArgs e)
        {
            _dialogService.Progress = 0;
        }

        private void OnProgressStart(object sender, DataAccess.CommonEventArgs.ProgressStartEventArgs e)
        {
            _dialogService.Progress = 0;
        }

        /// <summary>
        /// Progress and status from both the engine handler and the analysis result come through
        /// here.
        /// </summary>
        private void OnProgressChanged(object sender, DataAccess.CommonEventArgs.ProgressEventArgs e)
        {
            _dialogService.Progress = e.Progress;
            _dialogService.Message = e.Status;
        }

        private void OnGuiStatusMessages(object sender, DataAccess.CommonEventArgs.GuiStatusMessageEventArgs e)
        {
            _dialogService.Message = e.Message;
        }

        /// <summary>
        /// Appends the path of the run's log (OutputName.log in OutputFolder) to the tool's
        /// message. If building or showing that message throws, the bare message is shown instead.
        /// </summary>
        private void OnErrorStatusmessage(object sender, DataAccess.CommonEventArgs.ErrorStatusMessageEventArgs e)
        {
            try
            {
                _dialogService.Message = e.Message;
                string msg = e.Message + "\n\nPlease review the following log for more information:\n" + string.Format(_quotedPath,Path.Combine(OutputFolder, OutputName + ".log"));
                _loggingService.Information(msg);
                _dialogService.ShowMessage(msg, "Export Genotyping Data", DialogButtons.Ok);
            }
            catch
            {
                _dialogService.Message = e.Message;
                _dialogService.ShowMessage(e.Message, null, DialogButtons.Ok);
            }
        }

		/// <summary>
		/// Argument order is batch folder, then log file, then output file, which is
		/// OutputFolder/OutputName plus Extension. For example, folder C:\out and name run1 give
		/// C:\out\run1.log and C:\out\run1 followed by the Txt extension. Optional switches follow
		/// for single samples, alternate names, SNP list, confidence, signal (log ratio and
		/// strength), allele divider, sample filter, call format, SNP identifier, annotation,
		/// additional data and standard chromosomes.
		/// </summary>
		private string FormatCmd_Txt()
		{
            string s = "--batch-folder ";
			s += KeyValueParameter.QuoteArg(_result.FilePath);
			s = s + " --log-file " + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + ".log");
			s += " --export-txt-file ";

			s += KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + Extension);

            if (IsSingleSampleSelected)
            {
                s += " --export-single-samples ";
            }

            if (IsExportUseAltSampleNames)
            {
                // Forward slashes are turned into backslashes in the attribute file path.
                s = s + " --sample-attributes-file " + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData", "SampleAttributes.txt").Replace('/', '\\'));
                s += " --export-alternate-sample-names";
            }

            if (IsExportUseAltProbesetNames)
            {
                s = s + " --export-alternate-probeset-ids " + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData", "AlternateMarkerId.txt").Replace('/', '\\'));
            }

			s = AddSNPListCmd(s);
			if (ExportConfidence)
				s += " --export-confidence";
			if (ExportSignal)
			{
				s += " --export-log-ratio";
				s += " --export-strength";
			}

			// The divider switch applies only to base calls. With the separator off, it is passed
			// an explicit False.
			if (CurrentCallFormat == CallFormats .base_call)
			{
                if (!IsSeparatorBetweenAlleles)
                    s += " --enable-divider  False";
                else
                    s += " --enable-divider ";
            }

            if(ExportSelectedSamplesOnly)
			{
				// Path.GetTempFileName creates an empty file and returns its name;
				// FormatGenotypingResults fills it after this method returns.
				_fileSampleListTemp = Path.GetTempFileName();
				s = s + " --sample-filter-file " + KeyValueParameter.QuoteArg(_fileSampleListTemp);
			}

			s = s + " --export-call-format " + CallFormatList[(int)CurrentCallFormat];

            s += CheckForUniqueSNPIdentifier();

            if (IsUseAnnotation)
            {
				// get the selected columns
				IEnumerable<string> fields = AnnotationSelector.Collection.FindAll(c => c.IsChecked).Select(j => j.Name);

				// The annotation file and columns are passed only when an annotation file is set.
				// --export-chr-shortname is added only when at least one annotation column is
				// checked, unlike in the Vcf and Plink builders.
				if (!string.IsNullOrEmpty(AnnotationSelector.CurrentAnnotationFile) && IsUseAnnotation)
                {
                    s = s + " --annotation-file " + KeyValueParameter.QuoteArg(AnnotationSelector.CurrentAnnotationFile);
					// Append the selected annotations
					string columns = string.Join(",", fields);

					if (!string.IsNullOrEmpty(columns))
					{
						s = s + " --annotation-columns " + KeyValueParameter.QuoteArg(columns);
						s = s + " --export-chr-shortname " + true.ToString();
					}
				}
            }

			if(IsAnyAdditionalDataColumnChecked)
			{
				s = s + " --additional-snp-information-file " + KeyValueParameter.QuoteArg(AdditionalDataFilename);
			}

			if (UseStandardChromosomes)
            {
                s += " --exclude-unknown-chr ";
            }

			return s;
		}

		/// <summary>
		/// Has the same shape as the Txt builder but writes a VCF file, can attach a copy-number
		/// region calls file, and has no confidence, signal or divider switches. When the calls
		/// option is on but no calls file exists, the switch is left out and only a log line
		/// records it.
		/// </summary>
		private string FormatCmd_Vcf()
		{
            string s = "--batch-folder ";
            s += KeyValueParameter.QuoteArg(_result.FilePath);
            s = s + " --log-file " + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + ".log");
			s += " --export-vcf-file ";
			s += KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + Extension);

            if (IsSingleSampleSelected)
            {
                s += " --export-single-samples ";
            }

            if (IsExportUseAltSampleNames){
                s = s + " --sample-attributes-file " + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData", "SampleAttributes.txt").Replace('/', '\\'));
                s += " --export-alternate-sample-names";
            }

            if (IsExportUseAltProbesetNames)
            {
                s = s + " --export-alternate-probeset-ids " + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData", "AlternateMarkerId.txt").Replace('/', '\\'));
            }

			if(IsCallsFileChecked)
			{
				var cnCallsFile = _result.FirstFilenameThatExists(Path.Combine("CNData", "AxiomCN.cnregioncalls.txt"), Path.Combine("CNData", "AxiomCNVMix.cnregioncalls.txt"));

				if(_fileService.Exists(cnCallsFile))
				{
					s = s + " --cn-region-calls-file " + KeyValueParameter.QuoteArg(cnCallsFile);
				}
				else
				{
					_loggingService.Information("@@@@@@@@@ file does not exist " + cnCallsFile);
				}
			}

			s = AddSNPListCmd(s);

			if(ExportSelectedSamplesOnly)
			{
				_fileSampleListTemp = Path.GetTempFileName();
				s = s + " --sample-filter-file " + KeyValueParameter.QuoteArg(_fileSampleListTemp);
			}

			s = s + " --export-call-format " + CallFormatList[(int) CurrentCallFormat];

            s += CheckForUniqueSNPIdentifier();

            if (!string.IsNullOrEmpty(AnnotationSelector.CurrentAnnotationFile) && IsUseAnnotation)
            {
                // Here the annotation path is wrapped in plain double quotes through _quotedPath.
                // --export-chr-shortname True is added whenever an annotation file is passed.
                s = s + " --annotation-file " + String.Format(_quotedPath, AnnotationSelector.CurrentAnnotationFile);

				// Append the selected annotations
				IEnumerable<string> fields = AnnotationSelector.Collection.FindAll(c => c.IsChecked).Select(j => j.Name);
				string columns = string.Join(",", fields);

				if (!string.IsNullOrEmpty(columns))
				{
					s = s + " --annotation-columns " + KeyValueParameter.QuoteArg(columns);
				}
				s = s + " --export-chr-shortname " + true.ToString();

			}

			if (IsAnyAdditionalDataColumnChecked)
			{
				s = s + " --additional-snp-information-file " + KeyValueParameter.QuoteArg(AdditionalDataFilename);
			}

			if (UseStandardChromosomes)
            {
                s += " --exclude-unknown-chr ";
            }

			return s;
		}

		/// <summary>
		/// The output path has no extension, and the switch chooses PLINK or PLINK-T output from
		/// the current format. The pedigree file is passed only while pedigree is in use, and
		/// sorting by chromosome position is always requested at the end.
		/// </summary>
		private string FormatCmd_Ped()
		{
			string s = "--batch-folder ";
			s += KeyValueParameter.QuoteArg(_result.FilePath);
			s = s + " --log-file " + KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName) + ".log");
			s += CurrentFileFormat == FileFormat.Plink ? " --export-plink-file " : " --export-plinkt-file ";
			s += KeyValueParameter.QuoteArg(Path.Combine(OutputFolder, OutputName));

            if (IsSingleSampleSelected)
            {
                s += " --export-single-samples ";
            }

            if (IsExportUseAltProbesetNames)
            {
                s = s + " --export-alternate-probeset-ids " + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData", "AlternateMarkerId.txt").Replace('/', '\\'));
            }

			if (IsExportUseAltSampleNames)
			{
				s = s + " --sample-attributes-file " + KeyValueParameter.QuoteArg(Path.Combine(_result.FilePath, "AxiomAnalysisSuiteData", "SampleAttributes.txt").Replace('/', '\\'));
				s += " --export-alternate-sample-names";
			}

			s = AddSNPListCmd(s);

			if (ExportSelectedSamplesOnly)
			{
				_fileSampleListTemp = Path.GetTempFileName();
				s = s + " --sample-filter-file " + KeyValueParameter.QuoteArg(_fileSampleListTemp);
			}

			s = s + " --export-call-format " + CallFormatList[(int)CurrentCallFormat];

            s += CheckForUniqueSNPIdentifier();

			IEnumerable<string> fields = AnnotationSelector.Collection.FindAll(c => c.IsChecked).Select(j => j.Name);
			if (!string.IsNullOrEmpty(AnnotationSelector.CurrentAnnotationFile) && IsUseAnnotation)
			{
				s = s + " --annotation-file " + KeyValueParameter.QuoteArg(AnnotationSelector.CurrentAnnotationFile);
				// Append the selected annotations
				string columns = string.Join(",", fields);

				if (!string.IsNullOrEmpty(columns))
				{
					s = s + " --annotation-columns " + KeyValueParameter.QuoteArg(columns);
				}
				s = s + " --export-chr-shortname " + true.ToString();
			}

			if (_isPedigreeUsed)
            {
                s = s + " --pedigree-file " + KeyValueParameter.QuoteArg(PedigreeFile);
            }

            if (UseStandardChromosomes)
            {
                s += " --exclude-unknown-chr ";
            }

            s += " --plink-sort-by-chrpos"; 
            return s;
        }

		/// <summary>
		/// Adds no switch when the identifier is PROBE_SET_ID in any letter case, or blank.
		/// Otherwise it names the chosen column.
		/// </summary>
		private string CheckForUniqueSNPIdentifier()
		{
            if (AnnotationSelector.SelectedSNPIdentifier.ToUpper() == "PROBE_SET_ID" || AnnotationSelector.SelectedSNPIdentifier.Trim() == "")
                return "";


            return " --snp-identifier-column " + KeyValueParameter.QuoteArg(AnnotationSelector.SelectedSNPIdentifier);
        }

		/// <summary>
		/// The best-probeset filter takes priority over any chosen list and regenerates
		/// snpLists/BestProbeset.ps under the result path on every export. A chosen list is
		/// combined with the result path. A relative name such as SNPolisher/Recommended.ps
		/// therefore resolves inside the result, while Path.Combine keeps an absolute browsed path
		/// unchanged.
		/// </summary>
		protected string AddSNPListCmd(string paramCmd)
		{
			if (UseBestProbeSetAsFilter)
			{
				string bestSNPListFile = Path.Combine(_result.FilePath, "snpLists", "BestProbeset.ps");

				WriteBestProbesetPSFile(bestSNPListFile);
				paramCmd = paramCmd + " --snp-list-file " + KeyValueParameter.QuoteArg(bestSNPListFile);
			}
			else if (!string.IsNullOrEmpty(SnpListFile))
			{
				string psFile = Path.Combine(_result.FilePath, SnpListFile);
				if (!string.IsNullOrEmpty(psFile))
				{
					paramCmd = paramCmd + " --snp-list-file " + KeyValueParameter.QuoteArg(psFile);
				}
			}

			return paramCmd;
		}

		/// <summary>
		/// Writes a one-column list headed probeset_id, holding every probeset whose bestprobeset
		/// value is exactly "1". Header lookup is case-insensitive through lower-casing. The output
		/// file is created or overwritten. If either column is missing, the method logs, shows the
		/// error and throws ApplicationException, which the try in FormatGenotypingResults catches
		/// and reports.
		/// </summary>
		protected void WriteBestProbesetPSFile(string outputFilename)
		{
			string filename = Path.Combine(_result.DirectoryPath, $"SNPolisher\\Ps.performance.txt");
			using (var fs = new FileStream(outputFilename, FileMode.Create, FileAccess.Write))
			using (var sw = new StreamWriter(fs))
			using (var fs2 = new FileStream(filename, FileMode.Open, FileAccess.Read))
			using (var textFile = new TextStream(fs2))
			{
				var headings = textFile.GetHeadings().Select(s => s.ToLowerInvariant()).ToArray();
				int probeIndex = Array.IndexOf(headings, "probeset_id");
				int bestProbeIndex = Array.IndexOf(headings, "bestprobeset");

				if(probeIndex == -1 || bestProbeIndex == -1)
				{
					var errMsg = $"File is missing either the probeset_id or bestprobeset column  - {filename}";
					_loggingService.Error(errMsg);
					_dialogService.ShowMessage(errMsg, "Export Genotyping Data", DialogButtons.Ok);
					throw new ApplicationException(errMsg);
				}

				sw.WriteLine("probeset_id");

				int counter = 0;
				Console.WriteLine("Counting ...");

				foreach (var row in textFile)
				{
					if (row[bestProbeIndex] == "1")
					{
						sw.WriteLine(row[probeIndex]);
						counter += 1;
					}
				}
			}
		}



		#region "Additional Data Routines"
        /// <summary>
        /// The additional-data table lives under the result's Temp folder. It is written when any
        /// column is checked and deleted otherwise.
        /// </summary>
        private string AdditionalDataFilename => Path.Combine(_result.DirectoryPath, "Temp", "SelectedAdditionalDataColumns.txt");

        /// <summary>
        /// True when at least one item is checked. This decides both whether the table is written
        /// and whether the builders pass --additional-snp-information-file.
        /// </summary>
        private bool IsAnyAdditionalDataColumnChecked => AdditionalDataCollection.Any(x => x.IsChecked);
		#endregion
	}
}
