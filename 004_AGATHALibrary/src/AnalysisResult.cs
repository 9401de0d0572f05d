/*
 * Manages one result batch that lives as a folder on disk. Create makes the batch folders and
 * writes the batch info, and Open checks the folder and its locks before reading that info back.
 * Parts are files named by paths relative to the folder, and the stream helpers create missing
 * subfolders and report copy progress through ProgressChanged. The table readers are built from
 * whichever parts exist and come back null when their parts are missing. Settings are rows in a
 * SQLite database that is opened on first use and shared under one lock, and Dispose writes back
 * changed batch info before closing that database.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using AGATHA_Library.DataAccess.Binary;
using DataAccess;
using DataAccess.Binary;
using DataAccess.Blob;
using DataAccess.CommonEventArgs;
using DataAccess.CommonEventArgs.EventHandlers;
using DataAccess.Configuration;
using DataAccess.Constants;
using DataAccess.Interfaces;
using DataAccess.Services;
using ProgressEventArgs = DataAccess.CommonEventArgs.ProgressEventArgs;
using DataAccess.TextFile;

namespace AGATHA_Library
{
    /// <summary>
    /// A result batch: a folder whose parts are the files under it, named by their paths inside
    /// the folder (e.g. "QC\\Geno-qcResults.txt"). The batch metadata lives in
    /// AxiomAnalysisSuiteData\batch_info.xml (SuitcaseInfo/Parameter key/value pairs), and the
    /// settings in the Settings table of the batch database AxiomAnalysisSuiteData\Settings.db.
    /// </summary>
    public class AnalysisResult : IAnalysisResult
    {
        /// <summary>
        /// Version of the batch layout written by Create.
        /// </summary>
        public const string CURRENT_FILE_VERSION = "1.0";

        /// <summary>
        /// The batch database that holds the Settings table.
        /// </summary>
        public const string SETTINGS_DATABASE = SuitcaseConstants.AXIOM_DATA_FOLDER + "\\Settings.db";

        /// <summary>
        /// Row name, stored in the Annotation category, that holds the annotation file name set by
        /// SetAnnotationInformation.
        /// </summary>
        private const string ANNOTATION_FILE_NAME_KEY = "AnnotationFileName";
        private const string ANNOTATION_CATEGORY = "Annotation";
        /// <summary>
        /// Category holding the annotation key/value pairs. The genome properties read their values
        /// from it, and SetAnnotationInformation replaces its contents each time it is called.
        /// </summary>
        private const string ANNOTATION_INFORMATION_CATEGORY = "AnnotationInformation";
        /// <summary>
        /// Key repeated once per workflow message in the batch info, so several Parameter elements
        /// can share it and ReadInfo collects them all.
        /// </summary>
        private const string WORKFLOW_MESSAGE_KEY = "WorkflowMessage";

        /// <summary>
        /// Every settings method takes this lock, so connecting, disconnecting, vacuuming and
        /// queries never interleave on the one connection. The lock is reentrant, so Optimize and
        /// WithSettings can call Connect while they hold it.
        /// </summary>
        private readonly object _settingsLock = new object();
        /// <summary>
        /// Stays null until the first write or the first read on an existing database, and becomes
        /// null again after Disconnect.
        /// </summary>
        private SQLiteConnection _connection;
        /// <summary>
        /// Filled lazily by CurrentSNPDataReader and disposed only by Dispose.
        /// </summary>
        private IRawDataReader _currentSnpDataReader;
        private SNPListManager _snpListManager;
        private UserColorManager _userColorManager;
        /// <summary>
        /// Compared by reference in the setter, so assigning an equal but distinct instance still
        /// marks the info as changed.
        /// </summary>
        private WorkflowMode _workflowMode;
        private string _arrayDisplayName;
        /// <summary>
        /// Set when ArrayDisplayName or WorkflowMode changes after loading and cleared by SaveInfo.
        /// Dispose writes the batch info only while this flag is set.
        /// </summary>
        private bool _infoChanged;
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Private, so instances come only from Create and Open, which both set RemoveBatchLock
        /// after this constructor runs.
        /// </summary>
        private AnalysisResult(string filePath, IDialogService dialogService)
        {
            FilePath = filePath;
            DialogService = dialogService;
            RemoveBatchLock = true;
            // Created here so that ReadInfo can append the stored messages and SaveInfo can write
            // them back.
            WorkflowMessages = new List<string>();
            // The table readers open their parts from the batch that was opened last.
            TableReader.SuitcaseFilePath = filePath;
        }

        #region Create and Open

        /// <summary>
        /// Makes the result batch of the workflow in its suitcase folder: the batch folders and the
        /// batch info taken from the workflow. Files already in the folder are kept.
        /// </summary>
        public static IAnalysisResult Create(IWorkflowInfo workflow)
        {
            // The workflow supplies the folder path and every batch info value, so it is required.
            if (workflow == null) throw new ArgumentNullException(nameof(workflow));

            // The suitcase path doubles as the batch folder. DateCreated is the local time at
            // creation, and RemoveBatchLock is false so the workflow that creates the batch keeps
            // its lock.
            var result = new AnalysisResult(workflow.SuitcaseFilePath, null)
            {
                FileVersion = CURRENT_FILE_VERSION,
                AASVersion = VersionUtils.GetVersionString(),
                BatchName = workflow.BatchName,
                ChipType = workflow.ChipType,
                ArrayTypeName = workflow.ArrayTypeName,
                ArrayTypePackageName = workflow.ArrayTypePackageName,
                _arrayDisplayName = workflow.ArrayDisplayName,
                _workflowMode = workflow.WorkflowMode,
                WorkflowGuid = workflow.WorkflowGuid,
                BatchId = workflow.BatchId,
                DateCreated = DateTime.Now,
                Profile = workflow.Profile,
                LibraryPath = workflow.LibraryPath,
                ArrayCategory = workflow.AnalysisCategory,
                ReferenceName = workflow.ReferenceName,
                RemoveBatchLock = false
            };

            // Directory.CreateDirectory does nothing for a folder that already exists, so creating
            // a batch over an existing folder keeps its files.
            foreach (var folder in new[]
                     {
                         SuitcaseConstants.AXIOM_DATA_FOLDER, SuitcaseConstants.QC_DATA_FOLDER,
                         SuitcaseConstants.BATCH_TEMP_FOLDER, SuitcaseConstants.BATCH_LOGS_FOLDER
                     })
            {
                Directory.CreateDirectory(Path.Combine(result.DirectoryPath, folder));
            }

            // Writes batch_info.xml at once and clears _infoChanged, so Dispose rewrites it only
            // if something changes afterwards.
            result.SaveInfo();
            return result;
        }

        /// <summary>
        /// Opens an existing result batch. A batch that is locked for analysis by someone else is
        /// refused unless ignoreBatchLock is set (a workflow opening the batch that its own service
        /// has locked). A workflow leaves the batch lock in place (RemoveBatchLock is false).
        /// </summary>
        public static IAnalysisResult Open(string filePath, IDialogService dialogService, bool ignoreBatchLock, bool isWorkflow = false)
        {
            // Checks run in this order: the folder must exist, then the batch info file, then the
            // locks, before anything is read.
            if (string.IsNullOrWhiteSpace(filePath) || !Directory.Exists(filePath))
                throw new DirectoryNotFoundException("The batch folder \"" + filePath + "\" does not exist.");
            if (!GlobalConfiguration.BatchInfoExists(filePath))
                throw new InvalidDataException("The folder \"" + filePath + "\" is not a valid batch folder: " + SuitcaseConstants.BATCH_INFO + " is missing.");

            if (!ignoreBatchLock)
            {
                IntPtr handle;
                // The batch is refused when another holder has its folder locked, or whenever it
                // is marked as locked for analysis, whoever holds that mark.
                if ((GlobalConfiguration.IsFileLocked(filePath, out handle) && !GlobalConfiguration.IsMyLock(filePath)) ||
                    BatchAccessControl.IsLockedForAnalysis(filePath))
                {
                    throw new IOException("Unable to access the Batch \"" + filePath + "\" because it is currently in use.");
                }
            }

            // A workflow keeps the batch lock, and any other caller has RemoveBatchLock set.
            var result = new AnalysisResult(filePath, dialogService)
            {
                RemoveBatchLock = !isWorkflow
            };
            // Only the batch info is read here; the settings database stays closed until a setting
            // is used.
            result.ReadInfo();
            return result;
        }

        #endregion

        #region Batch info

        public string FileVersion { get; private set; }

        public string AASVersion { get; private set; }

        /// <summary>
        /// Queried from the settings database on every access, with no caching; null when the batch
        /// has no database or no such row.
        /// </summary>
        public string GenomeVersion => GetSetting("genome-version", ANNOTATION_INFORMATION_CATEGORY);

        public string GenomeSpecies => GetSetting("genome-species", ANNOTATION_INFORMATION_CATEGORY);

        public string NcbiVersion => GetSetting("genome-version-ncbi", ANNOTATION_INFORMATION_CATEGORY);

        public string JalbeLixVersion => GetSetting("jalbelix-annotation-jalbelix-build", ANNOTATION_INFORMATION_CATEGORY);

        public string ArrayTypeName { get; private set; }

        public string ArrayTypePackageName { get; private set; }

        public string ArrayDisplayName
        {
            get { return _arrayDisplayName; }
            set
            {
                // Assigning the same string leaves _infoChanged untouched, so Dispose has nothing
                // extra to save.
                if (_arrayDisplayName == value) return;
                _arrayDisplayName = value;
                _infoChanged = true;
            }
        }

        public DateTime DateCreated { get; private set; }

        public string BatchName { get; private set; }

        public string ChipType { get; private set; }

        public string Profile { get; private set; }

        public WorkflowMode WorkflowMode
        {
            get { return _workflowMode; }
            set
            {
                if (ReferenceEquals(_workflowMode, value)) return;
                _workflowMode = value;
                _infoChanged = true;
            }
        }

        public Guid WorkflowGuid { get; private set; }

        public Guid BatchId { get; private set; }

        public IDialogService DialogService { get; set; }

        public string FilePath { get; }

        /// <summary>
        /// The batch is a folder, so its file path and directory path are the same string.
        /// </summary>
        public string DirectoryPath => FilePath;

        public string LibraryPath { get; set; }

        public bool RemoveBatchLock { get; set; }

        public string ArrayCategory { get; set; }

        public string ReferenceName { get; set; }

        public string NAGAFileName { get; set; }

        /// <summary>
        /// The list reference is fixed, but callers add to it directly. SaveInfo writes each entry
        /// as its own Parameter element.
        /// </summary>
        public List<string> WorkflowMessages { get; }

        /// <summary>
        /// Rewrites the whole info file from the current property values, creating its folder first
        /// when missing.
        /// </summary>
        public void SaveInfo()
        {
            var infoPath = GetFullPath(SuitcaseConstants.BATCH_INFO);
            Directory.CreateDirectory(Path.GetDirectoryName(infoPath));
            // With a null encoding the writer produces UTF-8 and writes no encoding attribute in
            // the declaration.
            using (var writer = new XmlTextWriter(infoPath, null))
            {
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("SuitcaseInfo");
                WriteParameter(writer, "FileVersion", FileVersion);
                WriteParameter(writer, "AASVersion", AASVersion);
                WriteParameter(writer, "WorkflowGuid", WorkflowGuid.ToString());
                WriteParameter(writer, "BatchId", BatchId.ToString());
                WriteParameter(writer, "BatchName", BatchName);
                WriteParameter(writer, "ChipType", ChipType);
                WriteParameter(writer, "ArrayTypeName", ArrayTypeName);
                WriteParameter(writer, "ArrayDisplayName", ArrayDisplayName);
                WriteParameter(writer, "ArrayTypePackageName", ArrayTypePackageName);
                WriteParameter(writer, "ArrayCategory", ArrayCategory);
                // A null mode is written as an empty value, which ReadInfo turns back into null.
                WriteParameter(writer, "WorkflowMode", WorkflowMode?.Serialize());
                // The "G" format with the English culture drops fractions of a second, so a date
                // that is saved and read back loses its milliseconds (10:15:30.750 comes back as
                // 10:15:30).
                WriteParameter(writer, "DateCreated", DateCreated.ToString(Utils.EnglishCulture));
                WriteParameter(writer, "Profile", Profile);
                WriteParameter(writer, "LibraryPath", LibraryPath);
                WriteParameter(writer, "ReferenceName", ReferenceName);
                WriteParameter(writer, "NAGAFileName", NAGAFileName);
                // Messages keep their list order in the file, and ReadInfo appends them in that
                // same order.
                foreach (var message in WorkflowMessages)
                    WriteParameter(writer, WORKFLOW_MESSAGE_KEY, message);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            _infoChanged = false;
        }

        /// <summary>
        /// A null value is written as an empty string so the attribute is always present. Such a
        /// value therefore reads back as "" rather than null, except for WorkflowMode.
        /// </summary>
        private static void WriteParameter(XmlTextWriter writer, string key, string value)
        {
            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("key", key);
            writer.WriteAttributeString("value", value ?? string.Empty);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Unknown keys are ignored. For a key that appears twice the later value wins, except for
        /// workflow messages, which accumulate.
        /// </summary>
        private void ReadInfo()
        {
            // DTDs are ignored and no resolver is set, so reading the file loads no external
            // resources.
            using (var reader = XmlReader.Create(GetFullPath(SuitcaseConstants.BATCH_INFO),
                       new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
            {
                var document = new XPathDocument(reader);
                // The path is relative to the document root, so it selects only the Parameter
                // children of a root SuitcaseInfo element.
                foreach (XPathNavigator navigator in document.CreateNavigator().Select("SuitcaseInfo/Parameter"))
                {
                    var key = navigator.GetAttribute("key", string.Empty);
                    // GetAttribute returns an empty string for a missing attribute, so a Parameter
                    // with no value reads as "".
                    var value = navigator.GetAttribute("value", string.Empty);
                    switch (key)
                    {
                        case "FileVersion": FileVersion = value; break;
                        case "AASVersion": AASVersion = value; break;
                        // A value that does not parse as a GUID becomes Guid.Empty instead of
                        // failing the open.
                        case "WorkflowGuid": WorkflowGuid = Guid.TryParse(value, out var workflowGuid) ? workflowGuid : Guid.Empty; break;
                        case "BatchId": BatchId = Guid.TryParse(value, out var batchId) ? batchId : Guid.Empty; break;
                        case "BatchName": BatchName = value; break;
                        case "ChipType": ChipType = value; break;
                        case "ArrayTypeName": ArrayTypeName = value; break;
                        case "ArrayDisplayName": _arrayDisplayName = value; break;
                        case "ArrayTypePackageName": ArrayTypePackageName = value; break;
                        case "ArrayCategory": ArrayCategory = value; break;
                        // Older info files store the mode under WorkflowType. If both keys are
                        // present, the one that comes later in the file wins.
                        case "WorkflowType": _workflowMode = WorkflowMode.FromLegacy(value); break;
                        case "WorkflowMode": _workflowMode = string.IsNullOrEmpty(value) ? null : WorkflowMode.Deserialize(value); break;
                        case "DateCreated":
                            // Parsed with the same culture that SaveInfo used; a date that does
                            // not parse becomes DateTime.MinValue.
                            DateCreated = DateTime.TryParse(value, Utils.EnglishCulture, System.Globalization.DateTimeStyles.None, out var dateCreated) ? dateCreated : DateTime.MinValue;
                            break;
                        case "Profile": Profile = value; break;
                        case "LibraryPath": LibraryPath = value; break;
                        case "ReferenceName": ReferenceName = value; break;
                        case "NAGAFileName": NAGAFileName = value; break;
                        case WORKFLOW_MESSAGE_KEY: WorkflowMessages.Add(value); break;
                    }
                }
            }
        }

        #endregion

        #region Parts

        /// <summary>
        /// Path.Combine returns the name unchanged when it is rooted, so an absolute name points
        /// outside the batch folder. A relative name such as "QC\\x.txt" becomes
        /// &lt;folder&gt;\QC\x.txt.
        /// </summary>
        private string GetFullPath(string name)
        {
            return Path.Combine(DirectoryPath, name);
        }

        public bool PartExists(string fileName)
        {
            // A null or empty name counts as missing, which lets the reader methods pass the null
            // result of FirstPartThatExists straight on.
            return !string.IsNullOrEmpty(fileName) && File.Exists(GetFullPath(fileName));
        }

        public bool AnyPartExists(params string[] fileNames)
        {
            // Any stops at the first part that exists and gives false for no names; AllPartsExist
            // gives true for no names.
            return fileNames.Any(PartExists);
        }

        public bool AllPartsExist(params string[] fileNames)
        {
            return fileNames.All(PartExists);
        }

        /// <summary>
        /// Returns the relative name, not the full path, and null when no part exists.
        /// </summary>
        public string FirstPartThatExists(params string[] filenames)
        {
            return filenames.FirstOrDefault(PartExists);
        }

        /// <summary>
        /// Returns the full path of the first part that exists. When none exists, the full path of
        /// the first name is returned, so callers check the file before using it.
        /// </summary>
        public string FirstFilenameThatExists(params string[] filenames)
        {
            // With names ("a", "b") where only b exists, the result is the full path of b. When
            // neither exists it is the full path of a, and an empty list gives null.
            var name = FirstPartThatExists(filenames) ?? filenames.FirstOrDefault();
            return name == null ? null : GetFullPath(name);
        }

        public Stream GetStreamByName(string fileName, FileMode fileMode = FileMode.Open, FileAccess fileAccess = FileAccess.Read)
        {
            var path = GetFullPath(fileName);
            // Open and Truncate both need an existing file, so only the other modes create the
            // missing parent folder.
            if (fileMode != FileMode.Open && fileMode != FileMode.Truncate)
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A read stream lets others read and write alongside it, while a write stream lets
            // others only read.
            return new FileStream(path, fileMode, fileAccess, fileAccess == FileAccess.Read ? FileShare.ReadWrite : FileShare.Read);
        }

        public Stream GetNewDestinationStream(string name, FileMode fileMode = FileMode.OpenOrCreate, FileAccess fileAccess = FileAccess.ReadWrite)
        {
            var path = GetFullPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The default OpenOrCreate keeps any existing bytes beyond what is written; AddFile
            // passes Create so the part starts empty.
            return new FileStream(path, fileMode, fileAccess, FileShare.Read);
        }

        /// <summary>
        /// Copies the part to outputFilePath, creating its folder when missing.
        /// </summary>
        public void ExtractByName(string fileName, string outputFilePath)
        {
            // GetFullPath is needed for a bare file name, since the directory name of "out.txt"
            // alone is empty and CreateDirectory rejects an empty path.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(outputFilePath)));
            using (var source = GetStreamByName(fileName))
            using (var destination = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
            {
                CopyWithProgress(source, destination, "Extracting " + fileName);
            }
        }

        public void AddFile(string sourceFilePath, string name, bool deleteSourceFile)
        {
            using (var source = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The source file is closed before it is deleted. If the copy throws, the delete
                // is never reached and the source stays.
                AddFile(source, name);
            }

            if (deleteSourceFile)
                File.Delete(sourceFilePath);
        }

        /// <summary>
        /// Copies from the stream's current position to its end. The caller keeps the stream and
        /// must dispose it.
        /// </summary>
        public void AddFile(Stream stream, string name)
        {
            using (var destination = GetNewDestinationStream(name, FileMode.Create, FileAccess.Write))
            {
                CopyWithProgress(stream, destination, "Adding " + name);
            }
        }

        public void RemoveFile(string fileName)
        {
            var path = GetFullPath(fileName);
            // Removing a part that does not exist does nothing.
            if (File.Exists(path))
                File.Delete(path);
        }

        private void CopyWithProgress(Stream source, Stream destination, string status)
        {
            // Counts only the bytes left from the current position. A stream that cannot seek gets
            // -1 and an empty one gets 0, and neither reports any progress.
            var length = source.CanSeek ? source.Length - source.Position : -1L;
            var buffer = new byte[81920];
            var copied = 0L;
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
                copied += read;
                // Progress is a fraction from 0 to 1. For 200000 bytes it is reported at 81920
                // (0.4096), 163840 (0.8192) and 200000 (1.0).
                if (length > 0)
                    OnProgressChanged((double)copied / length, status);
            }
        }

        private void OnProgressChanged(double progress, string status)
        {
            ProgressChanged?.Invoke(this, new ProgressEventArgs(progress, status));
        }

        #endregion

        #region Configuration

        public IAnalysisConfiguration GetAnalysisConfiguration()
        {
            // A batch without the configuration part returns null; otherwise the stream is closed
            // as soon as the configuration has been read.
            if (!PartExists(SuitcaseConstants.ANALYSIS_CONFIGURATION)) return null;
            using (var stream = GetStreamByName(SuitcaseConstants.ANALYSIS_CONFIGURATION))
            {
                return AnalysisConfiguration.ReadAnalysisConfig(stream);
            }
        }

        public ThresholdConfiguration GetThresholdConfiguration()
        {
            if (!PartExists(SuitcaseConstants.THRESHOLD_CONFIGURATION)) return null;
            using (var stream = GetStreamByName(SuitcaseConstants.THRESHOLD_CONFIGURATION))
            {
                return ThresholdConfiguration.LoadConfig(stream);
            }
        }

        public void OverrideAnalysisConfiguration(string analysisConfigurationFilename)
        {
            // Copies the given file over the batch's configuration part and leaves the source file
            // in place.
            AddFile(analysisConfigurationFilename, SuitcaseConstants.ANALYSIS_CONFIGURATION, false);
        }

        #endregion

        #region Readers

        /// <summary>
        /// Reader over the genotype matrix (All_genotypes_by_snps.CHP.bin and its index), or null
        /// when the batch has no genotypes.
        /// </summary>
        public IRawDataReader GetSNPDataReader()
        {
            // Both the matrix and its index are needed; a batch with only one of them has no
            // reader.
            if (!AllPartsExist(SuitcaseConstants.ALL_GENOTYPES_BY_SNPS, SuitcaseConstants.ALL_GENOTYPES_BY_SNPS_INDEX))
                return null;

            // Each call builds and initialises a new reader that the caller disposes.
            // CurrentSNPDataReader keeps one shared reader instead.
            var reader = new BlobReader(this);
            reader.Init();
            return reader;
        }

        public IRawDataReader CurrentSNPDataReader
        {
            // When the batch has no genotypes the cache stays null, so each access tries again and
            // picks up genotypes added later.
            get { return _currentSnpDataReader ?? (_currentSnpDataReader = GetSNPDataReader()); }
        }

        public ITableReader GetSNPSummaryTableReader()
        {
            if (!AllPartsExist(SuitcaseConstants.SNP_SUMMARY_MAIN, SuitcaseConstants.SNP_SUMMARY_HEADER))
                return null;

            var reader = new BinaryTableReader();
            // Both streams are handed to the reader and are not closed here.
            reader.Initialize(GetStreamByName(SuitcaseConstants.SNP_SUMMARY_MAIN), GetStreamByName(SuitcaseConstants.SNP_SUMMARY_HEADER));
            return reader;
        }

        /// <summary>
        /// The sample table: the sample info of the batch joined by sample file name with the
        /// sample QC results (DQC), the QC genotyping report (its columns prefixed "qc_", shown as
        /// "QC "), the genotyping report and the copy-number report, each where the batch has it,
        /// their metrics typed as their readers type them. Null when the batch has none of them.
        /// </summary>
        public ITableReader GetSampleTableReader()
        {
            // The three lists stay index-aligned, so entry i of each describes the same report.
            var readers = new List<ITableReader>();
            var namePrefixes = new List<string>();
            var displayPrefixes = new List<string>();

            void Add(ITableReader reader, string namePrefix, string displayPrefix)
            {
                // A missing report adds nothing to any list, so the prefixes never fall out of
                // step with their readers.
                if (reader == null) return;
                readers.Add(reader);
                namePrefixes.Add(namePrefix);
                displayPrefixes.Add(displayPrefix);
            }

            // The text sample info is used when present; the binary form is read only when the
            // text form is missing.
            if (PartExists(SuitcaseConstants.SAMPLE_INFO))
            {
                Add(ReadTextPart(SuitcaseConstants.SAMPLE_INFO), null, null);
            }
            else if (PartExists(SuitcaseConstants.SAMPLE_INFO_BIN))
            {
                var sampleInfo = new SampleInfoBinaryTableReader();
                sampleInfo.Initialize(GetStreamByName(SuitcaseConstants.SAMPLE_INFO_BIN));
                Add(sampleInfo, null, null);
            }

            // The reports are added in a fixed order, and that order is the order passed to the
            // combined reader.
            Add(ReadTextPart(SuitcaseConstants.APT_GENO_QC_RESULTS, new QCResultTextTableReader()), null, null);
            Add(ReadTextPart(SuitcaseConstants.GENOTYPING_QC_REPORT, new CNReportTextTableReader()), SampleTableColumnKeys.QC_Prefix, SampleTableColumnKeys.QC_Prefix_Display);
            Add(ReadTextPart(SuitcaseConstants.GENOTYPING_REPORT, new CNReportTextTableReader()), null, null);
            // Takes the first of the three CN reports that exists. When none does, the null name
            // yields a null reader and nothing is added.
            Add(ReadTextPart(FirstPartThatExists(SuitcaseConstants.AXIOMCN_REPORT, SuitcaseConstants.AXIOMCNVMIX_REPORT, SuitcaseConstants.AXIOMHMM_REPORT), new CNReportTextTableReader { MetricsAsNumbers = true }), null, null);
            // Without sample info or any report there is no table, and no combined reader is
            // built.
            if (readers.Count == 0) return null;

            // The sample info's plate and well are kept where a report repeats them.
            var sampleTable = new DuplicateColumnFilterReader();
            sampleTable.Initialize(readers, namePrefixes, displayPrefixes);
            // The source readers are disposed as soon as Initialize returns, so the combined
            // reader is the only one handed back.
            foreach (var reader in readers)
                reader.Dispose();
            return sampleTable;
        }

        /// <summary>
        /// The CN region summary (AxiomCN or AxiomCNVMix), or null when the batch has none.
        /// </summary>
        public ITableReaderEx GetCNSummaryTableReader()
        {
            // Takes the first of the two summary parts that exists, or returns null when the batch
            // has neither.
            return ReadTextPart(FirstPartThatExists(SuitcaseConstants.AXIOMCN_SUMMARY, SuitcaseConstants.AXIOMCNVMIX_SUMMARY), new CNRegionsSummaryTextTableReader());
        }

        public ITableReaderEx GetCNRegionQCTableReader()
        {
            return ReadTextPart(SuitcaseConstants.CNVMIXUTIL_CNREGIONS_QC);
        }

        /// <summary>
        /// The CN region calls, one row per sample and region, keyed by the sample (first column).
        /// </summary>
        public ITableReaderEx GetCNSegmentsTableReader()
        {
            // Reads whichever of the two region call parts exists first.
            return ReadTextPart(FirstPartThatExists(SuitcaseConstants.AXIOMCN_REGION_CALLS, SuitcaseConstants.AXIOMCNVMIX_REGION_CALLS), new CNCallsTextTableReader());
        }

        public ITableReaderEx GetCNDiscoverySegmentsTableReader(Stream stream)
        {
            // Reads the stream the caller passes in rather than a batch part, and sets no FileName
            // on the reader.
            var reader = new TextTableReader();
            reader.Initialize(stream);
            return reader;
        }

        public ITableReaderEx GetCNDiscoveryLohSegmentsTableReader(Stream stream)
        {
            var reader = new TextTableReader();
            reader.Initialize(stream);
            return reader;
        }

        /// <summary>
        /// A reader passed in is set up and returned; when the part is missing, null is returned
        /// and that reader is left untouched. FileName holds the full path.
        /// </summary>
        private TextTableReader ReadTextPart(string name, TextTableReader reader = null)
        {
            if (!PartExists(name)) return null;

            reader = reader ?? new TextTableReader();
            reader.FileName = GetFullPath(name);
            reader.Initialize(GetStreamByName(name));
            return reader;
        }

        public ISNPListManager SNPListManager
        {
            // Created on first use with this batch, and disposed and cleared in Dispose.
            get { return _snpListManager ?? (_snpListManager = new SNPListManager(this)); }
        }

        public UserColorManager UserColorManager
        {
            get { return _userColorManager ?? (_userColorManager = new UserColorManager()); }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Opens the batch database, creating it and its Settings table when missing.
        /// </summary>
        public void Connect()
        {
            // Calling it again while the database is open does nothing.
            lock (_settingsLock)
            {
                if (_connection != null) return;

                var path = GetFullPath(SETTINGS_DATABASE);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Opening the connection creates the database file when it is missing, which is
                // why its folder is created first.
                var connection = new SQLiteConnection("Data Source=" + path + ";");
                connection.Open();
                // The table has no key, so nothing in the table stops duplicate rows. SetSetting
                // keeps one row per name and category by updating before it inserts.
                using (var command = new SQLiteCommand("CREATE TABLE IF NOT EXISTS Settings (Name TEXT NOT NULL, Category TEXT, Value TEXT)", connection))
                {
                    command.ExecuteNonQuery();
                }

                // Assigned only after the table exists, so a failure above leaves _connection null
                // and the next call tries again.
                _connection = connection;
            }
        }

        public void Disconnect()
        {
            lock (_settingsLock)
            {
                if (_connection == null) return;
                _connection.Close();
                _connection.Dispose();
                _connection = null;
            }
        }

        public void Optimize()
        {
            lock (_settingsLock)
            {
                // With no open connection and no database file there is nothing to compact, and
                // none is created. Otherwise the connection is opened and stays open afterwards.
                if (_connection == null && !PartExists(SETTINGS_DATABASE)) return;
                Connect();
                using (var command = new SQLiteCommand("VACUUM", _connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs a settings command on the open database. A read on a batch that has no database yet
        /// finds nothing and creates none.
        /// </summary>
        private T WithSettings<T>(bool forWriting, T noDatabaseValue, Func<SQLiteConnection, T> action)
        {
            lock (_settingsLock)
            {
                if (_connection == null)
                {
                    // Reads on a batch without a database return the fallback. Writes create the
                    // database, and RemoveSetting counts as a read, so it creates none.
                    if (!forWriting && !PartExists(SETTINGS_DATABASE)) return noDatabaseValue;
                    Connect();
                }

                // The callback runs under the lock, so its commands never overlap with another
                // settings call.
                return action(_connection);
            }
        }

        private static SQLiteCommand CreateCommand(SQLiteConnection connection, string sql, string key, string category)
        {
            // A null category leaves the category out of the condition, so the key matches in any
            // category; the statements take {0} for that condition.
            var command = new SQLiteCommand(string.Format(sql, category == null ? string.Empty : " AND Category = @category"), connection);
            command.Parameters.AddWithValue("@name", key);
            if (category != null)
                command.Parameters.AddWithValue("@category", category);
            return command;
        }

        public string GetSetting(string key, string category = null)
        {
            return WithSettings(false, null, connection =>
            {
                // With a null category, any row with that name can match, and LIMIT 1 without
                // ORDER BY leaves open which category's value comes back. SetSetting, by contrast,
                // treats a null category as NULL.
                using (var command = CreateCommand(connection, "SELECT Value FROM Settings WHERE Name = @name{0} LIMIT 1", key, category))
                {
                    var value = command.ExecuteScalar();
                    // ExecuteScalar gives null when there is no row and DBNull when the stored
                    // value is NULL; both come back as null.
                    return value == null || value is DBNull ? null : (string)value;
                }
            });
        }

        public void SetSetting(string key, string value, string category = null)
        {
            WithSettings(true, 0, connection =>
            {
                int updated;
                using (var command = new SQLiteCommand(
                           "UPDATE Settings SET Value = @value WHERE Name = @name AND Category IS @category", connection))
                {
                    command.Parameters.AddWithValue("@value", (object)value ?? DBNull.Value);
                    command.Parameters.AddWithValue("@name", key);
                    command.Parameters.AddWithValue("@category", (object)category ?? DBNull.Value);
                    updated = command.ExecuteNonQuery();
                }

                // For SetSetting("a", "1", "C") followed by SetSetting("a", "2", "C"), the first
                // call inserts a row and the second updates it, leaving one row holding "2".
                if (updated > 0) return updated;

                using (var command = new SQLiteCommand(
                           "INSERT INTO Settings (Name, Category, Value) VALUES (@name, @category, @value)", connection))
                {
                    command.Parameters.AddWithValue("@name", key);
                    command.Parameters.AddWithValue("@category", (object)category ?? DBNull.Value);
                    command.Parameters.AddWithValue("@value", (object)value ?? DBNull.Value);
                    return command.ExecuteNonQuery();
                }
            });
        }

        public void RemoveSetting(string key, string category = null)
        {
            // Passes false so that removing a setting from a batch with no database neither
            // creates one nor fails.
            WithSettings(false, 0, connection =>
            {
                using (var command = CreateCommand(connection, "DELETE FROM Settings WHERE Name = @name{0}", key, category))
                {
                    return command.ExecuteNonQuery();
                }
            });
        }

        public IEnumerable<KeyValuePair<string, string>> GetSettingsByCategory(string category)
        {
            return WithSettings(false, new List<KeyValuePair<string, string>>(), connection =>
            {
                var settings = new List<KeyValuePair<string, string>>();
                // IS matches NULL as well, so a null category lists the rows whose category is
                // NULL.
                using (var command = new SQLiteCommand("SELECT Name, Value FROM Settings WHERE Category IS @category", connection))
                {
                    command.Parameters.AddWithValue("@category", (object)category ?? DBNull.Value);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            settings.Add(new KeyValuePair<string, string>(reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
                    }
                }

                return settings;
            });
        }

        public List<string> GetNamesByPrefix(string prefix)
        {
            return WithSettings(false, new List<string>(), connection =>
            {
                var names = new List<string>();
                // Uses substr rather than LIKE so that % and _ in the prefix match literally.
                // Prefix "ab" matches "abc" but not "xab", an empty prefix matches every name, and
                // DISTINCT merges the same name found in several categories.
                using (var command = new SQLiteCommand("SELECT DISTINCT Name FROM Settings WHERE substr(Name, 1, length(@prefix)) = @prefix", connection))
                {
                    command.Parameters.AddWithValue("@prefix", prefix ?? string.Empty);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            names.Add(reader.GetString(0));
                    }
                }

                return names;
            });
        }

        public string AnnotationFileName => GetSetting(ANNOTATION_FILE_NAME_KEY, ANNOTATION_CATEGORY);

        public void SetAnnotationInformation(string annotationFileName, IReadOnlyDictionary<string, string> kvInformation)
        {
            SetSetting(ANNOTATION_FILE_NAME_KEY, annotationFileName, ANNOTATION_CATEGORY);
            // Takes a snapshot of the old information rows and removes them all, so keys missing
            // from the new set do not linger.
            foreach (var pair in GetSettingsByCategory(ANNOTATION_INFORMATION_CATEGORY).ToList())
                RemoveSetting(pair.Key, ANNOTATION_INFORMATION_CATEGORY);
            if (kvInformation != null)
            {
                foreach (var pair in kvInformation)
                    SetSetting(pair.Key, pair.Value, ANNOTATION_INFORMATION_CATEGORY);
            }

            // Raised only after every write, so handlers that read the genome properties see the
            // new values.
            AnnotationChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Events

        public event ProgressChangedEventHandler ProgressChanged;

        public event EventHandler AnnotationChanged;

        #endregion

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;

            // Cached readers and managers are released first, then the info is saved if changed,
            // and the database closes last.
            _currentSnpDataReader?.Dispose();
            _currentSnpDataReader = null;
            _snpListManager?.Dispose();
            _snpListManager = null;
            _userColorManager?.Dispose();
            _userColorManager = null;
            // Batch info set after loading (the workflow mode, the display name) is kept.
            if (_infoChanged && Directory.Exists(DirectoryPath))
                SaveInfo();
            // Closing the connection releases the database file; a later settings call would open
            // it again.
            Disconnect();
        }
    }
}
