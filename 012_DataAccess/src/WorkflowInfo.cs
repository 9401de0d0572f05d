/*
 * Keeps the state of one batch workflow in a System.IO.Packaging package at InfoFilePath: an XML
 * part of key/value parameters, plus parts for the CEL file list, analysis and threshold settings,
 * sample attribute files and derived sample info. The public constructor validates its arguments,
 * creates the package and resolves the inbred file. TryRead reopens an existing package through
 * the private constructor, ReadInfo and Verify. Save rewrites only the XML part, while the getters
 * read other parts on demand and keep some results behind weak references. Package creation,
 * parameter reads and writes, and the sample info and header output run under Utils.MutexLock with
 * one shared name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Zensaro.Data.Calvin;
using System.Text;
using System.IO.Compression;
using DataAccess.Configuration;
using DataAccess.Services;

namespace DataAccess
{
	public class WorkflowInfo : IWorkflowInfo
	{
		/// <summary>
		/// Passed to every Utils.MutexLock call in this class; being a constant, the same name is
		/// used whatever InfoFilePath points to, so those locked sections are serialised against
		/// each other rather than per package.
		/// </summary>
		private const string MUTEX_NAME = "AGATHA_WORKFLOWINFO_FILE_MUTEX";

		/// <summary>
		/// The constructors and ReadInfo write this field directly, so restoring a status from the
		/// package raises no StatusChanged.
		/// </summary>
		private WorkflowStatus _status = WorkflowStatus.Stopped;
		private double _progress;
		/// <summary>
		/// Together with _progressBase this scales progress made after SetProgressMultiplierMode;
		/// 1.0 and 0 mean ShownProgress equals Progress.
		/// </summary>
		private double _progressMultiplier = 1.0;
		private double _progressBase;
		private string _message;
		private string _workflowWarning;
		/// <summary>
		/// Set only by the public constructor; after TryRead it stays null, which makes the
		/// matching Verify clause pass.
		/// </summary>
		private string _sampleAttributesFile;
		private string _arrAttributeZip;
		public Guid WorkflowGuid { get; private set; }
		public Guid BatchId { get; set; }
		public string ChipType { get; private set; }
		public string BatchName { get; private set; }
		public string ArrayTypeName { get; private set; }
		public string ArrayDisplayName { get; private set; }
		public bool IsSuitCase { get; private set; }
		public string ArrayTypePackageName { get; private set; }
		public string AnalysisCategory { get; set; }
		public WorkflowMode WorkflowMode { get; private set; }
		public DateTime DateCreated { get; private set; }
		public string Profile { get; private set; }
		public string SuitcaseFilePath { get; private set; }
		public string InputSuitcaseFilePath { get; private set; }
		public string OutputPath { get; private set; }
		public string InfoFilePath { get; private set; }
		public string LibraryPath { get; private set; }
		/// <summary>
		/// Taken from the list's Count at creation and persisted; LoadSampleInfos uses it as the
		/// initial list capacity.
		/// </summary>
		public int CelCount { get; private set; }
		public string Elapsed { get; set; }
		public string ReferenceName { get; set; }

		/// <summary>
		/// Caches for data that lives in package parts; the garbage collector may drop them at any
		/// time, and the getters then re-read the part.
		/// </summary>
		private WeakReference<List<SampleInfo>> _sampleInfos;
		private WeakReference<ThresholdConfiguration> _thresholdConfig;
		private WeakReference<List<string>> _celFileList;

		/// <summary>
		/// Raised synchronously on the thread that assigns the property, and only when the new
		/// value differs from the stored one.
		/// </summary>
		public event Action<WorkflowInfo> StatusChanged;
		public event Action<WorkflowInfo> ProgressChanged;
		public event Action<WorkflowInfo> MessageChanged;
		public event Action<WorkflowInfo> WorkflowWarningChanged;

		public bool IsCancelling => _status == WorkflowStatus.Cancelling;

		public WorkflowStatus Status
		{
			get { return _status; }
			set
			{
				// Assigning the current value returns early, so listeners see one event per real
				// change.
				if (_status == value)
					return;

				_status = value;
				StatusChanged?.Invoke(this);
			}
		}

		public double Progress
		{
			get { return _progress; }
			set
			{
				if (_progress == value)
					return;

				_progress = value;
				ProgressChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// Example: SetProgressMultiplierMode(0.5) at Progress 40 gives base 40; when Progress
		/// reaches 60 this returns 40 + 0.5 * (60 - 40) = 50.
		/// </summary>
		public double ShownProgress => _progressBase + _progressMultiplier * (Progress - _progressBase);

		/// <summary>
		/// Freezes the current Progress as the base; only progress beyond it is scaled by the
		/// multiplier until ResetProgressMultiplierMode.
		/// </summary>
		public void SetProgressMultiplierMode(double multiplier)
		{
			_progressBase = Progress;
			_progressMultiplier = multiplier;
		}

		public void ResetProgressMultiplierMode()
		{
			// Folds the scaled value back into Progress before clearing the mode, so the shown
			// value does not jump: in the example above Progress becomes 50 and ShownProgress
			// stays 50, firing ProgressChanged because 60 changed to 50.
			Progress = _progressBase + _progressMultiplier * (Progress - _progressBase);
			_progressBase = 0;
			_progressMultiplier = 1.0;
		}

        public string Message
		{
			get { return _message; }
			set
			{
				if (_message == value)
					return;
				// An empty string is stored as null; SaveInfo writes null as an empty value, and
				// ReadInfo assigns through this setter, so the round trip gives null again.
				if (value != null && value == string.Empty)
					value = null;

				_message = value;
				MessageChanged?.Invoke(this);
			}
		}

		public string WorkflowWarning
		{
			get { return _workflowWarning; }
			set
			{
				// Same empty-to-null handling as Message, so a warning read back from an empty
				// value is null.
				if (_workflowWarning == value)
					return;
				if (value != null && value == string.Empty)
					value = null;

				_workflowWarning = value;
				WorkflowWarningChanged?.Invoke(this);
			}
		}
        #region Fields used by the workflow and analysis server engine

        /// <summary>
        /// Both directories come from the configuration service on each construction, never from
        /// the package.
        /// </summary>
        public string LogDirectory { get; private set; }
        public string TempDirectory { get; private set; }
        public string InbredFilename { get; private set; }
        public bool DeleteRefModelBatch { get; private set; }
        public bool DiskCleanup { get; set; }
        public string SourceBatch { get; private set; }
        /// <summary>
        /// Algorithms, ReduceGenotypingBatchSize and SaveSummaryInA5Format are not written to
        /// WorkflowInfo.xml, so after TryRead they keep their defaults (null and false).
        /// </summary>
        public List<string> Algorithms { get; set; }

        public bool ReduceGenotypingBatchSize { get; set; }
        public bool SaveSummaryInA5Format { get; set; }
        #endregion

        public WorkflowInfo(string infoFilePath, string batchName, string chipType, Guid workflowGuid, string arrayTypeName, string arrayTypePackageName, WorkflowMode workflowMode, string suitcaseFilePath, string outputPath, string libraryPath, string profile, List<string> celFileList, IAnalysisConfiguration analysisConfig, ThresholdConfiguration thresholdConfig, IConfigurationService configService, bool isSuitCase, string inputSuitcaseFilePath, string arrayDisplayName, string analysisCategory, string sampleAttributesFile, string arrAttributeZip, Guid batchId, bool deleteRefModelBatch, bool diskCleanup = true, string sourceBatch = null)
		{
			AnalysisCategory = analysisCategory;
			InfoFilePath = infoFilePath;
			WorkflowGuid = workflowGuid;
			BatchName = batchName;
			ChipType = chipType;
			ArrayTypeName = arrayTypeName;
			ArrayDisplayName = arrayDisplayName;
			ArrayTypePackageName = arrayTypePackageName;
			WorkflowMode = workflowMode;
			SuitcaseFilePath = suitcaseFilePath;
			InputSuitcaseFilePath = inputSuitcaseFilePath;
			OutputPath = outputPath;
			LibraryPath = libraryPath;
			_status = WorkflowStatus.Stopped;
			DateCreated = DateTime.Now;
			Profile = profile;
			// celFileList must not be null; it is dereferenced here before any validation runs.
			CelCount = celFileList.Count;
			LogDirectory = configService.LogDirectory;
			TempDirectory = configService.TempDirectory;
			IsSuitCase = isSuitCase;
            _sampleAttributesFile = sampleAttributesFile;
            _arrAttributeZip = arrAttributeZip;
            BatchId = batchId;
            DeleteRefModelBatch = deleteRefModelBatch;
            DiskCleanup = diskCleanup;
            SourceBatch = sourceBatch;
			Algorithms = null;
			// A missing preference defaults to "True"; a value Boolean.TryParse cannot read, such
			// as "yes", gives false rather than an error.
			string reduceBatchSizeFlag = configService.GetCurrentProfileSetting("reduce_gt_batch_size", "preferences") ?? Boolean.TrueString;
			bool parsed;
			ReduceGenotypingBatchSize = Boolean.TryParse(reduceBatchSizeFlag, out parsed) && parsed;

			string saveSummaryAsA5 = configService.GetCurrentProfileSetting("save_summary_in_a5_format", "preferences") ?? Boolean.TrueString;
			SaveSummaryInA5Format = Boolean.TryParse(saveSummaryAsA5, out parsed) && parsed;

			// Runs before the package exists, so invalid arguments throw without leaving a file
			// behind.
			Verify();
			Utils.MutexLock(() =>
			{
				// FileMode.CreateNew makes construction throw if a package already exists at
				// InfoFilePath.
				using (var package = Package.Open(InfoFilePath, FileMode.CreateNew, FileAccess.ReadWrite))
				{
					var part = package.CreatePart(GetUri("WorkflowInfo.xml"), "text/xml", CompressionOption.NotCompressed);
					using (var stream = part.GetStream())
						SaveInfo(stream);

					part = package.CreatePart(GetUri("CelFileList.txt"), "text/plain", CompressionOption.NotCompressed);
					using (var streamWriter = new StreamWriter(part.GetStream()))
					{
						foreach (var celFile in celFileList)
						{
							streamWriter.WriteLine(celFile);
						}
						// The cache points at the caller's own list object, so later changes the
						// caller makes to it are seen by GetCelFileList while the cache lives.
						_celFileList = new WeakReference<List<string>>(celFileList);
					}

					// The analysis and threshold settings parts are optional; GetAnalysisConfig
					// and GetThresholdConfig throw via GetPart when the matching part was never
					// written.
					if (analysisConfig != null)
					{
						part = package.CreatePart(GetUri("AnalysisConfiguration.analysis_settings"), "text/plain", CompressionOption.NotCompressed);
						using (var stream = part.GetStream())
						{
							AnalysisConfiguration.SaveConfiguration(analysisConfig as AnalysisConfiguration, stream, LibraryPath);
						}
					}

					if (thresholdConfig != null)
					{
						part = package.CreatePart(GetUri("AnalysisConfiguration.threshold_settings"), "text/plain", CompressionOption.NotCompressed);
						ThresholdConfiguration.Save(thresholdConfig, part.GetStream());
						_thresholdConfig = new WeakReference<ThresholdConfiguration>(thresholdConfig);
					}

                    // The attribute files are copied byte for byte into the package only when they
                    // exist on disk at construction; a missing zip is silently skipped.
                    if (!String.IsNullOrEmpty(_sampleAttributesFile) && File.Exists(_sampleAttributesFile))
                    {
                        part = package.CreatePart(GetUri("sampleAttributesFile.txt"), "text/plain", CompressionOption.NotCompressed);
                        using (var stream = new FileStream(_sampleAttributesFile, FileMode.Open))
                        {
                            stream.CopyTo(part.GetStream());
                        }
                    }

                    if (!String.IsNullOrEmpty(_arrAttributeZip) && File.Exists(_arrAttributeZip))
                    {
                        part = package.CreatePart(GetUri("arrSampleAttributeZip.zip"), "application/zip", CompressionOption.NotCompressed);
                        using (var stream = new FileStream(_arrAttributeZip, FileMode.Open))
                        {
                            stream.CopyTo(part.GetStream());
                        }
                    }

                    // A null analysisConfig yields no steps, just as the analysis settings part
                    // above is only written when it is not null.
                    var generalAnalysisSteps = analysisConfig?.Steps.Where(s => s.Name.Equals("general_analysis", StringComparison.OrdinalIgnoreCase));
                    // Starts empty so that every path below which finds no inbred source ends in
                    // the warning further down.
                    InbredFilename = string.Empty;
                    // Only exactly one general_analysis step selects this branch; zero or several
                    // fall through to the generic IsInbred search.
                    if (generalAnalysisSteps != null && generalAnalysisSteps.Count() == 1)
                    {
                        var analysisFilesArray = generalAnalysisSteps.Select(s => s.AnalysisFiles
                                    .Where(a => a.Name.Equals("read-inbred", StringComparison.OrdinalIgnoreCase))).FirstOrDefault();

                        var analysisFiles = analysisFilesArray as AnalysisFile[] ?? analysisFilesArray.ToArray();
                        if (analysisFiles.Any())
                        {
                            var readInbredFile = analysisFiles.FirstOrDefault();
                            // When checked, a temporary tab-separated file is generated with
                            // header "cel_files\tinbred_het_penalty" and one row per CEL file name
                            // paired with the step's ParameterValue, e.g. "a.CEL\t0.5".
                            if (readInbredFile.IsChecked)
                            {
                                InbredFilename = Path.GetTempFileName();
                                using (var inbredFileStream = new StreamWriter(InbredFilename))
                                {
                                    inbredFileStream.WriteLine("cel_files\tinbred_het_penalty");
                                    foreach (var file in celFileList)
                                        inbredFileStream.WriteLine(string.Format("{0}\t{1}", Path.GetFileName(file), readInbredFile.ParameterValue));
                                }
                            }
                            else if (!string.IsNullOrEmpty(readInbredFile.FileName))
                            {
                                // A bare name has no directory part and is resolved against the
                                // library: "inbred.txt" becomes libraryPath\inbred.txt, while
                                // "C:\data\inbred.txt" is used as given.
                                InbredFilename = string.IsNullOrEmpty(Path.GetDirectoryName(readInbredFile.FileName)) ? Path.Combine(libraryPath, readInbredFile.FileName) : readInbredFile.FileName;
                            }
                        }
                    }
                    else
                    {
                        // Only the first step's files are considered, because FirstOrDefault takes
                        // the filtered sequence of the first step alone.
                        var analysisFilesArray = analysisConfig?.Steps.Select(s => s.AnalysisFiles
                            .Where(w => w.IsInbred && !string.IsNullOrEmpty(w.FileName))).FirstOrDefault();
                        IAnalysisFile analysisFile = null;
                        // SingleOrDefault throws InvalidOperationException if that step has more
                        // than one inbred file with a name.
                        if (analysisFilesArray != null)
                            analysisFile = analysisFilesArray.SingleOrDefault();
                        if (analysisFile != null)
                        {
                            InbredFilename = string.IsNullOrEmpty(Path.GetDirectoryName(analysisFile.FileName)) ? Path.Combine(libraryPath, analysisFile.FileName) : analysisFile.FileName;
                        }
                    }

                    // The warning is set after WorkflowInfo.xml was already written, so it reaches
                    // the package only on a later Save.
                    if (string.IsNullOrEmpty(InbredFilename) || !File.Exists(InbredFilename))
                    {
                        WorkflowWarning = "Inbred file was not able to be set because it is either empty or not found...";
                    }
                }
			}, MUTEX_NAME, 3);

		}

		/// <summary>
		/// Used only by TryRead; it fills fields from the package instead of from arguments, and
		/// InbredFilename stays null on this path.
		/// </summary>
		private WorkflowInfo(string workflowInfoFilePath, string logDirectory, string tempDirectory)
		{
			LogDirectory = logDirectory;
		    TempDirectory = tempDirectory;
			InfoFilePath = workflowInfoFilePath;
			ReadInfo();
		}

		private void ReadInfo()
		{
			Utils.MutexLock(() =>
			{
				// Opening sits outside the try below, so a missing or unreadable package throws
				// out of ReadInfo, and TryRead turns that into false.
				using (var package = Package.Open(InfoFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) //File open for read only, may allow to works over network
				{
					// Any failure while parsing (missing part, malformed XML, a bad Guid or date)
					// is swallowed; fields parsed up to that point are kept and Verify then
					// decides whether the result is usable.
					try
					{
						using (var stream = package.GetPart(GetUri("WorkflowInfo.xml")).GetStream(FileMode.Open, FileAccess.Read))
						{
							var infoDocument = new XPathDocument(stream);
							// Each Parameter element carries key and value attributes; blank keys
							// and unknown keys are skipped, so extra parameters in the file do
							// nothing.
							foreach (XPathNavigator navigator in infoDocument.CreateNavigator().Select("WorkflowInfo/Parameter"))
							{
								var key = navigator.GetAttribute("key", string.Empty);
								var value = navigator.GetAttribute("value", string.Empty);
								if (string.IsNullOrWhiteSpace(key))
									continue;
								// Keys are matched exactly and a later element overrides an
								// earlier one; WorkflowType is read through
								// WorkflowMode.FromLegacy, but SaveInfo only ever writes
								// WorkflowMode.
								if (key == "WorkflowGuid")
									WorkflowGuid = Guid.Parse(value);
								else if (key == "BatchName")
									BatchName = value;
								else if (key == "ChipType")
									ChipType = value;
								else if (key == "ArrayTypeName")
									ArrayTypeName = value;
								else if (key == "ArrayDisplayName")
									ArrayDisplayName = value;
								else if (key == "ArrayTypePackageName")
									ArrayTypePackageName = value;
								else if (key == "WorkflowType")
									WorkflowMode = WorkflowMode.FromLegacy(value);
								else if (key == "WorkflowMode")
									WorkflowMode = WorkflowMode.Deserialize(value);
								else if (key == "DateCreated")
									DateCreated = DateTime.Parse(value, Utils.EnglishCulture);
								else if (key == "SuitcaseFilePath")
									SuitcaseFilePath = value;
								else if (key == "OutputPath")
									OutputPath = value;
								else if (key == "LibraryPath")
									LibraryPath = value;
								else if (key == "Status")
									_status = (WorkflowStatus)Enum.Parse(typeof(WorkflowStatus), value);
								else if (key == "Message")
									Message = value;
								else if (key == "WorkflowWarning")
									WorkflowWarning = value;
								else if (key == "Profile")
									Profile = value;
								else if (key == "CelCount")
									CelCount = Utils.StringToInt(value, 0);
								else if (key == "IsSuitCase")
									IsSuitCase = Utils.StringToBool(value, false);
								else if (key == "InputSuitcaseFilePath")
									InputSuitcaseFilePath = value;
								else if (key == "Elapsed")
									Elapsed = value;
								else if (key == "AnalysisCategory")
									AnalysisCategory = value;
								else if (key == "DeleteRefModelBatch")
									DeleteRefModelBatch = Utils.StringToBool(value, false);
								else if (key == "DisckCleanup")
									DiskCleanup = Utils.StringToBool(value, false);
								else if (key == "SourceBatch")
									SourceBatch = value;
								else if (key == "ReferenceName")
									ReferenceName = value;
							}
						}
					}
					catch (Exception)
					{
						// eat exception
					}
				}
			}, MUTEX_NAME, 3);
			Verify();
		}

		/// <summary>
		/// Copies the whole part into memory so the package is closed before the caller reads; the
		/// caller owns and should dispose the returned stream.
		/// </summary>
		public Stream GetPart(string name)
		{
			var memoryStream = new MemoryStream();
			using (var package = Package.Open(InfoFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) //File open for read only, may allow to works over network
			{
				var uri = GetUri(name);
				if (!package.PartExists(uri))
					throw new Exception("The part \"" + name + "\" does not exists");
				using (var stream = package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Read))
					stream.CopyTo(memoryStream);
			}
			// Rewinds after the copy, otherwise the caller would start reading at the end and see
			// no data.
			memoryStream.Position = 0;
			return memoryStream;
		}

		/// <summary>
		/// Throws when any required identity or path value is blank, the Guid is empty, the mode is
		/// null, or a given sample attributes file does not exist.
		/// </summary>
		private void Verify()
		{
			if (WorkflowGuid == Guid.Empty ||
				string.IsNullOrWhiteSpace(BatchName) ||
				string.IsNullOrWhiteSpace(ChipType) ||
				string.IsNullOrWhiteSpace(ArrayTypeName) ||
				string.IsNullOrWhiteSpace(ArrayTypePackageName) ||
				string.IsNullOrWhiteSpace(SuitcaseFilePath) ||
				string.IsNullOrWhiteSpace(OutputPath) ||
				string.IsNullOrWhiteSpace(Profile) ||
                (!String.IsNullOrEmpty(_sampleAttributesFile) && !File.Exists(_sampleAttributesFile)) ||
				WorkflowMode == null || (WorkflowMode.IsLegacyEqual(WorkflowType.snp_qc) && WorkflowMode.IsLegacyEqual(WorkflowType.otv) && WorkflowMode.IsLegacyEqual(WorkflowType.ps_supplemental)))
			{
				throw new Exception("Invalid workflow info file");
			}
			// The library path is required in every mode except the legacy otv mode.
			if (string.IsNullOrWhiteSpace(LibraryPath) && !WorkflowMode.IsLegacyEqual(WorkflowType.otv))
			{
				throw new Exception("Array not found in current library folder. Please resolve and try again.");
			}
		}

		private Uri GetUri(string fileName)
		{
			// Turns a plain name into a package part URI, e.g. "WorkflowInfo.xml" becomes
			// "/WorkflowInfo.xml".
			return PackUriHelper.CreatePartUri(new Uri(fileName, UriKind.Relative));
		}

		/// <summary>
		/// Every exception from opening, parsing or Verify is caught, leaving workflow null and
		/// returning false.
		/// </summary>
		public static bool TryRead(string filePath, IConfigurationService configService, out IWorkflowInfo workflow)
		{
			try
			{
				workflow = new WorkflowInfo(filePath, configService.LogDirectory, configService.TempDirectory);
				return true;
			}
			catch
			{
				workflow = null;
				return false;
			}
		}

		public void Save()
		{
			Utils.MutexLock(() =>
			{
				using (var package = Package.Open(InfoFilePath, FileMode.Open, FileAccess.ReadWrite))
				{
					// Only the parameter part is rewritten; CEL list, settings and sample info
					// parts stay as they are.
					using (var stream = package.GetPart(GetUri("WorkflowInfo.xml")).GetStream(FileMode.Open, FileAccess.ReadWrite))
						SaveInfo(stream);
				}
			}, MUTEX_NAME, 3);
		}

		private void SaveInfo(Stream stream)
		{
			// Truncates first so shorter XML does not leave bytes of the previous content behind.
			stream.SetLength(0);
			// A null encoding makes XmlTextWriter write UTF-8 without an encoding attribute in the
			// declaration.
			using (var writer = new XmlTextWriter(stream, null))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement("WorkflowInfo");
				WriteParameter(writer, "WorkflowGuid", WorkflowGuid.ToString());
				WriteParameter(writer, "BatchName", BatchName);
				WriteParameter(writer, "ChipType", ChipType);
				WriteParameter(writer, "ArrayTypeName", ArrayTypeName);
				WriteParameter(writer, "ArrayDisplayName", ArrayDisplayName);
				WriteParameter(writer, "ArrayTypePackageName", ArrayTypePackageName);
				WriteParameter(writer, "WorkflowMode", WorkflowMode.Serialize());
				WriteParameter(writer, "DateCreated", DateCreated.ToString(Utils.EnglishCulture));
				WriteParameter(writer, "SuitcaseFilePath", SuitcaseFilePath);
				WriteParameter(writer, "OutputPath", OutputPath);
				WriteParameter(writer, "LibraryPath", LibraryPath);
				WriteParameter(writer, "Status", Status.ToString());
				WriteParameter(writer, "Message", Message);
				WriteParameter(writer, "WorkflowWarning", WorkflowWarning);
				WriteParameter(writer, "Profile", Profile);
				WriteParameter(writer, "CelCount", CelCount.ToString(Utils.EnglishCulture));
				WriteParameter(writer, "IsSuitCase", IsSuitCase.ToString());
				WriteParameter(writer, "InputSuitcaseFilePath", InputSuitcaseFilePath);
				WriteParameter(writer, "Elapsed", Elapsed);
				WriteParameter(writer, "AnalysisCategory", AnalysisCategory);
				WriteParameter(writer, "DeleteRefModelBatch", DeleteRefModelBatch.ToString(Utils.EnglishCulture));
				// This key must match the one ReadInfo looks for exactly, or DiskCleanup is lost
				// on reload.
				WriteParameter(writer, "DisckCleanup", DiskCleanup.ToString(Utils.EnglishCulture));
				WriteParameter(writer, "SourceBatch", SourceBatch);
				WriteParameter(writer, "ReferenceName", ReferenceName);
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		private void WriteParameter(XmlTextWriter writer, string key, string value)
		{
			writer.WriteStartElement("Parameter");
			writer.WriteAttributeString("key", key);
			// Null values are written as empty strings, so string properties read back as ""
			// (Message and WorkflowWarning turn that into null).
			writer.WriteAttributeString("value", value ?? string.Empty);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Builds sample info once per package: it reads selected header values from every CEL file
		/// and stores them as a binary part.
		/// </summary>
		public void LoadSampleInfos()
		{
			// 1. Load all sample info files into memory
			const string sampleInfoTxt = "SampleInfo.txt";
			const string sampleInfoBin = "SampleInfo.bin";

			var sampleInfoTxtUri = GetUri(sampleInfoTxt);
			var sampleInfoBinUri = GetUri(sampleInfoBin);

			// If either sample info part already exists nothing is done, and the weak cache is
			// left unchanged.
			using (var package = Package.Open(InfoFilePath, FileMode.Open, FileAccess.Read))
                if (package.PartExists(sampleInfoTxtUri) || package.PartExists(sampleInfoBinUri))
                    return;

			var sampleInfos = new List<SampleInfo>(CelCount);

			foreach (var celFilePath in GetCelFileList())
			{
				const string arrayTypeKey = "zensaro-array-type";
				const string plateBarcodeKey = "zensaro-plate-barcode";
				const string plateWellPositionKey = "zensaro-plate-peg-wellposition";
				const string celArrayId = "zensaro-array-id";

				using (var calvinFile = new FileStream(celFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					try
					{
						CalvinData calvinData;
						CalvinProcessor.OpenCalvinData(calvinFile, out calvinData);

						var parms = new List<IParameter>();
						// Names are upper-cased because GetParameters compares upper-cased
						// parameter names against this set.
						var parmsNames = new HashSet<string>
						{
							arrayTypeKey.ToUpper(),
							plateBarcodeKey.ToUpper(),
							plateWellPositionKey.ToUpper(),
							celArrayId.ToUpper()
						};
						// The set is consumed as matches are found, so a fresh set is built for
						// every CEL file.
						GetParameters(calvinData.DataHeader, parmsNames, parms);

						var indArrayType = parms.FirstOrDefault(p => p.Name.Equals(arrayTypeKey, StringComparison.OrdinalIgnoreCase));
						var plateBarcode = parms.FirstOrDefault(p => p.Name.Equals(plateBarcodeKey, StringComparison.OrdinalIgnoreCase))?.ValueString;
						var plateWellPosition = parms.FirstOrDefault(p => p.Name.Equals(plateWellPositionKey, StringComparison.OrdinalIgnoreCase))?.ValueString;
						var arrayId = parms.FirstOrDefault(p => p.Name.Equals(celArrayId, StringComparison.OrdinalIgnoreCase))?.ValueString;

						sampleInfos.Add(new SampleInfo(celFilePath,
							plateBarcode,
							plateWellPosition,
							calvinData.DataHeader.FileIdentifier,
							arrayId));
					}
					catch (Exception)
					{
						// Any failure in reading one CEL file aborts the whole load with a message
						// naming that file; the package is not changed.
						throw new Exception($"Error reading file. {celFilePath}.");
					}
				}
			}

			// 2. Save all sample into serialized binary format
			Utils.MutexLock(() =>
			{
				// The part is added under the lock only after all files were read, so a failure
				// earlier leaves no partial part.
				using (var package = Package.Open(InfoFilePath, FileMode.Open, FileAccess.ReadWrite))
				{
					using (var stream = package.CreatePart(sampleInfoBinUri, "application/octet-stream").GetStream())
					{
						SampleInfo.SaveToBinary(stream, sampleInfos);
						_sampleInfos = new WeakReference<List<SampleInfo>>(sampleInfos);
					}
				}
			}, MUTEX_NAME, 3);
		}

		/// <summary>
		/// Writes a tab-separated table of every header parameter of every CEL file to
		/// cel_headers.txt under the output path's data folder, one row per file.
		/// </summary>
		public void SaveHeaders()
		{
			var headerDictionary = new Dictionary<string, List<KeyValuePair<string, string>>>();
			foreach (var celFilePath in GetCelFileList())
			{
				using (var calvinFile = new FileStream(celFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					try
					{
						CalvinData calvinData;
						CalvinProcessor.OpenCalvinData(calvinFile, out calvinData);

						// Rows are keyed by file name without folder, so two CEL files with the
						// same name in different folders share one row and their parameters are
						// appended to one list.
						var key = Path.GetFileName(celFilePath);
						foreach (var parameter in GetHeaderParameters(calvinData.DataHeader))
						{
							if (headerDictionary.ContainsKey(key))
								headerDictionary[key].Add(parameter);
							else
								headerDictionary.Add(key, new List<KeyValuePair<string, string>>
								{
									parameter
								});
						}
					}
					catch (Exception)
					{
						throw new Exception(string.Format("Error reading file. {0}.", celFilePath));
					}
				}
			}

			Utils.MutexLock(() =>
			{
				// The StreamWriter creates or overwrites the file; with no parameters at all it is
				// left empty.
				using (var streamWriter = new StreamWriter(Path.Combine(OutputPath, "AxiomAnalysisSuiteData\\cel_headers.txt")))
				{
					if (headerDictionary.Any())
					{
						streamWriter.Write("cel_files");
						// Columns are the union of keys in first-seen order: files with keys x,y
						// and y,z give the header "cel_files\tx\ty\tz".
						var tagsWritten = new List<string>();
						foreach (var item in headerDictionary)
						{
							foreach (var header in item.Value)
							{
								if (tagsWritten.Contains(header.Key))
									continue;
								tagsWritten.Add(header.Key);
								streamWriter.Write("\t");
								streamWriter.Write(header.Key);
							}
						}
						streamWriter.Write(Environment.NewLine);

						foreach (var item in headerDictionary)
						{
							streamWriter.Write(item.Key);
							foreach (var key in tagsWritten)
							{
								streamWriter.Write("\t");
								// A key missing for a file yields a null value, which writes
								// nothing, leaving an empty cell; for repeated keys the first one
								// wins, which is the parent header's value.
								streamWriter.Write(item.Value.FirstOrDefault(x => x.Key == key).Value);
							}
							streamWriter.Write(Environment.NewLine);
						}
					}
				}
			}, MUTEX_NAME, 3);
		}

		/// <summary>
		/// Yields parent header parameters recursively before the header's own, so ancestors come
		/// first in the output.
		/// </summary>
		private IEnumerable<KeyValuePair<string, string>> GetHeaderParameters(DataHeader dataHeader)
		{
		    if (dataHeader.ParentDataHeaders.Count > 0)
		    {
		        foreach (var parentHeader in (List<DataHeader>)dataHeader.ParentDataHeaders)
		        {
		            foreach (var valueStr in GetHeaderParameters(parentHeader))
		            {
                        yield return valueStr;
                    }
                }
            }

		    foreach (var param in dataHeader.Parameters)
			{
				yield return new KeyValuePair<string, string>(param.Name, param.ValueString);
			}
		}


		public bool PartExists(string partName)
		{
			using (var package = Package.Open(InfoFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) //File open for read only, may allow to works over network
				return package.PartExists(GetUri(partName));
		}

		/// <summary>
		/// Searches this header's parameters before its parents, removing each found name from the
		/// set so the nearest match wins and the search stops once all names are found.
		/// </summary>
		static void GetParameters(DataHeader header, HashSet<string> parameterNames, List<IParameter> parametersFound)
		{
			if (header is null || parameterNames.Count == 0)
				return;

			foreach (var param in header.Parameters)
			{
				var name = param.Name.ToUpper();
				if (parameterNames.Contains(name))
				{
					parameterNames.Remove(name);
					parametersFound.Add(param);
					if (parameterNames.Count == 0)
						return;
				}
			}

			// Parents are searched only for names still left in the set after this header.
			if (header.ParentDataHeaders.Count > 0)
			{
				foreach (var parentHeader in (List<DataHeader>)header.ParentDataHeaders)
				{
					GetParameters(parentHeader, parameterNames, parametersFound);
				}
			}
		}

		/// <summary>
		/// Returns the cached list while the garbage collector has not reclaimed it; otherwise it
		/// is re-read from the package and cached again.
		/// </summary>
		public List<SampleInfo> GetSampleInfos()
		{
			List<SampleInfo> sampleInfos;
			if (_sampleInfos != null && _sampleInfos.TryGetTarget(out sampleInfos))
				return sampleInfos;
			sampleInfos = ReadSampleInfo();
			if (_sampleInfos == null)
				_sampleInfos = new WeakReference<List<SampleInfo>>(sampleInfos);
			else
				_sampleInfos.SetTarget(sampleInfos);
			return sampleInfos;
		}

        private List<SampleInfo> ReadSampleInfo()
        {
            var lSamples = new List<SampleInfo>();
            // The binary part written by LoadSampleInfos takes precedence; if neither part exists
            // GetPart throws.
            string sampleInfoPartName = PartExists("SampleInfo.bin") ? "SampleInfo.bin" : "SampleInfo.txt";
            using (var stream = GetPart(sampleInfoPartName))
                lSamples = SampleInfo.ReadFrom(stream, sampleInfoPartName == "SampleInfo.bin");

            return lSamples;
        }

		/// <summary>
		/// Not cached: each call parses the settings part again and returns a new object.
		/// </summary>
		public IAnalysisConfiguration GetAnalysisConfig()
		{
			IAnalysisConfiguration analysisConfig;
			using (var stream = GetPart("AnalysisConfiguration.analysis_settings"))
			{
				analysisConfig = AnalysisConfiguration.ReadAnalysisConfig(stream);
			}
			return analysisConfig;
		}

		public ThresholdConfiguration GetThresholdConfig()
		{
			ThresholdConfiguration thresholdConfig;
			if (_thresholdConfig != null && _thresholdConfig.TryGetTarget(out thresholdConfig))
				return thresholdConfig;
			// The threshold settings are read from the package only when the weak cache is empty
			// or has been collected.
			thresholdConfig = ThresholdConfiguration.LoadConfig(GetPart("AnalysisConfiguration.threshold_settings"));
			if (_thresholdConfig == null)
				_thresholdConfig = new WeakReference<ThresholdConfiguration>(thresholdConfig);
			else
				_thresholdConfig.SetTarget(thresholdConfig);
			return thresholdConfig;
		}

		public List<string> GetCelFileList()
		{
			List<string> celFileList;
			if (_celFileList != null && _celFileList.TryGetTarget(out celFileList))
				return celFileList;
			using (var streamReader = new StreamReader(GetPart("CelFileList.txt")))
			{
				celFileList = new List<string>();
				while (!streamReader.EndOfStream)
				{
					var line = streamReader.ReadLine();
					// Blank and whitespace-only lines are skipped, so trailing newlines add no
					// entries.
					if (!string.IsNullOrWhiteSpace(line))
						celFileList.Add(line);
				}
			}
			if (_celFileList == null)
				_celFileList = new WeakReference<List<string>>(celFileList);
			else
				_celFileList.SetTarget(celFileList);
			return celFileList;
		}

		public void ResetCelFileList()
		{
			// Dropping the weak reference forces the next GetCelFileList to read the package
			// again.
			_celFileList = null;
		}

		public void Delete()
		{
			// Removes only the package file at InfoFilePath.
			Utils.TryDeleteFile(InfoFilePath);
		}

		/// <summary>
		/// Restores the sample attribute parts to the given paths, creating their folders; each
		/// path must include a folder, as Path.GetDirectoryName of a bare name gives an empty
		/// string.
		/// </summary>
		public void SampleAttributesFileSaveTo(string txtFile, string zipFile, Boolean extractFilesFromZip)
		{
			if (PartExists("sampleAttributesFile.txt"))
			{
				if (!Directory.Exists(Path.GetDirectoryName(txtFile)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(txtFile));
				}
				using (var streamWriter = new StreamWriter(txtFile, false))
				{
					GetPart("sampleAttributesFile.txt").CopyTo(streamWriter.BaseStream);
				}
			}

			if (PartExists("arrSampleAttributeZip.zip"))
			{
				if (!Directory.Exists(Path.GetDirectoryName(zipFile)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(zipFile));
				}
				else
				{
					// Existing .arr files in the target folder are removed first so files from an
					// earlier extraction do not mix with the new ones.
					foreach (var file in Directory.GetFiles(Path.GetDirectoryName(zipFile), "*.arr"))
					{
						File.Delete(file);
					}
				}

				using (var streamWriter = new StreamWriter(zipFile, false))
				{
					GetPart("arrSampleAttributeZip.zip").CopyTo(streamWriter.BaseStream);
				}

				if (extractFilesFromZip)
				{
					// Extraction throws IOException if a file of the same name already exists in
					// the folder; on success the copied zip is deleted.
					ZipFile.ExtractToDirectory(zipFile, Path.GetDirectoryName(zipFile), Encoding.UTF8);
					File.Delete(zipFile);
				}
			}
		}

		/// <summary>
		/// Copies the resolved inbred file into the batch output folder as Inbred.txt, reducing
		/// each data row to file name and value.
		/// </summary>
		public void SetInbredFileInBatch()
		{
			var generalAnalysisInbredFileInBatch = Path.Combine(
				OutputPath,
				"AxiomAnalysisSuiteData",
				"Inbred.txt");

			// Any earlier copy is deleted first, so no stale Inbred.txt remains when no source
			// file exists.
			if (File.Exists(generalAnalysisInbredFileInBatch))
			{
				File.Delete(generalAnalysisInbredFileInBatch);
			}

			// File.Exists is false for null or empty paths, so after TryRead, when InbredFilename
			// is null, this returns.
			if (!File.Exists(InbredFilename))
			{
				return;
			}
			using (FileStream inputFileStream = File.OpenRead(this.InbredFilename))
			using (StreamReader inputStreamReader = new StreamReader(inputFileStream))
			using (StreamWriter fileStreamWriter = new StreamWriter(generalAnalysisInbredFileInBatch, false))
			{
				// The first line is copied unchanged as the header row.
				fileStreamWriter.WriteLine(inputStreamReader.ReadLine());
				while (!inputStreamReader.EndOfStream)
				{
					var lineContent = inputStreamReader.ReadLine();
					if (!string.IsNullOrWhiteSpace(lineContent))
					{
						string[] values = lineContent.Split('\t');
						if (values.Length >= 2)
						{
							// Keeps only the file name of column one and column two:
							// "C:\cels\a.CEL\t0.5\tx" becomes "a.CEL\t0.5"; rows with fewer than
							// two fields are dropped.
							fileStreamWriter.WriteLine(System.IO.Path.GetFileName(values[0]) + "\t" + values[1]);
						}
					}
				}
			}
		}
	}
}
