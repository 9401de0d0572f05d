/*
 * Creates, queues and runs analysis workflows, each saved as a .workflowInfo file in the workflow
 * folder. StartWorkflow marks a workflow Queued and enqueues it. CheckQueue starts at most one
 * workflow per call, and only while fewer than the configured count are running. Each run executes
 * on a background task through TaskHelper.RunAsync: it locks the batch folder, runs the analysis
 * and records the outcome in the workflow's status and message. OnWorkflowCompleted then releases
 * the lock, frees the running slot and calls CheckQueue again. Only the lock-file map is guarded
 * by a lock; the queue and the running list are not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.Configuration;
using DataAccess.Services;
using System.IO;
using System.Globalization;

using AGATHA_Library;
using AxiomAPTAnalysisBL;

namespace AGATHA_Services
{
	public class WorkflowService : IWorkflowService
	{
		private readonly IDialogService _dialogService;
		private readonly IConfigurationService _configurationService;
		private readonly ILoggingService _loggingService;
		/// <summary>
		/// Read from the global setting with a default of 1. Values below 1 are raised to 1.
		/// </summary>
		private readonly int _concurrentWorkflowCount;
		/// <summary>
		/// Holds the lock stream of the most recently started run and is overwritten by each run.
		/// The per-workflow streams that CloseLockFile closes live in _lockFiles.
		/// </summary>
		public Stream m_lockFile = null;
		
		private Queue<IWorkflowInfo> _workflowQueue = new Queue<IWorkflowInfo>();
		
		private readonly List<IWorkflowInfo> _runningWorkflows = new List<IWorkflowInfo>();
		
		/// <summary>
		/// Written on the background task and cleared on completion, so every access takes a lock
		/// on the dictionary.
		/// </summary>
		private readonly Dictionary<IWorkflowInfo, Stream> _lockFiles = new Dictionary<IWorkflowInfo, Stream>();
		
		public WorkflowService(IConfigurationService configurationService, ILoggingService loggingService, IDialogService dialogService)
		{
			_dialogService = dialogService;
			_configurationService = configurationService;
			_loggingService = loggingService;
			_concurrentWorkflowCount = Utils.StringToInt(_configurationService.GetGlobalSetting("config.concurrent.workflow.count", null), 1);
			if (_concurrentWorkflowCount < 1) _concurrentWorkflowCount = 1;
		}

		public event Action<IWorkflowInfo> WorkflowCreated;
		
		public event Action<IWorkflowInfo> WorkflowRemoved;

		public IEnumerable<IWorkflowInfo> GetAllWorkflowInfos()
		{
			var workflowInfos = new List<IWorkflowInfo>();
			IWorkflowInfo workflowInfo;
			// The queue exists only in memory, so a workflow found Queued on disk becomes Aborted,
			// and one found Running or Aborting becomes Error. These changes are not saved here.
			// Files that fail to read are skipped.
			foreach (var infoFilePath in Directory.GetFiles(_configurationService.WorkflowPath, "*.workflowInfo"))
			{
				if (WorkflowInfo.TryRead(infoFilePath, _configurationService, out workflowInfo))
				{
					if (workflowInfo.Status == WorkflowStatus.Queued)
						workflowInfo.Status = WorkflowStatus.Aborted;
					else if (workflowInfo.Status == WorkflowStatus.Running || workflowInfo.Status == WorkflowStatus.Aborting)
					{
						workflowInfo.Status = WorkflowStatus.Error;
						workflowInfo.Message = "Workflow stopped unexpectedly.";
					}	
					workflowInfos.Add(workflowInfo);
				}
			}
			return workflowInfos;
		}

		public IWorkflowInfo CreateWorkflow(Guid workflowGuid, string batchName, IArrayType arrayType, WorkflowMode workflowMode, string suitcaseFilePath, string outputPath, List<string> celFileList, IAnalysisConfiguration analysisConfig, ThresholdConfiguration thresholdConfig, string libPath, bool isSuitCase, string inputSuitcaseFilePath, string sampleAttributesFile, string arrSampleAttributesFile, Guid batchId, string sourceBatch, string modelName)
		{
			//datetime workflows tacked on the end so there are no collisions
			var infoFilePath = Path.Combine(_configurationService.WorkflowPath, batchName + "." + DateTime.Now.ToString("MMddyyyyHHmmss", CultureInfo.InvariantCulture) + ".workflowInfo");
			string chipType = null;
			if (analysisConfig == null) throw new Exception("Analysis configuration is not set.");
			
			//try get chip type from apt xml file.
			string aptAxsXMLFilePath = null;
			//get the first instance of per package apt files
			aptAxsXMLFilePath = Directory.GetFiles(libPath, "*.AxiomGT1.apt2.xml").FirstOrDefault();
			
			if (!string.IsNullOrWhiteSpace(aptAxsXMLFilePath))
			{
				if (!File.Exists(aptAxsXMLFilePath))
					throw new Exception("The file \"" + aptAxsXMLFilePath + "\" does not exist.");
				APTAnalysisXML axs;
				if (!APTAnalysisXML.TryRead(aptAxsXMLFilePath, out axs, null))
					throw new Exception("An error occurred while reading analysis configuration xml file: " + aptAxsXMLFilePath + ".");
				chipType = axs.ChipType;
			}
			if (string.IsNullOrWhiteSpace(chipType))
				throw new Exception("The chip type cannot be determined.");
			
			// An existing workflow with the same GUID is removed, which raises WorkflowRemoved,
			// before its replacement is built.
			var workflow =  GetAllWorkflowInfos().FirstOrDefault(w => w.WorkflowGuid == workflowGuid);
			if (workflow != null) RemoveWorkflow(workflow);
			var workflowInfo = new WorkflowInfo(infoFilePath, batchName, chipType, workflowGuid, arrayType.ArrayTypeName, arrayType.PackageName, workflowMode, outputPath, outputPath, libPath, _configurationService.CurrentProfile, celFileList, analysisConfig, thresholdConfig, _configurationService, isSuitCase, inputSuitcaseFilePath, arrayType.DisplayName, arrayType.ArrayCategory, sampleAttributesFile, arrSampleAttributesFile, batchId, _configurationService.DeleteRefModelBatch, _configurationService.DiskCleanup, sourceBatch) { ReferenceName = modelName};
			if (WorkflowCreated != null) WorkflowCreated(workflowInfo);
			return workflowInfo;
		}

		public void StartWorkflow(IWorkflowInfo workflow)
		{
			// Error and Aborted workflows may be restarted. Progress and messages are cleared, and
			// the Queued status is saved before the workflow is enqueued.
			if (workflow.Status == WorkflowStatus.Running)
				throw new Exception("workflow is already running");
			if (workflow.Status == WorkflowStatus.Finished)
				throw new Exception("workflow already finished");
			workflow.Progress = 0;
			workflow.Message = null;
			workflow.WorkflowWarning = null;
			workflow.Status = WorkflowStatus.Queued;
			workflow.Save();
			_workflowQueue.Enqueue(workflow);
			CheckQueue();
		}

		private void CheckQueue()
		{
			if (_workflowQueue.Count < 1) return;
			if (_runningWorkflows.Count >= _concurrentWorkflowCount) return;
			var workflow = _workflowQueue.Dequeue();
			IntPtr pointer = IntPtr.Zero;
			try
			{
				// The lock check runs only when the batch path exists as a directory. A locked
				// batch goes to the back of the queue and is not retried until CheckQueue runs
				// again, on the next start or completion.
				if (Directory.Exists(workflow.SuitcaseFilePath) && FileLockInfo.Win32Processes.IsFileLocked(workflow.SuitcaseFilePath, ref pointer))
				{
					if (pointer != IntPtr.Zero && _dialogService.ShowMessage("Batch is currently in use by another application.\n\nWould you like to display the application?", "Batch In Use", DialogButtons.YesNo, false))
					{
						GlobalConfiguration.BringToFront(pointer);
					}

					workflow.Message = "Batch folder \"" + workflow.InfoFilePath + "\" is currently locked and analysis will be queued back up.";
					_workflowQueue.Enqueue(workflow);
					return;
				}
				ExecuteWorkflow(workflow);
			}
			catch (Exception ex)
			{
				// This workflow was already dequeued and never added to the running list, so it
				// holds no slot.
				workflow.Message = ex.Message;
				workflow.Status = WorkflowStatus.Error;
			}
		}

		/// <summary>
		/// Also true when workflows are only waiting in the queue.
		/// </summary>
		public bool HasRunningWorkflow { get { return _runningWorkflows.Count > 0 || _workflowQueue.Count > 0; } }

		private void CloseLockFile(IWorkflowInfo workflow)
		{
			Stream lockFile;
			lock (_lockFiles)
			{
				// The entry is removed under the lock and the stream is closed outside it. A null
				// or unknown workflow does nothing, so calling this twice is harmless.
				if (workflow == null || !_lockFiles.TryGetValue(workflow, out lockFile)) return;
				_lockFiles.Remove(workflow);
			}
			if (lockFile != null)
				lockFile.Close();
		}

		private void ExecuteWorkflow(IWorkflowInfo workflow)
		{
			// Takes its slot before the task starts, so a CheckQueue call that follows counts it
			// at once.
			_runningWorkflows.Add(workflow);
			workflow.Status = WorkflowStatus.Running;
			workflow.Save();

			// A run that throws hands back no result, so the workflow itself is passed on then.
			TaskHelper.RunAsync(OnExecuteWorkflow, workflow, (w, ex) => OnWorkflowCompleted(w ?? workflow, ex), true);
		}
		
		private IWorkflowInfo OnExecuteWorkflow(IWorkflowInfo workflow)
		{
			try
			{
				if (!Directory.Exists(workflow.OutputPath)) Directory.CreateDirectory(workflow.OutputPath);
				// Path.GetDirectoryName of "AxiomAnalysisSuiteData\batch_info.xml" is
				// "AxiomAnalysisSuiteData", so this creates that subfolder under OutputPath.
				var infoPath = Path.Combine(workflow.OutputPath, Path.GetDirectoryName("AxiomAnalysisSuiteData\\batch_info.xml"));
				if (!Directory.Exists(infoPath)) Directory.CreateDirectory(infoPath);
				IntPtr pointer = IntPtr.Zero;
				// If the user answers Yes, the other application is brought forward and the run
				// continues. A No, or a missing window handle, throws, and the catch below records
				// Error.
				if (FileLockInfo.Win32Processes.IsFileLocked(workflow.SuitcaseFilePath, ref pointer))
				{
				    if (pointer != IntPtr.Zero && _dialogService.ShowMessage("Batch is currently in use by another application.\n\nWould you like to display the application?", "Batch In Use", DialogButtons.YesNo, false))
					{
						GlobalConfiguration.BringToFront(pointer);
					}
				    else
				    {
                        throw new Exception("Unable to access the Batch \"" + workflow.SuitcaseFilePath + "\" because it is currently in use.");
				    }

				}
				Stream lockFile = GlobalConfiguration.LockForAnalysis(workflow.SuitcaseFilePath);
				m_lockFile = lockFile;
				// On success the lock stays open until OnWorkflowCompleted closes it.
				lock (_lockFiles) _lockFiles[workflow] = lockFile;
				workflow.LoadSampleInfos();
				workflow.SaveHeaders();
				
				var analysis = AbstractAnalysisWorkflow.CreateAnalysisWorkflow(workflow, _loggingService, _configurationService);
				if (analysis.RunWorkflow())
				{
					workflow.Message = null;
					workflow.Status = WorkflowStatus.Finished;
				}
				else
				{
					//if we ran cancel, the abort message was already set. whether it succeeded or failed, it should get flagged with the abort message
					if (!workflow.IsCancelling)
						workflow.Status = WorkflowStatus.Error;
				}
				workflow.Save();
			}
			catch (Exception ex)
			{
				// Records the failure and releases the lock right away. The later CloseLockFile in
				// OnWorkflowCompleted then finds nothing to close.
				_loggingService.Error(ex);
				workflow.Message = ex.Message;
				workflow.Status = WorkflowStatus.Error;
				workflow.Save();
				CloseLockFile(workflow);
			}
			return workflow;
		}
		
		private void OnWorkflowCompleted(IWorkflowInfo workflow, Exception ex)
		{
			// A non-null ex means the task itself failed. Abort handling and empty-folder cleanup
			// are skipped, but the slot is still freed and the queue advanced.
			if (ex != null)
			{
				_loggingService.Error(new Exception("Critical Workflow Error.", ex));
				CloseLockFile(workflow);
				_runningWorkflows.Remove(workflow);
				CheckQueue();
				return;
			}
			// A stop request turns into Aborted only once the run has returned. The CEL file list
			// is reset at that point.
			if (workflow.Status == WorkflowStatus.Aborting)
			{
				workflow.Status = WorkflowStatus.Aborted;
				workflow.Message = "Aborted";
				workflow.ResetCelFileList();
				workflow.Save();
			}		
			CloseLockFile(workflow);

            // The output folder is deleted only when it is empty.
            if (Directory.Exists(workflow.OutputPath) && !Directory.EnumerateFileSystemEntries(workflow.OutputPath).Any())
            {
                Directory.Delete(workflow.OutputPath, true);
            }

            _runningWorkflows.Remove(workflow);
			CheckQueue();
		}

		public void RemoveWorkflow(IWorkflowInfo workflow)
		{
			workflow.Delete();
			if (WorkflowRemoved != null) WorkflowRemoved(workflow);
		}

		public void StopWorkflow(IWorkflowInfo workflow)
		{
			// Only the status is changed, and it is not saved here. A running analysis stops only
			// if it acts on Aborting. Queued workflows are removed by reference or by GUID. Other
			// statuses are left unchanged.
			if (workflow.Status == WorkflowStatus.Running)
				workflow.Status = WorkflowStatus.Aborting;
			else if (workflow.Status == WorkflowStatus.Queued)
			{
				_workflowQueue = new Queue<IWorkflowInfo>(_workflowQueue.Where(w => w != workflow && w.WorkflowGuid != workflow.WorkflowGuid));
				workflow.Status = WorkflowStatus.Aborted;
			}
		}
	}
}
