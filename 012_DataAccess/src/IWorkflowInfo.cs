#region

using System;
using System.Collections.Generic;
using System.IO;
using DataAccess.Configuration;
using System.Collections.Concurrent;

#endregion

namespace DataAccess
{
    /// <summary>
    /// This class contains methods and properties used to store information about a workflow
    /// </summary>
    public interface IWorkflowInfo
    {
        /// <summary>
        /// unique identifier for the workflow.
        /// </summary>
        Guid WorkflowGuid { get; }

        /// <summary>
        /// unique identifier for the batch.
        /// </summary>
        Guid BatchId { get; }

        /// <summary>
        /// chip type that was used when creating this workflow.
        /// </summary>
        string ChipType { get; }

        /// <summary>
        /// name of the batch used to create this workflow.
        /// </summary>
        string BatchName { get; }


        /// <summary>
        /// Name of array type for this workflow
        /// </summary>
        string ArrayTypeName { get; }


        /// <summary>
        /// Name of array type for this workflow
        /// </summary>
        string ArrayDisplayName { get; }

        /// <summary>
        /// array category associated with the type
        /// </summary>
        string AnalysisCategory { get; set; }

        /// <summary>
        /// Name of array type package for this workflow
        /// </summary>
        string ArrayTypePackageName { get; }


        /// <summary>
        /// Workflow mode. For example - Best Practices, Sample QC, etc
        /// </summary>
        WorkflowMode WorkflowMode { get; }


        /// <summary>
        /// Created data of the Workflow
        /// </summary>
        DateTime DateCreated { get; }


        /// <summary>
        /// Recommended settings file used for the workflow.
        /// </summary>
        string Profile { get; }

        /// <summary>
        /// Path where the suitcase file is.
        /// </summary>
        string SuitcaseFilePath { get; }

        /// <summary>
        /// Path to suitcase file used to create this workflow. Data from this workflow will
        /// be carried over into this workflow.
        /// </summary>
        string InputSuitcaseFilePath { get; }

        /// <summary>
        /// path where the output files will be saved.
        /// </summary>
        string OutputPath { get; }

        /// <summary>
        /// path to where the workflow information is stored.
        /// </summary>
        string InfoFilePath { get; }

        /// <summary>
        /// path to the library files used to create this workflow.
        /// </summary>
        string LibraryPath { get; }

        /// <summary>
        /// Path to where APT temp files can be stored.  If SuitcaseCleanup setting is on, this
        /// will be the same as OutputPath, otherwise it will be <OutputPath>\temp
        /// </summary>
        string TempDirectory { get; } 

        /// <summary>
        /// Path to where the log files created by APT tools will be written.  If LogCleanup setting
        /// is on, this will be the same as OutputPath, otherwise it will be <Profilename> so that
        /// different types of runs will be separated from each other.
        /// </summary>
        string LogDirectory { get; }

        /// <summary>
        /// Full path to the inbred files which are located in the batch
        /// </summary>
        string InbredFilename { get; }

        /// <summary>
        /// Flag if we deleting a refmodel batch when using suitcases
        /// </summary>
        bool DeleteRefModelBatch { get; }

        /// <summary>
        /// Flag if we are deleting all the unneccessary files as a part of disk cleanup
        /// </summary>
        bool DiskCleanup { get; set; }

        /// <summary>
        /// Number of CEL files in this workflow.
        /// </summary>
        int CelCount { get; }

        /// <summary>
        /// Elapsed time is held as text rather than a TimeSpan, so parse it before doing
        /// arithmetic.
        /// </summary>
        string Elapsed { get; set; }

        /// <summary>
        /// This is the name of the current suitcase.
        /// </summary>
        String SourceBatch { get; }

        /// <summary>
        /// Flag indicating if this workflow is a suitcase.
        /// </summary>
        bool IsSuitCase { get; }

        /// <summary>
        /// Name of the current reference model.  This can be set after creation
        /// </summary>
        string ReferenceName { get; set; }

        /// <summary>
        /// Flag if the Reduce Genotyping Batch Size setting is turned on
        /// </summary>
        bool ReduceGenotypingBatchSize { get; set; }

        /// <summary>
        /// Saving the summaries as A5
        /// </summary>
        bool SaveSummaryInA5Format { get; set; }

        /// <summary>
        /// Progress in 0 to 100 scale, whereas Progress is 0 to 1 scale.
        /// Shows the progress of the step at its current progress multiplier
        /// </summary>
        double ShownProgress { get; }


