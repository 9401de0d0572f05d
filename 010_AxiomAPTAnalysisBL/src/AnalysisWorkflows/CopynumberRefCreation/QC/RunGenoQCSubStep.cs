/*
 * Prepares and runs the apt-geno-qc tool through ExecuteAPT2Analysis. It writes out the current
 * CEL list, builds an APT2 job order that names the executable next to the running assembly, runs
 * the analysis with its log in the temp directory, and then moves that log into the Logs folder.
 * Execute terminates the pipeline when the job order cannot be created or the run does not return
 * Success.
 */
using DataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    class RunGenoQCSubStep : RefPipelineAction
    {
        private List<string> _curCelsList;
        public RunGenoQCSubStep(List<string> curCelsList, IWorkflowInfo workflow, double stepWeight, Action<double> setProgress) : base(workflow, stepWeight, setProgress)
        {
            _curCelsList = curCelsList;
        }

        #region PipelineAction methods
       
        public override string Name
        {
            get
            {
                return "Genotyping QC";
            }
        }
        public override void Execute(ICopynumberRefCreationContext context)
        {
            if (!RunGenoQC(_curCelsList))
            {
                string message = "Error in running apt-geno-qc.";
                context.Terminate(message, null);
            }
        }
        #endregion
        /// <summary>
        /// Create the job order for apt-geno-qc and execute it
        /// </summary>
        /// <param name="CurCelsList"></param>
        /// <returns></returns>
        private bool RunGenoQC(List<string> CurCelsList)
        {
            // The tool's executable path is resolved relative to this assembly's directory.
            string curPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string celsFileFullPath = Path.Combine(_workflow.OutputPath,
               "AxiomAnalysisSuiteData\\original_cel_files.txt");
            // CreateCelsTxtFile is given the current list and celsFileFullPath, the CEL list path
            // that the job order below refers to.
            JobOrderHelper.CreateCelsTxtFile(CurCelsList, Path.Combine(_workflow.OutputPath, "QC"), celsFileFullPath);

            string apt2InputRawFile = Path.Combine(_workflow.OutputPath, "Temp\\Geno-qc.APT2Input");
            if (!Directory.Exists(Path.GetDirectoryName(apt2InputRawFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(apt2InputRawFile));
            }
            string apt2InputFile;

            string apt2LogFileName = Path.Combine(_workflow.TempDirectory, "Geno-qc.log");
            if (!Directory.Exists(Path.GetDirectoryName(apt2LogFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(apt2LogFileName));
            }
            // On failure, the out value is passed to AddMessage and the step reports false without
            // running the tool.
            if (!JobOrderHelper.CreateGenoQcJobOrderFile(_workflow, apt2InputRawFile, celsFileFullPath,
              Path.Combine(curPath, AxiomAPTAnalysisBL.Properties.Resources.apt_geno_qc_axiomExe), apt2LogFileName,
              out apt2InputFile))
            {
                AddMessage(apt2InputFile);
                return false;
            }
            ExecutionStatus status = new ExecuteAPT2Analysis()
            {
                CurWorkflowStep =
                InterpretWorkflowProgress.WorkflowStepEnum.apt_geno_qc
            }.RunAnalysis(_workflow, apt2InputRawFile, apt2LogFileName, null);
            try
            {
                // The log is moved only after the run. Any failure here, such as an existing
                // target file, is ignored, so the result depends only on the run status.
                string newLogFileName = Path.Combine(_workflow.OutputPath, "Logs\\Geno-qc.log");
                if (!Directory.Exists(Path.GetDirectoryName(newLogFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(newLogFileName));
                }
                File.Move(apt2LogFileName, newLogFileName);

            }
            catch
            {
            }

            SetProgress(1);
            // Progress is completed even when the run fails.
            return status == ExecutionStatus.Success;
        }

    }
}
