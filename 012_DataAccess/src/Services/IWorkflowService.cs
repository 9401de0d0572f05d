/*
 * Creates, starts, stops and removes workflows, each represented by an IWorkflowInfo, and lists
 * all known ones. CreateWorkflow takes every batch input at once: array type, mode, CEL file list,
 * analysis and threshold configurations, suitcase and attribute files, batch id and model name. It
 * returns the IWorkflowInfo that StartWorkflow, StopWorkflow and RemoveWorkflow take. Events carry
 * that workflow on creation and removal.
 */
using System;
using System.Collections.Generic;
using DataAccess.Configuration;

namespace DataAccess.Services
{
    public interface IWorkflowService
    {
        event Action<IWorkflowInfo> WorkflowCreated;
        event Action<IWorkflowInfo> WorkflowRemoved;

        IEnumerable<IWorkflowInfo> GetAllWorkflowInfos();

        IWorkflowInfo CreateWorkflow(Guid workflowGuid, string batchName, IArrayType arrayType, WorkflowMode workflowMode,
            string suitcaseFilePath, string outputPath, List<string> celFileList, IAnalysisConfiguration analyisConfigFilePath,
            ThresholdConfiguration thresheldConfig, string libPath, bool isSuitcase, string inputSuitcaseFilePath, string sampleAttributesFile, 
            string arrAttributeZip, Guid batchId, string sourceBatch, string modelName);
        void StartWorkflow(IWorkflowInfo workflow);

        bool HasRunningWorkflow { get; }

        void RemoveWorkflow(IWorkflowInfo workflow);
        void StopWorkflow(IWorkflowInfo workflow);
    }
}
