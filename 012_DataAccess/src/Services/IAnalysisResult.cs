using DataAccess.Configuration;
using DataAccess.CommonEventArgs.EventHandlers;
using DataAccess.Interfaces;

using System;
using System.Collections.Generic;
using System.IO;

namespace DataAccess.Services
{
    /// <summary>
    /// General interface for various .axiom_analysis files allowing access to IAnalysisConfiguration.
    /// </summary>
    public interface IAnalysisResult : IDisposable
    {
        /// <summary>
        /// Version and genome metadata stored in the analysis file.
        /// </summary>
        string FileVersion { get; }

        string AASVersion { get; }

        string GenomeVersion { get; }

        string GenomeSpecies { get; }

        string NcbiVersion { get; }

        string JalbeLixVersion { get; }

        string ArrayTypeName { get; }

        string ArrayTypePackageName { get; }

        /// <summary>
        /// Settable, unlike the other metadata fields.
        /// </summary>
        string ArrayDisplayName { get; set; }

        DateTime DateCreated { get; }

        string BatchName { get; }

        string ChipType { get; }

        string Profile { get; }

        /// <summary>
        /// Can be changed after the analysis is loaded.
        /// </summary>
        WorkflowMode WorkflowMode { get; set; }

        /// <summary>
        /// Identifiers of the workflow run and of the batch.
        /// </summary>
        Guid WorkflowGuid { get; }

        Guid BatchId { get; }

        /// <summary>
        /// Dialog service used to show messages; it can be set after construction.
        /// </summary>
        IDialogService DialogService { get; set; }

        /// <summary>
        /// Path of the analysis file and of the folder that holds it.
        /// </summary>
        string FilePath { get; }
        string DirectoryPath { get; }

        /// <summary>
        /// GetSNPDataReader creates a reader; CurrentSNPDataReader exposes the reader currently in
        /// use.
        /// </summary>
        IRawDataReader GetSNPDataReader();
        IRawDataReader CurrentSNPDataReader { get; }

        /// <summary>
        /// Reader for the SNP summary table stored in SNP_SUMMARY_MAIN and SNP_SUMMARY_HEADER.
        /// </summary>
        ITableReader GetSNPSummaryTableReader();

        ITableReader GetSampleTableReader();

        /// <summary>
        /// Creates a reader that encapsulates a text table reader
        /// reading table of CN-Summary text. The cnsummary text file is specific 
        /// to a CN reference file and contains the following columns:
        ///   SNP_ID     The SNP ID
        ///   chr        The chromosomal position
        ///   pos        The positional number
        ///   <setname>  The reference set name.
        ///              The <setname>A5 column is a bit array showing
        ///              the CN segment for each sample (bit set true),
        ///              and false if the SNP is in a non-segment.
        /// This reader adds a 'Call' column that gets the modified values of the
        /// <setname> column rather than A5 column. The Call column may contain
        /// NoCall values as well. One may use this column as a SNP list, since
        /// it contains SNP information for both CN-P and CN-N state samples.
        /// </summary>
        /// <returns></returns>
        ITableReaderEx GetCNSummaryTableReader();
        /// <summary>
        /// Reader for the CN region QC table.
        /// </summary>
        ITableReaderEx GetCNRegionQCTableReader();

        /// <summary>
        /// The discovery readers take the source data as a stream supplied by the caller.
        /// </summary>
        ITableReaderEx GetCNSegmentsTableReader();
        ITableReaderEx GetCNDiscoverySegmentsTableReader(Stream stream);
        ITableReaderEx GetCNDiscoveryLohSegmentsTableReader(Stream stream);

        /// <summary>
        /// Names are paths inside the archive, such as the constants in SuitcaseConstants.
        /// </summary>
        bool PartExists(string fileName);
        bool AnyPartExists(params string[] fileNames);
        bool AllPartsExist(params string[] fileNames);

        /// <summary>
        /// Returns the first of the provided parameter filenames that is found in the suitcase's Addendum.
        /// Typically used when a file may have more than one valid name.
        /// </summary>
        /// <param name="filenames">The filenames.</param>
        string FirstPartThatExists(params string[] filenames);

        /// <summary>
        /// Returns the first of the provided parameter filenames that is found in the suitcase's Addendum.
        /// Typically used when a file may have more than one valid name.
        /// </summary>
        /// <param name="filenames"></param>
        string FirstFilenameThatExists(params string[] filenames);

        /// <summary>
        /// Opens a part for reading unless another file mode or access is given.
        /// </summary>
        Stream GetStreamByName(string fileName, FileMode fileMode = FileMode.Open, FileAccess fileAccess = FileAccess.Read);

