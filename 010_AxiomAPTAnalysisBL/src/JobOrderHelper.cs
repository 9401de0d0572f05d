/*
 * Deletes workflow output files on abort or after analysis, using comma-separated name lists from
 * application settings. It also appends diagnostic text to log files under a debug directory,
 * writes and reads the XML job order files that name an executable and its parameters, and checks
 * that required executables and input files exist. The only shared state is _debugDir: the logging
 * methods do nothing until Init or InitReanalyze has set it. The cleanup and logging methods
 * swallow their own exceptions, so a failed delete or write leaves files in place without any
 * signal to the caller.
 */
using DataAccess;
using DataAccess.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Reflection;
using System.Diagnostics;

namespace AxiomAPTAnalysisBL
{
  public class JobOrderHelper
  {
    /// <summary>
    /// Root folder for every log file written here; stays null until Init or InitReanalyze runs,
    /// and each LogTo* method returns early while it is null or empty, so messages logged before
    /// initialization are dropped.
    /// </summary>
    private static string _debugDir;

    #region Constants

    /// <summary>
    /// Relative to _debugDir; written only by the LogToFile overloads, and only while the
    /// DebugWorkflow setting is true.
    /// </summary>
    private const string DebugFileName = @"Logs\DebugAxiomWorkflow.txt";
    /// <summary>
    /// Relative to _debugDir; written by LogToAxiomWorkflowLogFile whatever the DebugWorkflow
    /// setting is.
    /// </summary>
    private const string AxiomWorkflowLogFileName = @"Logs\AxiomWorkflowLog.txt";

    #endregion

    /// <summary>
    /// Returns the relative name only; a caller needing the real location must combine it with the
    /// same directory passed to Init.
    /// </summary>
    public static string GetWorkflowLogFileName()
    {
      return AxiomWorkflowLogFileName;
    }

    /// <summary>
    /// Called at the start of a fresh run. Storing the directory before deleting means that if
    /// debugDirIn is null, _debugDir is already null when Path.Combine throws, so the swallowed
    /// exception leaves logging disabled.
    /// </summary>
    public static void Init(string debugDirIn)
    {
      try
      {
        _debugDir = debugDirIn;
        // Both logs are deleted so each new run starts them empty; later writes append.
        Utils.TryDeleteFile(Path.Combine(_debugDir, DebugFileName));   //clean the file        
        Utils.TryDeleteFile(Path.Combine(_debugDir, AxiomWorkflowLogFileName));//clean the file                
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Unlike Init, existing log files are kept, so a reanalysis appends to the logs of the earlier
    /// run.
    /// </summary>
    public static void InitReanalyze(string debugDirIn)
    {
      try
      {
        _debugDir = debugDirIn;
      }
      catch (Exception)
      {
      }
    }


    #region General

    /// <summary>
    /// Returns the list of missing files
    /// </summary>
    public static List<string> ValidateFolder(string folderPath)
    {
      // Returned paths are full paths (folderPath plus name), not the bare names from the setting.
      List<string> missingFiles = new List<string>();
      // If anything throws part-way, the names collected so far are returned, so an empty list
      // does not by itself prove every required file is present.
      try
      {
        // ValidateReqdFiles holds comma-separated file names relative to folderPath, e.g.
        // "a.txt,b.txt" checks folderPath\a.txt and folderPath\b.txt.
        string csv = Properties.Settings.Default.ValidateReqdFiles.Trim();
        foreach (string file in Utils.ParseLine(csv, ','))
        {
          string filePath = Path.Combine(folderPath, file);
          if (!File.Exists(filePath))
          {
            missingFiles.Add(filePath);
          }
        }
      }
      catch (Exception)
      {
      }
      return missingFiles;
    }

    /// <summary>
    /// Removes the SNP polisher list first, then the supplemental list; both names are resolved
    /// against outputPath.
    /// </summary>
    public static void AbortCleanupSnPolisherAndSuppFiles(string outputPath)
    {
      try
      {
        RemoveFilesByGivenCsvFileNames(outputPath, Properties.Settings.Default.AbortCleanupSNPPolisherFiles);
        RemoveFilesByGivenCsvFileNames(outputPath, Properties.Settings.Default.AbortCleanupPS_SupplementalFiles);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Genotyping outputs are removed first, then the SNP polisher and supplemental lists through
    /// the method above, so one call clears all three groups.
    /// </summary>
    public static void AbortCleanupGenotypingAndSnPolisherFiles(string outputPath)
    {
      try
      {
        RemoveFilesByGivenCsvFileNames(outputPath, Properties.Settings.Default.AbortCleanupGenotypingFiles);
        AbortCleanupSnPolisherAndSuppFiles(outputPath);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Only three modes delete anything; any other mode is a no-op. Reanalyze removes just the
    /// supplemental list, Reanalyze2 just the OTV caller list, and PostProcessingMetricsOnly both
    /// SNP polisher and supplemental lists.
    /// </summary>
    public static void AbortCleanupForReanalyzeSnp(IWorkflowInfo workflow)
    {
      if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.PostProcessingMetricsOnly))
      {
        AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
      }
      else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Reanalyze))
      {
        RemoveFilesByGivenCsvFileNames(workflow.OutputPath, Properties.Settings.Default.AbortCleanupPS_SupplementalFiles);
      }
      else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Reanalyze2))
      {
        RemoveFilesByGivenCsvFileNames(workflow.OutputPath, Properties.Settings.Default.AbortCleanupOTVCallerFiles);
      }
    }