        /// <summary>
        /// fires when the status changes.
        /// </summary>
        event Action<WorkflowInfo> StatusChanged;

        /// <summary>
        /// fires when the progress changes.
        /// </summary>
        event Action<WorkflowInfo> ProgressChanged;

        /// <summary>
        /// fires when the message changes.
        /// </summary>
        event Action<WorkflowInfo> MessageChanged;

        /// <summary>
        /// fires when the warning changes.
        /// </summary>
        event Action<WorkflowInfo> WorkflowWarningChanged;

        /// <summary>
        /// Flag that indicates if the tasks associated with the workflow is cancelling 
        /// </summary>
        bool IsCancelling { get; }

        /// <summary>
        /// Contains the status for this workflow
        /// </summary>
        WorkflowStatus Status { get; set; }

        /// <summary>
        /// Progress in 0 to 1 scale. 
        /// Can also be considered a percentage of the task.
        /// Shows the progress of the step without taking into account its progress multiplier
        /// </summary>
        double Progress { get; set; }

        /// <summary>
        /// Contains the message about the workflow
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Contains a warning string for this workflow.
        /// </summary>
        string WorkflowWarning { get; set; }

        /// <summary>
        /// Function to check if a suitcase has a part
        /// </summary>
        /// <param name="partName">name of the part</param>
        /// <returns>if the part exists</returns>
        bool PartExists( string partName );

        /// <summary>
        /// Function to get a suitcase part
        /// </summary>
        /// <param name="name">name of the part</param>
        /// <returns>parts stream</returns>
        Stream GetPart( string name );

        /// <summary>
        /// This function reads the contents information for each cel file from the
        /// genotype_call_attributes_tsv file.
        /// </summary>
        void LoadSampleInfos();

        void SetInbredFileInBatch();
        /// <summary>
        /// Save all the changes to the tsv files.
        /// </summary>
        void SaveHeaders();

        /// <summary>
        /// Delete this workflow info.
        /// </summary>
        void Delete();

        /// <summary>
        /// Save the workflow infomation.
        /// </summary>
        void Save();

        /// <summary>
        /// Returns all the available samples.
        /// </summary>
        /// <returns>Returns the available samples.</returns>
        List<SampleInfo> GetSampleInfos();

        /// <summary>
        /// Get the configuration file associated with the batch ( run ).
        /// </summary>
        /// <returns>The configuration file associated with alog ( run ).</returns>
        IAnalysisConfiguration GetAnalysisConfig();

        /// <summary>
        /// Get the threshold configuration for a given workflow batch
        /// </summary>
        /// <returns>The configuration file associated with alog ( run ).</returns>
        ThresholdConfiguration GetThresholdConfig();

        /// <summary>
        /// Lists all Cel Files. This will prefer a workflow's suitcase
        /// if there is one over the actual celfiles in the main directory
        /// </summary>
        /// <returns>the list</returns>
        List<String> GetCelFileList();

        /// <summary>
        /// If this is a workflow batch, this method will reset the Cel File list so that
        /// if new samples were added to the sccan, the workflow will update the number
        /// of samples
        /// </summary>
        void ResetCelFileList();

        /// <summary>
        /// Saves this object's current sample attributes to the files stored in the txtFile and zipFile.
        /// If extractFilesFromZip is set to true (default), the zipFile will be opened with the txtFile
        /// extracted out of it for processing.  If the txtFile and zipFile are differnt, the txtFile will
        /// be copied into the zip archive under the name "sample_attributes.sample_table.tsv"
        /// </summary>
        /// <param name="txtFile">The existing tsv containing the sample attributes - can be same as zipFile if extractFilesFromZip is set to true .</param>
        /// <param name="zipFile">The file which contains or will contain the sample_attributes.tsv - can be same as txtFile if extractFilesFromZip is set to true.</param>
        /// <param name="extractFilesFromZip"></param>
        void SampleAttributesFileSaveTo(string txtFile, string zipFile, bool extractFilesFromZip=true);

        /// <summary>
        /// Multiply progress by the given multiplier and enter the progress multiplier mode if not already in it.
        /// </summary>
        /// <param name="multiplier">The value by which the fractional progress will be multiplied.</param>
        void SetProgressMultiplierMode( double multiplier );

        /// <summary>
        /// Exit the progress multiplier mode and reset the progress multiplier to 1.
        /// </summary>
        void ResetProgressMultiplierMode();
    }
}