        /// <summary>
        /// Extracts given file to specified outputFilePath.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="outputFilePath"></param>
        void ExtractByName(string fileName, string outputFilePath);

        /// <summary>
        /// When deleteSourceFile is true, the source file on disk is removed after it is added.
        /// </summary>
        void AddFile(string sourceFilePath, string name, bool deleteSourceFile);

        /// <summary>
        /// Adds the content of the stream under the given part name.
        /// </summary>
        void AddFile(Stream stream, string name);

        /// <summary>
        /// Removes the named part from the archive.
        /// </summary>
        void RemoveFile(string fileName);

        /// <summary>
        /// Opens a stream for writing a part, creating it if it does not exist.
        /// </summary>
        Stream GetNewDestinationStream(string name, FileMode fileMode = FileMode.OpenOrCreate, FileAccess fileAccess = FileAccess.ReadWrite);

        /// <summary>
        /// Reads the analysis and threshold configuration stored in the archive.
        /// </summary>
        IAnalysisConfiguration GetAnalysisConfiguration();
        ThresholdConfiguration GetThresholdConfiguration();
        /// <summary>
        /// Opens and closes the connection to the archive database.
        /// </summary>
        void Connect();
        void Disconnect();
        /// <summary>
        /// Compacts or tidies the underlying storage.
        /// </summary>
        void Optimize();

        /// <summary>
        /// Replaces the stored analysis configuration with the given file.
        /// </summary>
        void OverrideAnalysisConfiguration(string analysisConfigurationFilename);

        /// <summary>
        /// Get value of given setting.
        /// </summary>
        /// <param name="key">Setting key.</param>
        /// <param name="category">Optional argument to narrow down Category column in Settings table</param>
        /// <returns>Setting's value or null.</returns>
        string GetSetting(string key, string category = null);

        /// <summary>
        /// Set value of given setting.
        /// </summary>
        /// <param name="key">Name of the setting.</param>
        /// <param name="value">New value of the setting.</param>
        /// <param name="category">Optional argument to narrow down Category column in Settings table</param>
        void SetSetting(string key, string value, string category = null);

        /// <summary>
        /// Remove setting record from Settings table.
        /// </summary>
        /// <param name="key">Name of the setting.</param>
        /// <param name="category">Optional argument to narrow down Category column in Settings table</param>
        void RemoveSetting(string key, string category = null);

        /// <summary>
        /// Gets collection of Key/Value pairs identified by specific category.
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        IEnumerable<KeyValuePair<string, string>> GetSettingsByCategory(string category);

        /// <summary>
        /// Gets all Settings names that start with given prefix.
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        List<string> GetNamesByPrefix(string prefix);

        /// <summary>
        /// Name of the annotation file; use SetAnnotationInformation to change it so that the
        /// AnnotationChanged event is raised.
        /// </summary>
        string AnnotationFileName { get; }

        /// <summary>
        /// Name of the NAGA annotation file.
        /// </summary>
        string NAGAFileName
        {
            get; set;
        }

        /// <summary>
        /// Sets annotation file name and annotation (informatin) to database.
        /// Raises event to notify other components that the annotation has changed.
        /// </summary>
        /// <param name="annotationFileName"></param>
        /// <param name="kvInformation"></param>
        void SetAnnotationInformation(string annotationFileName, IReadOnlyDictionary<string, string> kvInformation);

        /// <summary>
        /// Managers for SNP lists and for colors set per sample.
        /// </summary>
        ISNPListManager SNPListManager { get; }

        UserColorManager UserColorManager { get; }

        /// <summary>
        /// Path of the library files folder.
        /// </summary>
        string LibraryPath
        {
            get; set;
        }

        /// <summary>
        /// Controls whether the batch lock is removed.
        /// </summary>
        bool RemoveBatchLock
        {
            get; set;
        }

        /// <summary>
        /// Array Category (e.g. Human_Diversity_Genotyping v2), for temporary folder which needs above information in a older suitcases.
        /// </summary>
        string ArrayCategory
        {
            get; set;
        }

        /// <summary>
        /// Name of the reference in use.
        /// </summary>
        string ReferenceName
        {
            get; set;
        }

        /// <summary>
        /// ReadOnly field for warning messages encountered during batch load. Messages get logged into DataImporter.log.
        /// </summary>
        List<string> WorkflowMessages
        {
            get;
        }

        /// <summary>
        /// Save batch info.
        /// </summary>
        void SaveInfo();

        #region Events

        /// <summary>
        /// ProgressChanged reports progress of long tasks; AnnotationChanged is raised by
        /// SetAnnotationInformation.
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
        event EventHandler AnnotationChanged;

        #endregion Events
    }
}