    /// <summary>
    /// Cleanup widens with how early the workflow starts. The three SampleQC modes remove sample
    /// QC, genotyping, SNP polisher and supplemental lists. Genotyping removes the last three.
    /// PostProcessingMetricsOnly removes the last two. Other modes remove nothing. Files not named
    /// in these settings stay in place.
    /// </summary>
    public static void AbortCleanupButKeepLogsAndReqdFiles(IWorkflowInfo workflow)
    {
      try
      {
        if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQC) ||
                    workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCCopyNumber) ||
                    workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCCopyNumberCytoscanHD))
        {
          string filesStr = Properties.Settings.Default.AbortCleanupSampleQCFiles;
          RemoveFilesByGivenCsvFileNames(workflow.OutputPath, filesStr);
          filesStr = Properties.Settings.Default.AbortCleanupGenotypingFiles;
          RemoveFilesByGivenCsvFileNames(workflow.OutputPath, filesStr);
          AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
        }
        else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Genotyping))
        {
          string filesStr = Properties.Settings.Default.AbortCleanupGenotypingFiles;
          RemoveFilesByGivenCsvFileNames(workflow.OutputPath, filesStr);
          AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
        }
        else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.PostProcessingMetricsOnly))
        {
          AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Each comma-separated name is resolved against outputPath; names that do not exist are
    /// skipped. An exception on one entry stops the loop, so later names in the list are not
    /// attempted.
    /// </summary>
    public static void RemoveFilesByGivenCsvFileNames(string outputPath, string filestoBeRemoved)
    {
      try
      {
        foreach (string csvFileName in Utils.ParseLine(filestoBeRemoved.Trim(), ','))
        {
          string file = Path.Combine(outputPath, csvFileName);
          if (File.Exists(file))
          {
            Utils.TryDeleteFile(file);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Deletes every top-level file and subfolder of folderPath except those named in itemsToKeep;
    /// kept folders are not looked into. Empty entries are dropped, so an empty or all-comma
    /// itemsToKeep deletes everything in the folder.
    /// </summary>
    public static void CleanFolderExceptByCsvNames(string folderPath, string itemsToKeep)
    {
      try
      {
        // Keep entries become full paths so they can be compared with what
        // Directory.GetFiles/GetDirectories return; HashSet uses the default case-sensitive string
        // comparison, so "Logs" keeps folderPath\Logs but "logs" does not.
        var foldersAndFilesToKeep = new HashSet<string>(itemsToKeep.Trim().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => Path.Combine(folderPath, f)));

        foreach (string file in Directory.GetFiles(folderPath))
        {
          if (!foldersAndFilesToKeep.Contains(file))
          {
            Utils.TryDeleteFile(file);
          }
        }
        foreach (string folder in Directory.GetDirectories(folderPath))
        {
          if (!foldersAndFilesToKeep.Contains(folder))
          {
            Utils.TryDeleteFolder(folder);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Deletion happens only when AbortKeepLogs is true; otherwise this call leaves the output
    /// folder untouched.
    /// </summary>
    public static void AbortCleanup(IWorkflowInfo workflow)
    {
      if (Properties.Settings.Default.AbortKeepLogs == true)
      {
        AbortCleanupButKeepLogsAndReqdFiles(workflow);
      }
    }

    /// <summary>
    /// The temp folder location is derived from the output directory by ConfigurationInfoHelper, so
    /// the same dirOutput used when starting APT must be passed here.
    /// </summary>
    public static void CleanupAptTempFolder(string dirOutput)
    {
      try
      {
        Utils.TryDeleteFolder(ConfigurationInfoHelper.GetAPTTempDir(dirOutput));
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Picks cleanup by workflow name (case-insensitive). Reference creation runs
    /// RefModelFilePostAnalysis only on success and stops. Copy-number discovery/fixed runs the
    /// mode's own cleanup list and stops. Every other name, including automated_qc and
    /// probeset_genotyping, gets the general cleanup followed by the batch-reduction cleanup.
    /// </summary>
    public static void PostAnalysis(IWorkflowInfo workflow, bool analysisSuccess)
    {
      if (workflow.WorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase))
      {
        if (analysisSuccess)
          RefModelFilePostAnalysis(workflow);
        return;
      }

      if (workflow.WorkflowMode.WorkflowName.Equals("copy_number_discovery", StringComparison.OrdinalIgnoreCase) ||
          workflow.WorkflowMode.WorkflowName.Equals("copy_number_fixed", StringComparison.OrdinalIgnoreCase)
          )
      {
        // Cleanup runs only when status is not Completed, the workflow is not cancelling and its
        // DiskCleanup flag is set.
        PostAnalysisCleanup(workflow,
            w => w.Status != WorkflowStatus.Completed && !w.IsCancelling && w.DiskCleanup);
        return;
      }

      if (workflow.WorkflowMode.WorkflowName.Equals("automated_qc", StringComparison.OrdinalIgnoreCase) ||
          workflow.WorkflowMode.WorkflowName.Equals("probeset_genotyping", StringComparison.OrdinalIgnoreCase)
          )
      {
        // The default list is stored on the workflow mode itself, so it stays set for later calls;
        // a list supplied beforehand is never replaced.
        if (workflow.WorkflowMode.DiskCleanup == null)
        {
          workflow.WorkflowMode.DiskCleanup = Utils.ParseLine(Properties.Settings.Default.GenotypingCleanupFilesList, ',');
        }
      }

      // Uses workflow.WorkflowMode.DiskCleanup, so for automated_qc/probeset_genotyping this sees
      // the default list assigned just above.
      PostAnalysisCleanup(workflow, w => w.Status != WorkflowStatus.Completed && !w.IsCancelling && w.DiskCleanup);


      //applicable for genotyping workflows only.
      List<string> filesToBeCleanedUpif_batch_reduction_is_enabled = new List<string>
            {
                Path.Combine(workflow.OutputPath, "AxiomGT1.summary.txt"),
                Path.Combine(workflow.OutputPath, "AxiomGT1.summary.a5")
            };
      // Adds ReduceGenotypingBatchSize and a workflow name other than "summary_only" to the usual
      // condition; this Equals is case-sensitive, unlike the comparisons above. The two summary
      // files sit directly in OutputPath.
      PostAnalysisCleanup(workflow,
                    filesToBeCleanedUpif_batch_reduction_is_enabled,
                    w => w.Status != WorkflowStatus.Completed && !w.IsCancelling && w.DiskCleanup && w.ReduceGenotypingBatchSize && !w.WorkflowMode.WorkflowName.Equals("summary_only"));

    }

    /// <summary>
    /// Overload that cleans the list configured on the workflow mode.
    /// </summary>
    private static void PostAnalysisCleanup(IWorkflowInfo workflow, Func<IWorkflowInfo, bool> condition)
    {
      PostAnalysisCleanup(workflow, workflow.WorkflowMode.DiskCleanup, condition);  //pass the files valid to all workflow here
    } //end PostAnalysisCleanup() 


    /// <summary>
    /// The condition is checked before any file is touched. Exceptions from DiskCleanup become a
    /// WorkflowWarning (replacing any earlier warning) plus a workflow-log entry, so PostAnalysis
    /// does not throw on cleanup failures.
    /// </summary>
    private static void PostAnalysisCleanup(IWorkflowInfo workflow, List<string> filesToCleanup, Func<IWorkflowInfo, bool> condition)
    {
      if (!condition(workflow))
        return;

      try
      {
        DiskCleanup(workflow, filesToCleanup);
      }
      catch (Exception e)
      {
        workflow.WorkflowWarning = "Error attempting cleanup files.";
        JobOrderHelper.LogToAxiomWorkflowLogFile("Error attempting cleanup files. Error is:\n" + e.Message);
      }
    } //end PostAnalysisCleanup() 


    /// <summary>
    /// Overload that cleans the list configured on the workflow mode.
    /// </summary>
    private static void DiskCleanup(IWorkflowInfo workflow)
    {
      DiskCleanup(workflow, workflow.WorkflowMode.DiskCleanup);
    }

    /// <summary>
    /// Has no catch of its own; an exception aborts the remaining entries and reaches the caller. A
    /// null list means nothing to clean.
    /// </summary>
    private static void DiskCleanup(IWorkflowInfo workflow, List<string> filesToCleanup)
    {
      if (filesToCleanup == null)
        return;

      foreach (string f in filesToCleanup)
      {
        // Entries are relative to OutputPath, e.g. "Temp" becomes OutputPath\Temp.
        string file = Path.Combine(workflow.OutputPath, f);

        bool? isDir = Utils.IsDirFile(file);
        // A null result is treated as "path does not exist" and the entry is skipped; true deletes
        // it as a folder, false as a file.
        if (isDir != null)
        {
          if (isDir == true)
          {
            Utils.TryDeleteFolder(file);
          }
          else
          {
            Utils.TryDeleteFile(file);
          }
        }
      }
    } //end DiskCleanup() 

    /// <summary>
    /// Same early-exit rule as the cleanup condition, so a Completed or cancelling workflow is left
    /// untouched. Any exception, including File.Copy finding the destination log already present
    /// (it is called without overwrite), sets the sex-determination warning and skips every
    /// remaining step.
    /// </summary>
    public static void RefModelFilePostAnalysis(IWorkflowInfo workflow)
    {
      if (workflow.Status == WorkflowStatus.Completed || workflow.IsCancelling) return;

      try
      {

        string logFileSrc = Path.Combine(workflow.OutputPath, @"Logs\RefCreationAPT2.log");
        // The log is copied into the library's custom folder under the batch name, e.g. batch
        // "Ref1" gives LibraryPath\custom\Ref1.log.
        string logFileDest = Path.Combine(workflow.LibraryPath, "custom", workflow.BatchName + ".log");
        if (File.Exists(logFileSrc))
        {
          File.Copy(logFileSrc, logFileDest);
        }

        if (workflow.DeleteRefModelBatch)
        {
          // Removes the suitcase folder only when the workflow asks for it; this happens before
          // the model file is checked.
          Utils.TryDeleteFolder(workflow.SuitcaseFilePath, true);
        }

        string refModelFileName = Path.Combine(workflow.LibraryPath, "custom", workflow.BatchName + ".cn_models");
        if (string.IsNullOrEmpty(refModelFileName))
        {
          workflow.WorkflowWarning = "Error. custom\\" + workflow.BatchName + ".cn_models not found.";
          JobOrderHelper.LogToAxiomWorkflowLogFile("Error attempting to determine sex from reference file. Error is:\nFile not found.");
          return;
        }

        // Without the model file the warning is set and the method returns, so the final
        // DiskCleanup does not run.
        if (!File.Exists(refModelFileName))
        {
          workflow.WorkflowWarning = "Error. custom\\" + workflow.BatchName + ".cn_models not found.";
          JobOrderHelper.LogToAxiomWorkflowLogFile("Error attempting to determine sex from reference file. Error is:\nFile not found.");
          return;
        }
        Utils.ReferenceModelGenderInfo gi;
        // A false result sets a warning built from the counts in gi; the method still continues to
        // cleanup, so a low sample count does not block it.
        if (!Utils.ReferenceModelGenderCheck(refModelFileName, out gi, WorkflowInfoConstants.minSampleForRefCreation_Male, WorkflowInfoConstants.minSampleForRefCreation_Female))
        {
          workflow.WorkflowWarning = string.Format("Warning: Below recommended number of samples (at least {0} male and {1} female). Sample number is: {2} male, {3} female, and {4} unknown.", gi.MinMales, gi.MinFemales, gi.Males, gi.Females, gi.Unknown);
        }

        // Cleans the mode's configured list; reached only once the model file exists.
        DiskCleanup(workflow);
      }
      catch (Exception e)
      {
        workflow.WorkflowWarning = "Error attempting to determine sex.";
        JobOrderHelper.LogToAxiomWorkflowLogFile("Error attempting to determine sex from reference file. Error is:\n" + e.Message);
      }
      return;
    }

    #endregion

    #region DiagnosticFileLog
    /// <summary>
    /// Each call appends two lines, "date  time" and then msg, creating the file if needed. Write
    /// errors are swallowed, so logging never disturbs the workflow.
    /// </summary>
    public static void LogToAxiomWorkflowLogFile(string msg)
    {
      try
      {
        if (string.IsNullOrEmpty(_debugDir))
        {
          return;
        }
        using (StreamWriter sw = new StreamWriter(Path.Combine(_debugDir, AxiomWorkflowLogFileName), true))
        {
          sw.WriteLine(DateTime.Today.ToShortDateString() + "  " + DateTime.Now.ToLongTimeString());
          sw.WriteLine(msg);
          sw.Flush();
        }

      }
      catch
      {
      }
    }

    /// <summary>
    /// Appends msg alone, with no timestamp, to CNData\CNcontrolSamples.pass.txt under _debugDir.
    /// StreamWriter does not create the CNData folder, so if it is absent the swallowed exception
    /// drops the message.
    /// </summary>
    public static void LogToFileCNcontrolSamplesPass(string msg)
    {
      try
      {
        if (string.IsNullOrEmpty(_debugDir))
        {
          return;
        }
        using (StreamWriter sw = new StreamWriter(Path.Combine(_debugDir, @"CNData\CNcontrolSamples.pass.txt"), true))
        {
          sw.WriteLine(msg);
          sw.Flush();
        }

      }
      catch
      {
      }
    }

    /// <summary>
    /// Same rules as the pass log, writing to CNData\CNcontrolSamples.all.txt.
    /// </summary>
    public static void LogToFileCNcontrolSamplesAll(string msg)
    {
      try
      {
        if (string.IsNullOrEmpty(_debugDir))
        {
          return;
        }
        using (StreamWriter sw = new StreamWriter(Path.Combine(_debugDir, @"CNData\CNcontrolSamples.all.txt"), true))
        {
          sw.WriteLine(msg);
          sw.Flush();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Same rules as the pass log, writing to CNData\CNcontrolSamplesDetails.txt.
    /// </summary>
    public static void LogToFileCNcontrolSamplesDetails(string msg)
    {
      try
      {
        if (string.IsNullOrEmpty(_debugDir))
        {
          return;
        }
        using (StreamWriter sw = new StreamWriter(Path.Combine(_debugDir, @"CNData\CNcontrolSamplesDetails.txt"), true))
        {
          sw.WriteLine(msg);
          sw.Flush();
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Writes only when the DebugWorkflow setting is on and _debugDir is set.
    /// </summary>
    public static void LogToFile(string msg)
    {
      try
      {
        if (!Properties.Settings.Default.DebugWorkflow)
        {
          return;
        }
        if (string.IsNullOrEmpty(_debugDir))
        {
          return;
        }
        using (StreamWriter sw = new StreamWriter(Path.Combine(_debugDir, DebugFileName), true))
        {
          sw.WriteLine(DateTime.Today.ToShortDateString() + "  " + DateTime.Now.ToLongTimeString());
          // Frame 1 is the method that called LogToFile, so the line reads "CallerName : msg".
          sw.WriteLine(new StackTrace().GetFrame(1).GetMethod().Name + " : " + msg);
          sw.Flush();
        }
      }
      catch
      {
      }

    }

    /// <summary>
    /// Same guards as the single-argument overload.
    /// </summary>
    public static void LogToFile(string msg, Exception ex)
    {
      try
      {
        if (!Properties.Settings.Default.DebugWorkflow)
        {
          return;
        }
        if (string.IsNullOrEmpty(_debugDir))
        {
          return;
        }
        using (StreamWriter sw = new StreamWriter(Path.Combine(_debugDir, DebugFileName), true))
        {
          sw.WriteLine(DateTime.Today.ToShortDateString() + "  " + DateTime.Now.ToLongTimeString());        sw.Flush();
        }
      }
      catch
      {
      }
    }

    #endregion

    #region Public Reanalyze

    /// <summary>
    /// The XPath starts at the document root, so the root must be WorkflowStepParameters, as
    /// written by the job order builders below. Returns null when the attribute is absent; a
    /// missing or malformed file throws to the caller.
    /// </summary>
    public static string ReadAptExecutableName(string jobOrderFilePath)
    {
      XPathDocument document = new XPathDocument(jobOrderFilePath);
      var navigator = document.CreateNavigator();
      var paramNode = navigator.SelectSingleNode("WorkflowStepParameters/ParameterFile/ParameterSet/@executableName");

      return paramNode?.Value;
    }

    /// <summary>
    /// Returns name/currentValue pairs in document order; duplicates are kept, and a missing
    /// attribute gives an empty string rather than null.
    /// </summary>
    public static List<KeyValuePair<string, string>> ReadJobOrderFile(string jobOrderFilePath)
    {
      XPathDocument document = new XPathDocument(jobOrderFilePath);
      var navigator = document.CreateNavigator();
      var paramIterator = navigator.Select("WorkflowStepParameters/ParameterFile/ParameterSet/Parameters/Parameter");

      var parameters = new List<KeyValuePair<string, string>>(paramIterator.Count);

      foreach (XPathNavigator param in paramIterator)
      {
        parameters.Add(new KeyValuePair<string, string>(
            param.GetAttribute("name", string.Empty),
            param.GetAttribute("currentValue", string.Empty))
        );
      }
      return parameters;
    }

    /// <summary>
    /// Matches Parameter elements at any depth whose name is exactly "out-file". If several match,
    /// the ForEach keeps overwriting, so the last one wins; none gives "".
    /// </summary>
    public static string ReadoutfileValuefromJobOrder(string jobOrderFilePath)
    {
      var result = XDocument.Load(jobOrderFilePath)
         .Descendants("Parameter")
         .Select(node => new { node, attr = node.Attribute("name") })
         .Where(@t => @t.attr != null && @t.attr.Value == "out-file")
         .Select(@t => new { @t, attrcurrentValue = @t.node.Attribute("currentValue") })
         .Select(@t => @t.attrcurrentValue);

      string outfileValue = "";
      result.ToList().ForEach(x => outfileValue = x.Value);
      return outfileValue;
    }

    public static bool CheckFileExistence(string filePath)
    {
      return File.Exists(filePath);
    }

    /// <summary>
    /// Reads a file whose root is ParameterSet, a different layout from the job order files above.
    /// For each parameter named in ChkaptgenoqcParamsList with a non-blank value, the value is
    /// treated as a file relative to the XML's folder. Example: C:\d\p.xml with a listed parameter
    /// set to "x.txt" requires C:\d\x.txt.
    /// </summary>
    public static bool CheckParametersForaptgenoqc(string xmlFileName, out string errStr)
    {
      errStr = string.Empty;
      try
      {
        var parameterListToValidate = Utils.ParseLine(Properties.Settings.Default.ChkaptgenoqcParamsList, ',');
        string xmlDirName = Path.GetDirectoryName(xmlFileName);
        var parameters = new List<Tuple<string, string>>();

        using (Stream file = File.OpenRead(xmlFileName))
        {
          XPathDocument document = new XPathDocument(file);
          XPathNavigator navigator = document.CreateNavigator();
          // Parameters without a name are skipped; a missing currentValue becomes an empty string.
          var paramIterator = navigator.Select("ParameterSet/Parameters/Parameter");
          foreach (XPathNavigator param in paramIterator)
          {
            string name = param.GetAttribute("name", string.Empty);
            string value = param.GetAttribute("currentValue", string.Empty);
            if (!String.IsNullOrEmpty(name))
            {
              parameters.Add(new Tuple<string, string>(name, value));
            }
          }
        }
        foreach (Tuple<string, string> parameter in parameters)
        {
          if (parameterListToValidate.Contains(parameter.Item1))
          {
            // The first missing file ends the scan with false and errStr naming it; later
            // parameters are not checked.
            if (!String.IsNullOrWhiteSpace(parameters.FirstOrDefault(p => p.Item1.Equals(parameter.Item1, StringComparison.OrdinalIgnoreCase))?.Item2))
            {
              // xmlDirName is null only for a root path; the thrown exception lands in the catch
              // below, so the method returns true.
              if (!File.Exists(Path.Combine(xmlDirName ?? throw new InvalidOperationException(), parameter.Item2)))
              {
                errStr = "File '" + Path.Combine(xmlDirName, parameter.Item2) + "' is missing.";
                return false;
              }
            }
          }
        }
      }
      catch (Exception)
      {
        //ignore error...we check for valid file in config file so no need to do this.
      }
      // Also reached after any exception, so a file that cannot be read still counts as passing.
      return true;
    }

    /// <summary>
    /// Checks twelve fixed executables next to this assembly. Each missing one is collected rather
    /// than stopping at the first, so two missing files give fileMissing "X, Y" and a false result.
    /// </summary>
    public static bool CheckIfAPT_exesUsedByWorkflowExist(out string fileMissing)
    {
      fileMissing = string.Empty;
      bool bResult = true;
      string exePath = GetExePath();
      List<string> lstExeMissing = new List<string>();

      foreach (var exeFileName in new List<string>
            {
                Properties.Resources.QcCollectorExe,
                Properties.Resources.AptSummaryPlateNormExe,
                Properties.Resources.AptCopyNumberCnvMixExe,
                Properties.Resources.apt_referenceCreationExe,
                Properties.Resources.AptCopyNumberExe,
                Properties.Resources.AptCopyNumberCnvMixUtilExe,
                Properties.Resources.apt_geno_qc_axiomExe,
                Properties.Resources.apt_probeset_genotypeAPT2Exe,
                Properties.Resources.AptSummaryGenotypeAxiomExe,
                Properties.Resources.Ps_MetricsExe,
                Properties.Resources.Ps_ClassificationExe,
                Properties.Resources.Ps_UpdateExe
            })
      {
        string filePathExe = Path.Combine(exePath, exeFileName);
        if (!CheckFileExistence(filePathExe))
        {
          lstExeMissing.Add(exeFileName);
          bResult = false;
        }
      }
      if (lstExeMissing.Count > 0)
      {
        fileMissing = String.Join(", ", lstExeMissing.ToArray());
      }
      return bResult;
    }//end CheckIfAPT_exesUsedByWorkflowExist() 

    /// <summary>
    /// Folder of the executing assembly; every APT executable checked here is expected to sit
    /// beside it.
    /// </summary>
    public static string GetExePath() => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


    /// <summary>
    /// Checks only the reference creation executable. On failure its name is appended to
    /// fileMissing, which starts empty.
    /// </summary>
    public static bool CheckIfAPT_exesUsedBySimpleReferenceCreation(out string fileMissing)
    {
      fileMissing = string.Empty;

      string exePath = GetExePath();
      string filenameApt = Properties.Resources.apt_referenceCreationExe;
      string filePathExe = Path.Combine(exePath, filenameApt);
      if (!CheckFileExistence(filePathExe))
      {
        fileMissing += filenameApt;
        return false;
      }

      return true;
    }//end CheckIfAPT_exesUsedBySimpleReferenceCreation() 

    /// <summary>
    /// Create cel_files.txt
    /// </summary>
    /// <param name="celList">The cel list.</param>
    /// <param name="outDir">The out dir.</param>
    /// <param name="celsTxtFile">The cel list file to write.</param>
    public static string CreateCelsTxtFile(List<string> celList, string outDir, string celsTxtFile)
    {
      // Creating the folder sits outside the try, so a failure here throws to the caller instead
      // of being logged.
      if (!Directory.Exists(outDir))
      {
        Directory.CreateDirectory(outDir);
      }
      try
      {
        // An empty list writes no file, yet the path is still returned, so callers cannot tell
        // from the result whether the file exists.
        if (celList.Count > 0)
        {
          // Overwrites any existing file: first the "cel_files" header line, then one path per
          // line in list order.
          using (var writer = new StreamWriter(celsTxtFile, false))
          {
            writer.WriteLine("cel_files");
            foreach (string cel in celList)
            {
              writer.WriteLine(cel);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Recorded only through the debug log, so with DebugWorkflow off the failure is invisible.
        LogToFile(ex.Message);
      }
      return celsTxtFile;
    }
    /// <summary>
    /// Creates the HT job order file and returns whether it was written.  
    /// </summary>
    public static bool CreateApt2GenoTypeobOrderFile(IWorkflowInfo workflow, string filePath, List<KeyValuePair<string, string>> analysisConfiguratioParametersList, List<string> celList, string executableName, string outDir, string logFileAptAlg, string celsTxtFile)
    {
      // executableName must be a full path, since it is checked as a file.
      if (!CheckFileExistence(executableName))
      {
        workflow.Message = "Algorithm '" + executableName + "' is missing.";
        return false;
      }

      string configFilePath = string.Empty;
      // Only the first "arg-file" entry (case-insensitive) counts. Without one, configFilePath
      // stays empty, the existence check fails and the configuration-missing message is set.
      foreach (var item in analysisConfiguratioParametersList)
      {
        if (item.Key.Equals("arg-file", StringComparison.OrdinalIgnoreCase))
        {
          configFilePath = item.Value;
          break;
        }
      }

      if (!CheckFileExistence(configFilePath))
      {
        workflow.Message = "Configuration file '" + configFilePath + "' is missing.";
        return false;
      }
      // FileMode.Create truncates an existing job file, and FileShare.None keeps others from
      // opening it while it is written.
      var _fileHnd = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
      try
      {
        using (XmlTextWriter xmlWriter = new XmlTextWriter(_fileHnd, null))
        {
          xmlWriter.Formatting = Formatting.Indented;
          xmlWriter.WriteStartDocument();
          // The same GUID goes on the root and on ParameterFile, tying the two elements of one job
          // file together.
          const string guid = "guid";
          string guidValue = Guid.NewGuid().ToString();

          //START
          xmlWriter.WriteStartElement("WorkflowStepParameters");
          xmlWriter.WriteAttributeString(guid, guidValue);
          xmlWriter.WriteAttributeString("wspType", "Analysis");
          // DateTime.ToString uses the current culture, so this timestamp's format varies with the
          // machine's settings.
          xmlWriter.WriteAttributeString("CreatedOn", DateTime.Now.ToString());

          //ANALYSIS
          xmlWriter.WriteStartElement("ParameterFile");
          xmlWriter.WriteAttributeString(guid, guidValue);

          //Parameter Set
          xmlWriter.WriteStartElement("ParameterSet");
          xmlWriter.WriteAttributeString("subGroupType", "SecondaryAnalysis");
          xmlWriter.WriteAttributeString("executableName", executableName);

          //PARAMETERS
          xmlWriter.WriteStartElement("Parameters");

          //OUT-DIR
          const string constOut = "out-dir";
          xmlWriter.WriteStartElement("Parameter");
          xmlWriter.WriteAttributeString("name", constOut);
          xmlWriter.WriteAttributeString("currentValue", outDir);
          xmlWriter.WriteEndElement();
          //PARAMETER

          if (!String.IsNullOrEmpty(celsTxtFile))
          {
            //file has to exist before apt command line is stated
            CreateCelsTxtFile(celList, outDir, celsTxtFile);
            const string constcelList = "cel-files";
            xmlWriter.WriteStartElement("Parameter");
            xmlWriter.WriteAttributeString("name", constcelList);
            xmlWriter.WriteAttributeString("currentValue", celsTxtFile);
            xmlWriter.WriteEndElement(); //PARAMETER
          }

          // Supplied parameters follow out-dir and cel-files in their list order; "analysis:name"
          // keys gain an analysis attribute in WriteParameterElement.
          foreach (var kvp in analysisConfiguratioParametersList)
          {
            WriteParameterElement(xmlWriter, kvp);
          }
          xmlWriter.WriteFullEndElement(); //PARAMETERS

          xmlWriter.WriteFullEndElement(); //ParameterSet
          xmlWriter.WriteFullEndElement(); //Parameter File

          return true;
        }
      }
      catch (Exception ex)
      {
        // The handle is closed so the partly written file is not left locked. The error text goes
        // to workflow.Message and false is returned.
        try
        {
          _fileHnd.Close();
        }
        catch { }
        workflow.Message = ex.Message;
        return false;
      }
    }

    //provide a local copy of library Xml file for SNP Polisher cycle 1,2&3  analysis.
    public static void CopyLibXml(string file, string newfile)
    {
      try
      {
        // A null or empty source path is a no-op; any later failure is swallowed and may leave the
        // copy unedited.
        if (string.IsNullOrEmpty(file))
        {
          return;
        }
        // Overwrites newfile; the edits below touch only the copy, never the library source.
        File.Copy(file, newfile, true);

        var xmldoc = new XmlDocument();
        xmldoc.Load(newfile);

        // Matches probeset-ids parameters at any depth; each match is detached from its own
        // parent, walking from last to first.
        XmlNodeList nodes = xmldoc.SelectNodes("//Parameter[@name='probeset-ids']");
        for (int i = nodes.Count - 1; i >= 0; i--)
        {
          XmlNode node = nodes[i];
          node.ParentNode?.RemoveChild(node);
        }

        xmldoc.Save(newfile);
      }
      catch (Exception) { }
    }



    /// <summary>
    /// Creates the HT job order file and returns whether it was written.  
    /// </summary>
    public static bool CreateGenoQcJobOrderFile(IWorkflowInfo workflow, string filePath, String celListTxt, string executableName, string logFile, out String errStr)
    {
      errStr = string.Empty;
      if (!CheckFileExistence(executableName))
      {

        errStr = "Algorithm " + executableName + " is missing.";
        workflow.Message = errStr;
        return false;
      }

      string xmlFileName;
      // Resolves the geno-QC parameter XML from the library folder by chip type; the lookup's
      // error text is passed back through errStr and workflow.Message.
      if (!LibraryFileService.GetGenoQCXml(workflow.ChipType, workflow.LibraryPath, out xmlFileName, out errStr))
      {
        workflow.Message = errStr;
        return false;
      }

      var _fileHnd = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
      try
      {
        using (XmlTextWriter xmlWriter = new XmlTextWriter(_fileHnd, null))
        {
          xmlWriter.Formatting = Formatting.Indented;
          xmlWriter.WriteStartDocument();
          const string guid = "guid";
          string guidValue = Guid.NewGuid().ToString();

          //START
          xmlWriter.WriteStartElement("WorkflowStepParameters");
          xmlWriter.WriteAttributeString(guid, guidValue);
          xmlWriter.WriteAttributeString("wspType", "Analysis");
          xmlWriter.WriteAttributeString("CreatedOn", DateTime.Now.ToString());

          //ANALYSIS
          xmlWriter.WriteStartElement("ParameterFile");
          xmlWriter.WriteAttributeString(guid, guidValue);

          //Parameter Set
          xmlWriter.WriteStartElement("ParameterSet");
          xmlWriter.WriteAttributeString("subGroupType", "SecondaryAnalysis");
          xmlWriter.WriteAttributeString("executableName", executableName);

          //PARAMETERS
          xmlWriter.WriteStartElement("Parameters");

          const string constArgFile = "arg-file";
          xmlWriter.WriteStartElement("Parameter");
          xmlWriter.WriteAttributeString("name", constArgFile);
          xmlWriter.WriteAttributeString("currentValue", xmlFileName);
          xmlWriter.WriteEndElement();

          const string constAnalysisPath = "analysis-files-path";
          xmlWriter.WriteStartElement("Parameter");
          xmlWriter.WriteAttributeString("name", constAnalysisPath);
          // Analysis files are taken from the folder holding that XML, e.g. C:\Lib\chip.xml gives
          // C:\Lib.
          xmlWriter.WriteAttributeString("currentValue", Path.GetDirectoryName(xmlFileName));
          xmlWriter.WriteEndElement();

          const string constOut1 = "out-dir";
          string qcdir = Path.Combine(workflow.OutputPath, "QC");
          xmlWriter.WriteStartElement("Parameter");
          xmlWriter.WriteAttributeString("name", constOut1);
          xmlWriter.WriteAttributeString("currentValue", qcdir);
          xmlWriter.WriteEndElement();

          const string constOut = "out-file";
          // Output paths sit under OutputPath\QC, e.g. OutputPath C:\run gives out-dir C:\run\QC
          // and out-file C:\run\QC\Geno-qcResults.txt.
          string qcFile = Path.Combine(Path.Combine(workflow.OutputPath, "QC"), @"Geno-qcResults.txt");
          xmlWriter.WriteStartElement("Parameter");
          xmlWriter.WriteAttributeString("name", constOut);
          xmlWriter.WriteAttributeString("currentValue", qcFile);
          xmlWriter.WriteEndElement();
          //PARAMETER

          const string constcelList = "cel-files";
          // celListTxt is written as given; unlike CreateApt2GenoTypeobOrderFile, this method does
          // not create the list file.
          xmlWriter.WriteStartElement("Parameter");
          xmlWriter.WriteAttributeString("name", constcelList);
          xmlWriter.WriteAttributeString("currentValue", celListTxt);
          xmlWriter.WriteEndElement(); //PARAMETER


          xmlWriter.WriteFullEndElement(); //PARAMETERS

          xmlWriter.WriteFullEndElement(); //ParameterSet
          xmlWriter.WriteFullEndElement(); //Parameter File

          return true;

        }
      }
      catch (Exception)
      {
        try
        {
          _fileHnd.Close();
        }
        catch { }
        throw;
      }
    }


    /// <summary>
    /// Creates the input XML file.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    public static bool CreateInputXmlFile(IWorkflowInfo workflow, string filePath, List<KeyValuePair<string, string>> analysisConfiguratioParametersList, String executableName)
    {
      // Only the executable is validated; the parameters are written exactly as supplied.
      if (!CheckFileExistence(executableName))
      {
        workflow.Message = "Algorithm " + executableName + " is missing.";
        return false;
      }

      var _fileHnd = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
      try
      {
        using (XmlTextWriter xmlWriter = new XmlTextWriter(_fileHnd, null))
        {
          xmlWriter.Formatting = Formatting.Indented;
          xmlWriter.WriteStartDocument();
          const string guid = "guid";
          string guidValue = Guid.NewGuid().ToString();

          //START
          xmlWriter.WriteStartElement("WorkflowStepParameters");
          xmlWriter.WriteAttributeString(guid, guidValue);
          xmlWriter.WriteAttributeString("wspType", "Analysis");
          xmlWriter.WriteAttributeString("CreatedOn", DateTime.Now.ToString());

          //ANALYSIS
          xmlWriter.WriteStartElement("ParameterFile");
          xmlWriter.WriteAttributeString(guid, guidValue);

          //Parameter Set
          xmlWriter.WriteStartElement("ParameterSet");
          xmlWriter.WriteAttributeString("subGroupType", "SecondaryAnalysis");
          xmlWriter.WriteAttributeString("executableName", executableName);

          //PARAMETERS
          xmlWriter.WriteStartElement("Parameters");
          foreach (var kvp in analysisConfiguratioParametersList)
          {
            WriteParameterElement(xmlWriter, kvp);
          }
          xmlWriter.WriteFullEndElement(); //PARAMETERS

          xmlWriter.WriteFullEndElement(); //ParameterSet
          xmlWriter.WriteFullEndElement(); //Parameter File

          return true;

        }
      }
      catch (Exception)
      {
        try
        {
          _fileHnd.Close();
        }
        catch { }
        return false;
      }
    }

    /// <summary>
    /// A key "analysis:name" is split on ':', e.g. "cnv:min-size" writes name="min-size"
    /// analysis="cnv"; any parts after the second are dropped, so "a:b:c" gives name "b", analysis
    /// "a". Keys without ':' write name and currentValue only.
    /// </summary>
    private static void WriteParameterElement(XmlTextWriter writer, KeyValuePair<string, string> kvp)
    {
      writer.WriteStartElement("Parameter");
      if (kvp.Key.Contains(":"))
      {
        //this is for CNV stuff...we need to write the analysis attribute for it..
        string[] splits = kvp.Key.Split(':');
        if (splits.Length >= 2)
        {
          string an = splits[0];
          string pn = splits[1];
          writer.WriteAttributeString("name", pn);
          writer.WriteAttributeString("analysis", an);
          writer.WriteAttributeString("currentValue", kvp.Value);
        }
      }
      else
      {
        writer.WriteAttributeString("name", kvp.Key);
        writer.WriteAttributeString("currentValue", kvp.Value);
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// Returns the first file in the input list that exists.
    /// </summary>
    /// <param name="filenames">List of filenames to check existance.</param>
    /// <returns>First filename that exists or null if none exist.</returns>
    public static string FirstThatExists(List<string> filenames)
    {
      Ensure.NotNull(filenames, "filenames");

      // Checked in list order, so earlier entries take priority; null entries are skipped because
      // File.Exists returns false for them.
      foreach (string s in filenames)
      {
        if (File.Exists(s))
        {
          return s;
        }
      }
      return null;
    }

    #endregion
  }
}
