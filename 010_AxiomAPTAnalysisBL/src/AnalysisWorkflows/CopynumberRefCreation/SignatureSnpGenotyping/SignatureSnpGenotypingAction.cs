/*
 * Runs the optional signature SNP genotyping step of copy-number reference creation through the
 * APT2 genotyping executable. Execute drives a two-stage chain: the first stage reads the step's
 * analysis configuration and writes an APT2 job order file under the output path's Temp folder.
 * The second stage launches the analysis with that file and a log under Logs, reporting progress
 * through the inherited callback. Any failure ends the request, and results go to the QC folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.Properties;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SignatureSnpGenotyping
{
    public sealed class SignatureSnpGenotypingAction: RefPipelineAction
    {
        public SignatureSnpGenotypingAction(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight)
        { }

        public override string Name => "Signature snp genotyping";

        public override void Execute(ICopynumberRefCreationContext request)
        {
            // The results folder returned through the out parameter is not needed here and is
            // discarded.
            if (!RunAPT2SignatureSNPGenotypingWorkflow(request.Workflow, out _))
            {
                request.Terminate("Error in running signature snp genotyping.");
            }
            // Progress is set to complete after the call whether or not the request was
            // terminated.
            SetProgress(1);
        }

        private bool RunAPT2SignatureSNPGenotypingWorkflow(IWorkflowInfo workflow, out string genotypingResultsDir)
        {
            // The APT2 executables are looked up beside the running assembly.
            var aptExesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            workflow.Message = "Running Signature SNP analysis...... ";
            JobOrderHelper.LogToFile(workflow.Message);
            var jobOrderFileSignatureSNPAnalysis = Path.Combine(workflow.OutputPath, "Temp\\SignatureSNPAnalysis.APT2Input");
            var logFileAPTAlg = Path.Combine(workflow.OutputPath, "Logs\\SignatureSNPAnalysis.log");

            // Results will be placed under the QC directory
            genotypingResultsDir = Path.Combine(workflow.OutputPath, "QC");

            // Read the job-config file
            var analysisXmlFileAttributeValues = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationSignatureSnp(workflow, logFileAPTAlg);

            // A warning message entry is created in the CN_Log file to indicate
            // that we are skipping this step if .xml file is missing
            var signatureWarning = "Skipping the Signature SNP Analysis step. " + workflow.ChipType + ".AxiomSS1.apt2.xml is missing.";
            // An empty parameter list is treated as the step's configuration file being absent, so
            // the step is skipped with a logged warning rather than an exception.
            if (analysisXmlFileAttributeValues.Count <= 0)
            {
                JobOrderHelper.LogToFile(signatureWarning);
                return false;
            }

            // Creates the order file to run the alorithm
            var signatureSnpSampleList = Path.Combine(workflow.OutputPath, "AxiomAnalysisSuiteData\\SigSnpCelList.txt");
            // The job order file pairs the configuration parameters with the workflow's full CEL
            // list, the genotyping executable, the QC output folder and the log; if it cannot be
            // written, the same warning is logged and the step reports failure.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, jobOrderFileSignatureSNPAnalysis, analysisXmlFileAttributeValues, workflow.GetCelFileList(),
                Path.Combine(aptExesPath, Resources.apt_probeset_genotypeAPT2Exe), genotypingResultsDir, logFileAPTAlg, signatureSnpSampleList))
            {
                JobOrderHelper.LogToFile(signatureWarning);
                return false;
            }

            // Only when the order file exists is the analysis itself run, so the returned status
            // is the APT2 run's outcome.
            return RunsGenotypingAlgorithmStep2(workflow, jobOrderFileSignatureSNPAnalysis, logFileAPTAlg);
        }

        private bool RunsGenotypingAlgorithmStep2(IWorkflowInfo workflow, string jobOrderFileSignatureSNPAnalysis, string logFileAPTAlg)
        {
            // Runs APT algorithm with the simple order file 
            var status = new ExecuteAPT2Analysis { CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.SignatureSNPAnalysis }
                .RunAnalysis(workflow, jobOrderFileSignatureSNPAnalysis, logFileAPTAlg, ProcessAptProgress);
            // Any status other than Success counts as failure: the status name is logged and a
            // workflow warning is set, leaving the caller to terminate the request.
            if (status == ExecutionStatus.Success)
            {
                workflow.Message = "Completed Signature SNP analysis.";
                JobOrderHelper.LogToFile(workflow.Message);
                return true;
            }
            JobOrderHelper.LogToFile(status.ToString());
            workflow.WorkflowWarning = "Error in running Signature SNP Analysis.";
            return false;
        }
    }
}
