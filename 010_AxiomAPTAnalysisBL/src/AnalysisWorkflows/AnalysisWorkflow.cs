/*
 * Runs the sample QC part of a genotyping analysis by preparing job order files, launching the
 * external analysis executables through ExecuteAPT2Analysis, and then reading their result tables
 * to sort CEL files into passing and failing groups. Init validates the library, the executables
 * and the CEL count and loads the thresholds. RunSampleQCWorkflow then chains the signature SNP
 * step, the geno QC step with its dish QC filter, QC genotyping with its call rate filter, plate
 * QC and CN control identification. These steps share CurCelsList, which shrinks as samples fail,
 * and a set of pass and fail dictionaries keyed by CEL file name that the summary writers later
 * count. The static methods calculateFilteredCR and RunQcCollector use none of this instance
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Zensaro.AnalysisInterop;
using MessageCallBackInterop = Zensaro.AnalysisInterop.MessageCallBackInterop;
using ProgressCallBackInterop = Zensaro.AnalysisInterop.ProgressCallBackInterop;
using AGATHA_Library;
using DataAccess;
using DataAccess.Blob;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.TextFile;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    /// <summary>
    /// Base class for analysis workflows; holds the per-run QC state that the public step methods
    /// fill in and the summary writers read, so one instance accumulates results across the steps
    /// of a single run.
    /// </summary>
    internal abstract class AnalysisWorkflow
    {
        /// <summary>
        /// Result container whose QC tables (Geno-qcResults.txt, GenotypingQC.report.txt) are
        /// opened by name in the QC methods; it is assigned by the public run methods and disposed
        /// by RunGenoQCStep when that step fails.
        /// </summary>
        protected IAnalysisResult analysisResult;
        /// <summary>
        /// Working list of CEL file paths: it starts as the workflow's full list and loses entries
        /// as they fail dish QC, call rate QC or a plate's average call rate test; what is left is
        /// genotyped and reported as "Number of Samples Genotyped".
        /// </summary>
        protected List<string> CurCelsList = new List<string>();
        /// <summary>
        /// CEL file name to plate barcode, built at the start of RunSampleQCWorkflow; RunPlateQC
        /// looks up keys with Path.GetFileName, and its Count is the "Number of input samples" in
        /// every summary.
        /// </summary>
        protected Dictionary<string, string> CelToBarcodeMap = new Dictionary<string, string>();
        /// <summary>
        /// Sex call counts read from the QC genotyping report; it is filled only when a
        /// qc_call_rate threshold is configured, otherwise the summaries omit the sex call line.
        /// </summary>
        protected Dictionary<string, int> GenderInfo = new Dictionary<string, int>();
        /// <summary>
        /// Plate barcode to per-plate QC record; RunPlateQC adds each sample's results to it and
        /// ApplyPlateQC then marks plates passed or failed.
        /// </summary>
        protected IDictionary<string, PlateQCInfo> plateQcMap;

        /// <summary>
        /// Pass and fail maps from CEL file name (the row ID of the QC tables) to the metric that
        /// decided the result; the dish QC maps are filled by ApplyDishQCCriteria, the call rate
        /// maps by ApplyCallRateQC, and the average call rate map by ApplyPlateQC for samples on a
        /// failed plate.
        /// </summary>
        protected Dictionary<string, float> PassedDishQCFiles = new Dictionary<string, float>();
        protected Dictionary<string, float> PassedCallRatefiles = new Dictionary<string, float>();
        protected Dictionary<string, float> failedDishQCFiles = new Dictionary<string, float>();
        protected Dictionary<string, float> failedQCCallRateFiles = new Dictionary<string, float>();
        protected Dictionary<string, float> failedAvgQCCallRateFiles = new Dictionary<string, float>();

        /// <summary>
        /// Sample QC thresholds looked up by name through WorkflowHelper.GetThresholdVal; only Init
        /// assigns this list, so Init has to run before any QC step.
        /// </summary>
        protected List<Threshold> SampleQCThresholdConfigurationsList;

        /// <summary>
        /// Space-separated barcodes of plates whose percentage of passing samples missed the
        /// threshold; these plates are only flagged in the warning and none of their CELs are
        /// removed.
        /// </summary>
        protected string percentOKSamplesWarningPlates = string.Empty;
        /// <summary>
        /// Full CEL paths from CurCelsList that had no row in the QC genotyping report; the
        /// suitcase summary subtracts this count from the failing samples.
        /// </summary>
        private List<string> missingQCInfoCelsList = new List<string>();


        /// <summary>
        /// Prepares a run: checks the library folder, creates the output and required folders,
        /// saves the sample attributes, checks that the executables exist and that there are CEL
        /// files, then writes the thresholds; each failed check sets workflow.Message before
        /// throwing, so a caller that catches the exception can still show the message.
        /// </summary>
        public void Init(IWorkflowInfo workflow)
        {
            // Runs before everything else, since later steps of this method call
            // JobOrderHelper.LogToFile and check for the executables.
            JobOrderHelper.Init(workflow.OutputPath);

            SampleQCThresholdConfigurationsList = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSampleQc(workflow);

            // The library folder is checked before the output folder is created, so a missing
            // library stops the run before anything is written to disk.
            if (!Directory.Exists(workflow.LibraryPath))
            {
                workflow.Message = Properties.Resources.LibraryFileMissing;
                throw new Exception(Properties.Resources.LibraryFileMissing);
            }

            if (!Directory.Exists(workflow.OutputPath))
                Directory.CreateDirectory(workflow.OutputPath);

            WorkflowHelper.CreateRequiredDirectories(workflow);

            // Both the attributes text file and its zip go under SuitcaseFilePath\Temp\ATTRIBUTES.
            workflow.SampleAttributesFileSaveTo(Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "sampleAttributesFile.txt"),
                                                                Path.Combine(workflow.SuitcaseFilePath, "Temp", "ATTRIBUTES", "arrSampleAttributeZip.zip"), true);
            workflow.SetInbredFileInBatch();

            string missingApt2ExeName;

            // The out parameter carries the missing executable name(s), which are appended to the
            // user message and placed in quotes in the exception text.
            if (!JobOrderHelper.CheckIfAPT_exesUsedByWorkflowExist(out missingApt2ExeName))
            {
                workflow.Message = Properties.Resources.APT_ExesMissing + missingApt2ExeName;
                throw new Exception("The file(s) \"" + missingApt2ExeName + "\" do not exist.");
            }

            // A count of zero or below stops the run here rather than letting the external tools
            // start with an empty CEL list.
            if (workflow.CelCount <= 0)
            {
                workflow.Message = Properties.Resources.NoCelFiles;
                throw new Exception(Properties.Resources.NoCelFiles);
            }

            // Thresholds are written only after every check above has passed.
            ConfigurationInfoHelper.WriteThresholds(workflow);

            JobOrderHelper.LogToFile("Version: " + VersionUtils.GetVersionString());
        }

        /// <summary>
        /// Runs the signature SNP genotyping step on the workflow's full CEL list; it returns false
        /// without failing the run when the step's configuration is missing or its job order file
        /// can't be written, and true only when the external run reports Success;
        /// genotypingResultsDir is OutputPath\QC on every path.
        /// </summary>
        public bool RunAPT2SignatureSNPGenotypingWorkflow(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, out string genotypingResultsDir)
        {
            analysisResult = analysisResultIn;

            // The executable is looked up in the folder of this assembly, not in the working
            // directory.
            string executingDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            workflow.Message = "Running Signature SNP analysis...... ";
            JobOrderHelper.LogToFile(workflow.Message);

            string jobOrderFileName = Path.Combine(workflow.OutputPath, @"Temp\SignatureSNPAnalysis.APT2Input");
            string analysisLogFile = Path.Combine(workflow.OutputPath, @"Logs\SignatureSNPAnalysis.log");

            genotypingResultsDir = Path.Combine(workflow.OutputPath, "QC");

            // An empty list means the signature SNP settings could not be read, which msgSkip
            // reports as the chip's AxiomSS1.apt2.xml file being absent.
            List<KeyValuePair<string, string>> kvpList = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationSignatureSnp(workflow, analysisLogFile);

            string msgSkip = "Skipping the Signature SNP Analysis step. " + workflow.ChipType + ".AxiomSS1.apt2.xml is missing.";

            _ = workflow.AnalysisCategory;

            // When the step is skipped the progress bar is moved to where this step would have
            // left it: for carrier screening or DMET, 0.043 under ImportCELsCreateQCReport and
            // 0.35 under CreateSuitcaseContinueFromQCSnpSelect, with no change in any other mode;
            // every other category gets 0.056.
            if (kvpList.Count <= 0)
            {
                JobOrderHelper.LogToFile(msgSkip);

                if (WorkflowHelper.IsItCarrierScreeningOrDmetWorkflow(workflow.AnalysisCategory))
                {
                    if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.ImportCELsCreateQCReport))
                    {
                        workflow.Progress = 0.043f;
                    }
                    if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.CreateSuitcaseContinueFromQCSnpSelect))
                    {
                        workflow.Progress = 0.35f;
                    }                    
                }
                else
                    workflow.Progress = 0.056f;

                return false;
            }

            //This file is needed in signature SNP analysis.
            string apt2Exe = Path.Combine(executingDir, Properties.Resources.apt_probeset_genotypeAPT2Exe);
            // Path of the CEL list file passed to the job order builder for this step; the QC
            // genotyping step uses a different list file.
            string OriginalCelsFile = Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\SigSnpCelList.txt");

            // Same skip handling as above, used when the job order file for the signature SNP step
            // cannot be created.
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, jobOrderFileName, kvpList, workflow.GetCelFileList(), apt2Exe, genotypingResultsDir, analysisLogFile, OriginalCelsFile))
            {
                JobOrderHelper.LogToFile(msgSkip);

                if (WorkflowHelper.IsItCarrierScreeningOrDmetWorkflow(workflow.AnalysisCategory))
                {
                    if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.ImportCELsCreateQCReport))
                    {
                        workflow.Progress = 0.043f;
                    }
                    if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.CreateSuitcaseContinueFromQCSnpSelect))
                    {
                        workflow.Progress = 0.35f;
                    }
                }
                else
                    workflow.Progress = 0.056f;

                return false;
            }

            ExecuteAPT2Analysis analysis = new ExecuteAPT2Analysis();

            // The step value is set on the executor before RunAnalysis so that its progress
            // reporting is attributed to the signature SNP step.
            analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.SignatureSNPAnalysis;
            ExecutionStatus status = analysis.RunAnalysis(workflow, jobOrderFileName, analysisLogFile, null);

            if (status == ExecutionStatus.Success)
            {
                workflow.Message = "Completed Signature SNP analysis.";
                JobOrderHelper.LogToFile(workflow.Message);
                return true;
            }
            else
            {
                // On failure only the status is logged and WorkflowWarning is overwritten; the
                // caller goes on with geno QC unless workflow.Message holds the disk space error
                // text.
                JobOrderHelper.LogToFile(status.ToString());
                workflow.WorkflowWarning = "Error in running Signature SNP Analysis.";
                return false;                
            }
        }
               

        /// <summary>
        /// Drives sample QC in order: CEL availability check, plate map build, signature SNP, geno
        /// QC with dish QC filtering, QC genotyping with call rate and plate filtering, and CN
        /// controls; it returns false as soon as a step fails or no CEL file is left, and the
        /// callbacks are used only by the geno QC step.
        /// </summary>
        public bool RunSampleQCWorkflow(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, out string genotypingResultsDir,
                                        MessageCallBackInterop.AddStatusMessage addStatusMessage,  ProgressCallBackInterop.SetProgressCount setProgressCount,
                                        ProgressCallBackInterop.StepProgress stepProgress, ProgressCallBackInterop.TerminateProgress terminateProgress)
        {
            analysisResult = analysisResultIn;

            genotypingResultsDir = string.Empty;
            CurCelsList = workflow.GetCelFileList();

            // Every imported sample needs a readable CEL file; for example 96 sample infos with
            // only 95 CEL files found stops the run here before any analysis starts.
            if (CurCelsList.Count != workflow.GetSampleInfos().Count)
            {
                JobOrderHelper.LogToFile("One or more of your imported CEL files are currently unavailable. Please try re-importing the CEL files, then run your analysis again.");
                return false;
            }

            // Built before any QC step, because RunPlateQC looks up each CEL's barcode in
            // CelToBarcodeMap and adds results to plateQcMap.
            plateQcMap = WorkflowHelper.CreatePlatebarcodeToSamplesInfoMap(workflow.GetSampleInfos(), out CelToBarcodeMap);

            workflow.Message = "Running signature SNP analysis..........";
            // A signature SNP failure is tolerated and the run goes on, except when
            // workflow.Message shows that disk space ran out.
            if (!RunAPT2SignatureSNPGenotypingWorkflow(analysisResult, workflow, out genotypingResultsDir))
            {
                if (workflow.Message.Contains(Properties.Settings.Default.DiskspaceErrorChkString))
                {
                    JobOrderHelper.LogToFile("Aborting workflow. " + workflow.Message);
                    return false;
                }
            }

            JobOrderHelper.LogToFile("Calling Geno QC Algorithm...... ");
            workflow.Message = "Running Geno QC, please wait. This may take a few minutes..........";
            // genotypingResultsDir is written by each step; the value seen by the caller is the
            // one set by RunSampleQCGenotyping, which is OutputPath\QC.
            if (!RunGenoQCStep(workflow, out genotypingResultsDir, addStatusMessage, setProgressCount, stepProgress, terminateProgress))
            {
                JobOrderHelper.LogToFile("Error in running Geno QC Algorithm.");
                return false;
            }

            // The geno QC step can return true while the external tool's fatal error text is left
            // in workflow.Message, so the message is checked as well.
            if (workflow.Message.Contains(Properties.Resources.APTFatalError))
            {
                JobOrderHelper.LogToFile("Error in running Geno QC Algorithm.");
                return false;
            }

            // Dish QC failures have already been removed from CurCelsList here, so an empty list
            // means every sample failed dish QC.
            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Properties.Resources.ErrAllCelsFailed);
                workflow.Message = Properties.Resources.ErrAllCelsFailed;
                return false;
            }

            workflow.Message = "Completed Geno QC ..........";

            // QC genotyping runs on the samples that passed dish QC and then removes call rate and
            // plate average failures from CurCelsList.
            var ifLoadSuccess = RunSampleQCGenotyping(analysisResult, workflow, out genotypingResultsDir); 

            // Checked again because call rate and plate QC can remove the last samples; in that
            // case the method returns false even when genotyping itself succeeded.
            if (CurCelsList.Count == 0)
            {
                JobOrderHelper.LogToFile(Properties.Resources.ErrAllCelsFailed);
                workflow.Message = Properties.Resources.ErrAllCelsFailed;
                return false;
            }

            return ifLoadSuccess;
        }

        /// <summary>
        /// Runs the external geno QC tool on CurCelsList, checks that its report exists, applies
        /// the dish QC threshold, logs female CN controls for the carrier screening categories,
        /// removes dish QC failures from CurCelsList, and moves the tool's log from the temp folder
        /// to Logs.
        /// </summary>
        public bool RunGenoQCStep(IWorkflowInfo workflow, out string genotypingResultsDir,
                                        MessageCallBackInterop.AddStatusMessage addStatusMessage, 
                                        ProgressCallBackInterop.SetProgressCount setProgressCount,
                                        ProgressCallBackInterop.StepProgress stepProgress, 
                                        ProgressCallBackInterop.TerminateProgress terminateProgress)
        {
            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            genotypingResultsDir = string.Empty;

            string newCelsFileName = Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\original_cel_files.txt");
            // The CEL list file is written from CurCelsList, so only samples still present at this
            // point take part in geno QC.
            JobOrderHelper.CreateCelsTxtFile(CurCelsList, Path.Combine(workflow.OutputPath, "QC"), newCelsFileName);

            string jobOrderFileName = Path.Combine(workflow.OutputPath, @"Temp\Geno-qc.APT2Input");
            string originalCelsListFile;
            string analysisLogFile = Path.Combine(workflow.TempDirectory, "Geno-qc.log");

            // When the job order cannot be built, the out string holds the text of the problem,
            // which is shown, logged and put in workflow.Message; analysisResult is disposed and
            // RunSampleQCWorkflow stops on the false result.
            if (!JobOrderHelper.CreateGenoQcJobOrderFile(workflow, jobOrderFileName, newCelsFileName, Path.Combine(executingDir, Properties.Resources.apt_geno_qc_axiomExe), analysisLogFile, out originalCelsListFile))
            {
                addStatusMessage(originalCelsListFile);
                JobOrderHelper.LogToFile(originalCelsListFile);
                workflow.Message = originalCelsListFile;
                analysisResult.Dispose();
                return false;
            }

            ExecuteAPT2Analysis analysis = new ExecuteAPT2Analysis();
            var apt2RunMsg = new StringBuilder();
            bool success1;

            analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.apt_geno_qc;
            if (analysis.RunAnalysis(workflow, jobOrderFileName, analysisLogFile,  null) ==  ExecutionStatus.Success)
                success1 = true;
            else
                success1 = false;            

            // When RunAnalysis did not succeed, the report check and dish QC are skipped and the
            // method falls through to move the log and return false.
            if (success1)
            {               
                // Check for apt-geno-qc report file. For some reason the apt-geno-qc is exiting with exit code 0; however, report file is pretty empty. Use this check to catch apt-geno-qc failures and errors.
                if (File.Exists(JobOrderHelper.ReadoutfileValuefromJobOrder(jobOrderFileName)))
                {
                    // success1 now takes the dish QC result, so a missing DQC column, missing
                    // threshold or read exception makes the whole step fail.
                    success1 = ApplyDishQCCriteria(workflow, analysisResult, CurCelsList);

                    if (!String.IsNullOrEmpty(workflow.AnalysisCategory))
                    {
                        // The category names are compared ignoring case, and the return value of
                        // the female control search is not used, so a failure there does not stop
                        // the step.
                        if (workflow.AnalysisCategory.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase) || workflow.AnalysisCategory.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase))
                        {
                            IdentifyFemaleCNControlSamplesCarrierScreening(analysisResult, workflow, CurCelsList);
                        }
                    }                    

                    // Removal is by file name; List.Find returns null when no path matches and
                    // Remove(null) then returns false without throwing, so an unknown key is
                    // harmless.
                    foreach (KeyValuePair<string, float> kvp in failedDishQCFiles)
                    {
                        CurCelsList.Remove(CurCelsList.Find(x => Path.GetFileName(x).Equals(kvp.Key, StringComparison.OrdinalIgnoreCase)));
                    }
                }
                else
                {
                    apt2RunMsg.Append("Error in running apt-geno-qc.");
                    addStatusMessage(apt2RunMsg.ToString());
                    JobOrderHelper.LogToFile(apt2RunMsg.ToString());
                    workflow.Message = apt2RunMsg.ToString();
                    analysisResult.Dispose();

                    // The log is moved on the error path too; File.Move throws if Logs\Geno-qc.log
                    // already exists or the source is missing, and the empty catch then leaves the
                    // log where it was.
                    try
                    {
                        File.Move(analysisLogFile, Path.Combine(workflow.OutputPath, @"Logs\Geno-qc.log"));
                    }
                    catch
                    {
                    }

                    return false;
                }
            }

            // Reached on success and when RunAnalysis failed, so the geno QC log ends up in Logs
            // in both cases when the move succeeds.
            try
            {
                File.Move(analysisLogFile, Path.Combine(workflow.OutputPath, @"Logs\Geno-qc.log"));
            }
            catch
            {
            }

            return success1;
        }

        /// <summary>
        /// Runs QC genotyping on the samples that passed dish QC, applies the call rate threshold
        /// when one is configured, runs plate QC, identifies CN control samples and writes the
        /// plate QC summary; a genotyping or CN control failure returns false, while a call rate
        /// failure only sets the return value.
        /// </summary>
        public bool RunSampleQCGenotyping(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, out string genotypingResultsDir)
        {
            bool success;

            JobOrderHelper.LogToFile("Calling QC Genotyping...... ");
            // genotypingResultsDir is set to OutputPath\QC inside the helper before any of its
            // checks, so the out value is defined even on failure.
            ExecutionStatus status = RunGenotypingStep1UsingApt2Algorithm(workflow, out genotypingResultsDir);
            if (status != ExecutionStatus.Success)
            {
                success = false;
                JobOrderHelper.LogToFile(status.ToString());
                return false;
            }

            success = true;

            string reportFileName = Path.Combine(workflow.OutputPath, @"QC\GenotypingQC.report.txt");

            Threshold criteria = new Threshold();
            float val;
            // Call rate filtering and sex calls depend on a qc_call_rate threshold; without one no
            // sample fails call rate and GenderInfo stays empty.
            if (WorkflowHelper.GetThresholdVal("qc_call_rate", SampleQCThresholdConfigurationsList, out criteria, out val))
            {            
                    // A false result is kept as the return value but the steps below still run, so
                    // plate QC and the summaries are written with whatever call rate results were
                    // collected.
                    success = ApplyCallRateQC(workflow, analysisResult, CurCelsList);

                    // Sex call counts come from the same report that ApplyCallRateQC read.
                    GenderInfo = WorkflowHelper.ReadGenderInfoFromReportfile(reportFileName);
                
                    foreach (KeyValuePair<string, float> kvp in failedQCCallRateFiles)
                    {
                        CurCelsList.Remove(CurCelsList.Find(x => Path.GetFileName(x).Equals(kvp.Key, StringComparison.OrdinalIgnoreCase)));
                    }
            }

            workflow.Message = "Completed QC Genotyping.";
            JobOrderHelper.LogToFile("Completed QC Genotyping");

            // Plate QC needs both dish QC and call rate results already stored in the pass and
            // fail maps.
            ApplyPlateQC(workflow);

            //Identify the CN Control Samples
            if (!IdentifyCNControlSamplesDMET(analysisResultIn, workflow))
            {
                JobOrderHelper.LogToFile(workflow.Message);
                return false;
            }

            // The plate QC summary is written again after the CN control step, which was given
            // plateQcMap, having already been written inside ApplyPlateQC.
            WorkflowHelper.CreatePlateQcSummaryFile(workflow, plateQcMap, workflow.OutputPath, SampleQCThresholdConfigurationsList);

            return success;
        }

        /// <summary>
        /// Logs the warning and appends it to WorkflowWarning with "; " as the separator; for
        /// example an existing "A" plus "B" becomes "A; B", while an empty warning becomes just
        /// "B".
        /// </summary>
        public void UpdateWorkflowWarning(IWorkflowInfo workflow, string warning)
        {
            JobOrderHelper.LogToFile(warning);

            if (!String.IsNullOrEmpty(workflow.WorkflowWarning))
                workflow.WorkflowWarning += "; ";
            workflow.WorkflowWarning += warning;
        }

        /// <summary>
        /// Builds and runs the QC genotyping job on CurCelsList as it stands after dish QC, writing
        /// results to OutputPath\QC; an empty sample QC configuration is reported as a missing
        /// library file.
        /// </summary>
        private ExecutionStatus RunGenotypingStep1UsingApt2Algorithm(IWorkflowInfo workflow, out string genotypingResultsDir)
        {
            genotypingResultsDir = Path.Combine(workflow.OutputPath, "QC");
            string jobOrderFileName = Path.Combine(workflow.OutputPath, @"Temp\GenoTypingQC.APT2Input");
            string analysisLogFile = Path.Combine(workflow.OutputPath, @"Logs\GenotypingQCAPT2.log");
            List<KeyValuePair<string, string>> kvpList = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationSampleQc(workflow);
            // An empty configuration list sets the library missing message and returns Failed
            // without starting any process.
            if (kvpList.Count <= 0)
            {
                workflow.Message = Properties.Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }
            // CEL list file written by the job order builder for this step, separate from the geno
            // QC and signature SNP list files.
            string qcCelsFile = Path.Combine(workflow.OutputPath, @"QC\sample_QC_cel_files.txt");

            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string apt2Exe = Path.Combine(executingDir, Properties.Resources.apt_probeset_genotypeAPT2Exe);
            if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, jobOrderFileName, kvpList, CurCelsList, apt2Exe, genotypingResultsDir, analysisLogFile, qcCelsFile))
            {
                return ExecutionStatus.Failed;
            }

            ExecuteAPT2Analysis analysis = new ExecuteAPT2Analysis();

            analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.QCGenotyping;
            return analysis.RunAnalysis(workflow, jobOrderFileName, analysisLogFile, null);
        }

        /// <summary>
        /// Builds and runs the main genotyping job with results written straight into OutputPath;
        /// standAloneGenotyping chooses the workflow's full CEL list instead of the QC-filtered
        /// CurCelsList.
        /// </summary>
        protected ExecutionStatus RunGenotypingUsingApt2Algorithm(IWorkflowInfo workflow, bool standAloneGenotyping, out string genotypingResultsDir)
        {
            string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            genotypingResultsDir = workflow.OutputPath;

            // The output folder is created here as well, since this path does not go through the
            // folder setup in Init.
            if (!Directory.Exists(genotypingResultsDir))
                Directory.CreateDirectory(genotypingResultsDir);

            string jobOrderFileName = Path.Combine(workflow.OutputPath, @"Temp\GenoTyping.APT2Input");           
            string analysisLogFile = Path.Combine(workflow.OutputPath, @"Logs\GenotypingAPT2.log");
            List<KeyValuePair<string, string>> kvpList = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationGenotyping(workflow, analysisLogFile);
            if (kvpList.Count <= 0)
            {
                workflow.Message = Properties.Resources.LibraryFileMissing;
                return ExecutionStatus.Failed;
            }

            string gentypingCelsFile = Path.Combine(workflow.OutputPath, "genotyping_cel_files.txt");

            string apt2Exe = Path.Combine(executingDir, Properties.Resources.apt_probeset_genotypeAPT2Exe);

            // The two branches differ only in the CEL list, so a standalone run genotypes samples
            // that QC would have removed.
            if (standAloneGenotyping)
            {
                if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, jobOrderFileName, kvpList, workflow.GetCelFileList(), apt2Exe, genotypingResultsDir, analysisLogFile, gentypingCelsFile))
                {                   
                    return ExecutionStatus.Failed;
                }
            }
            else if (!JobOrderHelper.CreateApt2GenoTypeobOrderFile(workflow, jobOrderFileName, kvpList, CurCelsList, apt2Exe, genotypingResultsDir, analysisLogFile, gentypingCelsFile))
            {             
                return ExecutionStatus.Failed;
            }

            workflow.Message = "Calling Genotyping ...... ";
            ExecuteAPT2Analysis analysis = new ExecuteAPT2Analysis();

            analysis.CurWorkflowStep = InterpretWorkflowProgress.WorkflowStepEnum.Genotyping;
            //jobOrderFileName, analysisLogFile, null are needed in both above two cases.
            return analysis.RunAnalysis(workflow, jobOrderFileName, analysisLogFile, null);
        }
        
        /// <summary>
        /// Handles CN control samples by category: cn_gt_2 and cnvmix_gt_2 log the passing female
        /// controls, while cn_gt and cnvmix_gt compute concordance against a reference file; it
        /// returns false only when that concordance calculation reports an error.
        /// </summary>
        private bool IdentifyCNControlSamplesDMET(IAnalysisResult analysisResultIn, IWorkflowInfo workflow)
        {
            // No category means no CN control step, which counts as success.
            string analysisType = workflow.AnalysisCategory;
            if (String.IsNullOrEmpty(analysisType))
                return true;

            if (analysisType.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase) || analysisType.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase))
            {
                // The return value is not used, so a failure while logging passing female controls
                // does not fail the run.
                IdentifyPassCNControlSamplesCarrierScreening(analysisResultIn, workflow);
            }

            // Every category other than cn_gt and cnvmix_gt ends here, including the two carrier
            // screening categories handled above.
            if (!analysisType.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) && !analysisType.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }           
            //check for qc/calls.txt
            // this is the file generated by APT2 genotyping
            if (!File.Exists(Path.Combine(workflow.OutputPath, @"QC\AxiomSS1.calls.txt")))
            {
                return true;
            }

            // Set only once the calls file exists, so the user sees this step only when it
            // actually runs.
            workflow.Message = "Identify CN control samples step..........";

            string refFile = ConfigurationInfoHelperDMET.GetSelectedConcordanceRefFile(workflow);
            // A missing or unset reference file skips the concordance step and is treated as
            // success.
            if (String.IsNullOrEmpty(refFile) || !File.Exists(refFile))
                return true;

            ConcordanceHelper concHelper = new ConcordanceHelper();
            bool error;
            // Concordance uses CurCelsList after dish QC, call rate and plate removals, and is
            // handed plateQcMap.
            concHelper.CalculateConcordanceVsRef(workflow, refFile, CurCelsList, plateQcMap, out error);

            if (error)
            {
                return false;
            }

            workflow.Message = "Completed Identify CN control samples step..........";
            return true;
        }

        /// <summary>
        /// Reads the Geno-qc output file. </summary>
        /// <param name="workflow">Workflow </param>
        /// <param name="oldSuitcase">Previous Suitcase</param>
        /// <param name="newCelsList">Editted celslist</param>
        /// <returns></returns>
        public bool ApplyDishQCCriteria(IWorkflowInfo workflow, IAnalysisResult oldSuitcase, List<string> newCelsList)
        {
            try
            {
                HashSet<string> celList = new HashSet<string>();
                // The result table rows are keyed by file name, so the filter set holds file names
                // without their folders.
                newCelsList.ForEach(c => celList.Add(Path.GetFileName(c)));

                IQCResultTextTableReader qcResultReader = Bootstrapper.Resolve<IQCResultTextTableReader>();
                // The geno QC result table is read from the result container, not from the output
                // folder on disk.
                qcResultReader.Initialize(oldSuitcase.GetStreamByName("QC\\Geno-qcResults.txt", FileMode.Open, FileAccess.Read));

                //Read(actually index) the records for all the samples listed in the editted celslist
                using (IIDFilterTableReader filterTableReader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    filterTableReader.Initialize(qcResultReader, celList);
                    // The column name is matched exactly, including case.
                    ITableColumn qcColumn = filterTableReader.Columns.FirstOrDefault(c => c.Name.Equals("axiom_dishqc_DQC"));
                    if (qcColumn != null)
                    {
                        List<SampleInfo> oldSampleInfos = WorkflowHelper.ReadSuitcaseSampleInfos(oldSuitcase);
                        List<SampleInfo> newSampleInfos = workflow.GetSampleInfos();

                        // The stored sample infos are used to confirm each row; if either list is
                        // empty nothing is classified and the step fails.
                        if (oldSampleInfos == null || newSampleInfos == null || newSampleInfos.Count <= 0 || oldSampleInfos.Count <= 0)
                            return false;

                        float val;
                        Threshold criteria = new Threshold();
                        
                        if(!WorkflowHelper.GetThresholdVal("axiom_dishqc_DQC", SampleQCThresholdConfigurationsList, out criteria, out val))
                            return false;
                        
                        //to find samples in current cel list that does not exist in the geno_qc results, record all samples found in the geno_qc results
                        List<string> celsListForGenoQcOut = new List<string>();

                        //Loop through the records indexed and apply the QC criteria
                        while (filterTableReader.MoveNext())
                        {
                            ITableRow row = filterTableReader.Current;
                            string exactCelId = row.ID;
                            celsListForGenoQcOut.Add(exactCelId);

                            // Membership is checked against CurCelsList ignoring case, while the
                            // filter above used the file names of newCelsList.
                            int ind = CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                            if (ind != -1)
                            {
                                object value = filterTableReader.Current.ColumnValues[qcColumn.ColumnIndex];
                                // float.Parse uses the current culture; text that does not parse
                                // throws FormatException, which the catch below turns into a false
                                // return with the error message set.
                                float metricval = value == null ? float.NaN : float.Parse(value.ToString());

                                int i = oldSampleInfos.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                                //celList contains the cels in the editted cel list
                                if (!float.IsNaN(metricval) && i != -1)
                                {
                                    // CompareThreshold receives the metric, the threshold value,
                                    // the operand as text and the min and max; a false result puts
                                    // the sample in the failed map and a true one in the passed
                                    // map.
                                    if (!DataComparison.CompareThreshold(metricval, val, criteria.Operand.ToString(), criteria.Min, criteria.Max))
                                    {
                                        failedDishQCFiles.Add(row.ID, metricval);
                                    }
                                    else
                                    {
                                        PassedDishQCFiles.Add(row.ID, metricval);
                                    }
                                }
                            }
                        }
                    }
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in ApplyDishQCCriteria StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ApplyDishQCCriteria " + ex.Message);
                workflow.Message = "Error applying Dish QC Criteria.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Do the Plate QC calculations
        /// </summary>
        /// <param name="workflow">Workflow</param>
        public void ApplyPlateQC(IWorkflowInfo workflow)
        {
            JobOrderHelper.LogToFile("Calling Plate QC...... ");
            workflow.Message = "Running Plate QC ..........";

            // The fields are passed in explicitly; after this call each plate has its average call
            // rate and percentage of passing samples.
            RunPlateQC(failedDishQCFiles, failedQCCallRateFiles, CelToBarcodeMap, plateQcMap, workflow.OutputPath);

            workflow.Message = "Completed Plate QC.";
            
            float val;
            Threshold criteria = new Threshold();

            // Read once before the loop so that val holds the threshold for the warning text even
            // when plateQcMap is empty.
            WorkflowHelper.GetThresholdVal("plate_qc_percentsamplespassed", SampleQCThresholdConfigurationsList, out criteria, out val);

            foreach (KeyValuePair<string, PlateQCInfo> kvp in plateQcMap)
            {
                #region AvgCallRate test
                float val1;
                // The average call rate threshold is looked up again for each plate; without one,
                // plates are neither failed nor marked passed by this test.
                if (WorkflowHelper.GetThresholdVal("plate_qc_averagecallrate", SampleQCThresholdConfigurationsList, out criteria, out val1))
                {
                    // A plate whose average is exactly 0 is not compared against the threshold and
                    // is marked passed.
                    if (!(kvp.Value.avgCallRate == 0))
                    {
                        if (!DataComparison.CompareThreshold(kvp.Value.avgCallRate, val1, criteria.Operand.ToString(), criteria.Min, criteria.Max))
                        {
                            JobOrderHelper.LogToFile("--discard the whole plate " + kvp.Key + "AvgCallRate " + kvp.Value.avgCallRate.ToString());

                            // All CELs of a failed plate leave CurCelsList, but only those not
                            // already failed by dish QC or call rate enter the average failure
                            // map, so no sample is counted twice; for example 96 CELs with 3 dish
                            // and 2 call rate failures add 91 entries.
                            foreach (string file in kvp.Value.inputCelList)
                            {
                                CurCelsList.Remove(CurCelsList.Find(x => Path.GetFileName(x).Equals(file, StringComparison.OrdinalIgnoreCase)));
                                if (!failedQCCallRateFiles.ContainsKey(file) && !failedDishQCFiles.ContainsKey(file))
                                {
                                    failedAvgQCCallRateFiles.Add(file, kvp.Value.avgCallRate);
                                    kvp.Value.SetfailedAvgCallRateInfo(file, kvp.Value.avgCallRate);
                                }
                            }
                            // The last argument is true when the average call rate threshold value
                            // is 0.
                            kvp.Value.SetplatePassedInfo(false, workflow.IsSuitCase, val1 == 0);
                        }
                        else
                        {
                            kvp.Value.SetplatePassedInfo(true, workflow.IsSuitCase, false);
                        }
                    }                   
                    else
                    {
                        kvp.Value.SetplatePassedInfo(true, workflow.IsSuitCase, val1 == 0);
                    }
                }
                #endregion

                #region plate pass rate
                if (WorkflowHelper.GetThresholdVal("plate_qc_percentsamplespassed", SampleQCThresholdConfigurationsList, out criteria, out val))
                {
                    //flag the plate if the plate pass rate is less then threshold
                    if (!DataComparison.CompareThreshold(kvp.Value.percentOKSamples, val, criteria.Operand.ToString(), criteria.Min, criteria.Max))
                    {
                        percentOKSamplesWarningPlates = percentOKSamplesWarningPlates + kvp.Key + " ";
                    }
                }
                #endregion
            }

            // For example plates P1 and P2 below a threshold of 95 give the warning "Plate(s) P1
            // P2 . Plate pass rate < 95".
            if (!string.IsNullOrEmpty(percentOKSamplesWarningPlates))
            {
                string warning = "Plate(s) " + percentOKSamplesWarningPlates + ". Plate pass rate < " + val.ToString();
                UpdateWorkflowWarning(workflow, warning);                
            }

            // WorkflowWarning is logged even when empty, and includes any earlier warnings.
            JobOrderHelper.LogToFile(workflow.WorkflowWarning);

            string qcSummaryDirectory = workflow.OutputPath;

            //log the plate qc
            WorkflowHelper.LogPlateQc(workflow, plateQcMap, qcSummaryDirectory, CurCelsList, percentOKSamplesWarningPlates, SampleQCThresholdConfigurationsList);

            WorkflowHelper.CreatePlateQcSummaryFile(workflow, plateQcMap, qcSummaryDirectory, SampleQCThresholdConfigurationsList);

            // Only a suitcase run in AnalyzeSuitcaseAssignCalls mode gets the summary counted from
            // the pass maps, with the thresholds-not-applied line; every other run counts by
            // subtracting failures from the input count.
            if (workflow.IsSuitCase && workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AnalyzeSuitcaseAssignCalls))
                CreateSampleQCSummaryFile(qcSummaryDirectory, true);
            else
                CreateSampleQCSummaryFileImportCelsCase(qcSummaryDirectory, false);

            workflow.Message = "Completed Plate QC.";
            JobOrderHelper.LogToFile("Completed Plate QC.");
        }

        /// <summary>
        /// Writes QC\Sample_QCSummary.txt with counts taken from the pass maps and then appends the
        /// same summary to the workflow log; a thrown exception is logged with only its message and
        /// the log summary is skipped.
        /// </summary>
        protected void CreateSampleQCSummaryFile(string qcSummaryDirectory, bool thresoldsNotApplied)
        {
            try
            {
                using (TextWriter textWriter = new StreamWriter(new FileStream(Path.Combine(qcSummaryDirectory, "QC\\Sample_QCSummary.txt"), FileMode.Create)))
                {
                    if (thresoldsNotApplied)
                        textWriter.WriteLine("##[Warning] The thresholds were not applied");

                    // For example 100 inputs, 95 dish QC passes, 90 call rate passes and 6 plate
                    // average failures give 84 samples passing all three (84%), and with 2 samples
                    // lacking QC information, 100 - 84 - 2 = 14 failing samples.
                    textWriter.WriteLine("#%Number of input samples=@" + CelToBarcodeMap.Count.ToString());
                    int dqcPassedFileCnt = PassedDishQCFiles.Count();

                    textWriter.WriteLine("#%Samples passing DQC=@" + dqcPassedFileCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString());

                    int dqcqcPassedFileCnt = PassedCallRatefiles.Count();

                    textWriter.WriteLine("#%Samples passing DQC and QC CR=@" + dqcqcPassedFileCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString());

                    int dqcqcpassedFileCnt = dqcqcPassedFileCnt - failedAvgQCCallRateFiles.Count();
                    float per = 0f;
                    // Guards against division by zero when no plate map was built.
                    if (CelToBarcodeMap.Count != 0)
                        per = ((float)dqcqcpassedFileCnt / (float)CelToBarcodeMap.Count) * 100;
                    else
                        per = 0f;

                    textWriter.WriteLine("#%Samples passing DQC, QC CR and Plate QC=@" + dqcqcpassedFileCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString() + " (" + Utils.RoundFloatToStringEnglishCulture(per) + "%)");

                    int dqcqcFailedFileCnt = CelToBarcodeMap.Count - dqcqcpassedFileCnt - missingQCInfoCelsList.Count();
                    textWriter.WriteLine("#%Number of failing samples=@" + dqcqcFailedFileCnt.ToString());

                    textWriter.WriteLine("#%Number of Samples Genotyped=@" + CurCelsList.Count.ToString());

                    // The average leaves out samples on failed plates; for example call rates 99,
                    // 98 and 97 with the 97 sample on a failed plate give (99 + 98) / 2 = 98.5.
                    if (PassedCallRatefiles.Count > 0)
                    {
                        // calc avg call rate for the original passing samples
                        float tmpCallrate = 0f;
                        int cnt = 0;
                        foreach (var cr in PassedCallRatefiles)
                        {
                            if (!failedAvgQCCallRateFiles.ContainsKey(cr.Key))
                            {
                                tmpCallrate = tmpCallrate + cr.Value;
                                cnt = cnt + 1;
                            }
                        }

                        float avgCR = 0f;
                        if (cnt > 0)
                            avgCR = tmpCallrate / cnt;
                        textWriter.WriteLine("#%Average QC CR for the passing samples=@" + Utils.RoundFloatToStringEnglishCulture(avgCR));
                    }
                    // Counts from the report come first, and any of female, male or unknown not
                    // present is appended as 0; for example female 40 and male 50 give "female=40
                    // male=50 unknown=0 ".
                    if (GenderInfo.Count > 0)
                    {
                        string genderInfoValue = String.Empty;
                        foreach (var pair in GenderInfo)
                        {
                            genderInfoValue = genderInfoValue + pair.Key + "=" + pair.Value.ToString() + " ";
                        }

                        if (!GenderInfo.ContainsKey("female"))
                        {
                            genderInfoValue = genderInfoValue + "female=0 ";
                        }

                        if (!GenderInfo.ContainsKey("male"))
                        {
                            genderInfoValue = genderInfoValue + "male=0 ";
                        }

                        if (!GenderInfo.ContainsKey("unknown"))
                        {
                            genderInfoValue = genderInfoValue + "unknown=0 ";
                        }
                        textWriter.WriteLine("#%Sex Calls Counts=" + genderInfoValue);
                    }
                    textWriter.Flush();
                    textWriter.Close();                        
                }
                // Called after the using block has closed the summary file, so the two writes
                // never hold files open at once.
                AddSampleQCSummaryToAxiomWorkflowLogFile(qcSummaryDirectory, thresoldsNotApplied);
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("**" + ex.Message);
            }
        }



        /// <summary>
        /// Writes the same summary as CreateSampleQCSummaryFile, but passing counts are the input
        /// count minus the failure maps, so samples with no QC value count as passing; the workflow
        /// log copy is appended afterwards.
        /// </summary>
        protected void CreateSampleQCSummaryFileImportCelsCase(string qcSummaryDirectory, bool thresoldsNotApplied)
        {
            try
            {
                using (TextWriter textWriter = new StreamWriter(new FileStream(Path.Combine(qcSummaryDirectory, "QC\\Sample_QCSummary.txt"), FileMode.Create)))
                {
                    if (thresoldsNotApplied)
                        textWriter.WriteLine("##[Warning] The thresholds were not applied");

                    textWriter.WriteLine("#%Number of input samples=@" + CelToBarcodeMap.Count.ToString()); 

                    // For example 100 inputs with 5 dish QC failures give 95 passing dish QC,
                    // whatever the pass maps hold.
                    int dqcpassCnt = CelToBarcodeMap.Count - failedDishQCFiles.Count();
                    textWriter.WriteLine("#%Samples passing DQC=@" + dqcpassCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString());
                    textWriter.WriteLine("#%Samples passing DQC and QC CR=@" + PassedCallRatefiles.Count.ToString() + " out of @" + CelToBarcodeMap.Count.ToString());

                    // Continuing the example, 4 call rate and 6 plate average failures give 100 -
                    // 6 - 5 - 4 = 85 passing (85%) and 15 failing; samples without QC information
                    // are not subtracted in this variant.
                    int dqcqcpasscnt = CelToBarcodeMap.Count - failedAvgQCCallRateFiles.Count() - failedDishQCFiles.Count() - failedQCCallRateFiles.Count();  
                    float per = 0f;
                    if (CelToBarcodeMap.Count != 0)
                        per = ((float)dqcqcpasscnt / (float)CelToBarcodeMap.Count) * 100;

                    textWriter.WriteLine("#%Samples passing DQC, QC CR and Plate QC=@" + dqcqcpasscnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString() + " (" + Utils.RoundFloatToStringEnglishCulture(per) + "%)");

                    int dqcqcfail = CelToBarcodeMap.Count - dqcqcpasscnt;
                    textWriter.WriteLine("#%Number of failing samples=@" + dqcqcfail.ToString());

                    textWriter.WriteLine("#%Number of Samples Genotyped=@" + CurCelsList.Count.ToString());

                    // Average call rate of the passing samples, leaving out those on plates that
                    // failed the average call rate test.
                    if (PassedCallRatefiles.Count > 0)
                    {
                        // calc avg call rate for the original passing samples
                        float tmpCallrate = 0f;
                        int cnt = 0;
                        foreach (var cr in PassedCallRatefiles)
                        {
                            if (!failedAvgQCCallRateFiles.ContainsKey(cr.Key))
                            {
                                tmpCallrate = tmpCallrate + cr.Value;
                                cnt = cnt + 1;
                            }
                        }

                        float avgCR = 0f;
                        if(cnt > 0)
                            avgCR = tmpCallrate / cnt;
                        textWriter.WriteLine("#%Average QC CR for the passing samples=@" + Utils.RoundFloatToStringEnglishCulture(avgCR));
                    }
                    // Missing female, male or unknown counts are written as 0 so all three always
                    // appear once the line is written.
                    if (GenderInfo.Count > 0)
                    {
                        string genderInfoValue = String.Empty;
                        foreach (var pair in GenderInfo)
                        {
                            genderInfoValue = genderInfoValue + pair.Key + "=" + pair.Value.ToString() + " ";
                        }

                        if (!GenderInfo.ContainsKey("female"))
                        {
                            genderInfoValue = genderInfoValue + "female=0 ";
                        }

                        if (!GenderInfo.ContainsKey("male"))
                        {
                            genderInfoValue = genderInfoValue + "male=0 ";
                        }

                        if (!GenderInfo.ContainsKey("unknown"))
                        {
                            genderInfoValue = genderInfoValue + "unknown=0 ";
                        }
                        textWriter.WriteLine("#%Sex Calls Counts=" + genderInfoValue);
                    }
                    textWriter.Flush();
                    textWriter.Close();
                }
                // The log copy is appended only after the summary file has been written and
                // closed.
                AddSampleQCSummaryToAxiomWorkflowLogFileImportCelsCase(qcSummaryDirectory, thresoldsNotApplied);
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("**" + ex.Message);
            }
        }

        /// <summary>
        /// Reads the Genotyping Report file. 
        /// </summary>
        /// <param name="workflow">Workflow </param>
        /// <param name="oldSuitcase">Previous Suitcase</param>
        /// <param name="newCelsList">Editted celslist</param>
        /// <returns></returns>
        public bool ApplyCallRateQC(IWorkflowInfo workflow, IAnalysisResult oldSuitcase, List<string> newCelsList)
        {
            try
            {
                HashSet<string> celListTemp = new HashSet<string>();
                // File names without folders, to match the row IDs of the report.
                newCelsList.ForEach(c => celListTemp.Add(Path.GetFileName(c)));

                //Read(actually index) the records for all the samples listed in the editted celslist
                ICNReportTextTableReader qcReportReader = Bootstrapper.Resolve<ICNReportTextTableReader>();
                // The report is read from the result container under QC\GenotypingQC.report.txt.
                qcReportReader.Initialize(oldSuitcase.GetStreamByName("QC\\GenotypingQC.report.txt", FileMode.Open, FileAccess.Read));

                using (IIDFilterTableReader filterTableReader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    filterTableReader.Initialize(qcReportReader, celListTemp);
                    ITableColumn qcColumn = filterTableReader.Columns.FirstOrDefault(c => c.Name.Equals("call_rate"));
                    if (qcColumn != null)
                    {
                        List<SampleInfo> oldSampleInfos = WorkflowHelper.ReadSuitcaseSampleInfos(oldSuitcase);

                        float val;
                        Threshold criteria = new Threshold();
                        if (!WorkflowHelper.GetThresholdVal("qc_call_rate", SampleQCThresholdConfigurationsList, out criteria, out val))
                            return false;

                        //to find samples in current cel list that does not exist in the geno_qc results, record all samples found in the geno_qc results
                        List<string> celsListForGenoQcOut = new List<string>();

                        //Loop through the records indexed and apply the QC criteria
                        while (filterTableReader.MoveNext())
                        {
                            ITableRow row = filterTableReader.Current;
                            string exactCelId = row.ID;
                            celsListForGenoQcOut.Add(exactCelId);

                            //celList contains the cels in the editted cel list
                            int ind = CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                            if (ind != -1)
                            {
                                object value = filterTableReader.Current.ColumnValues[qcColumn.ColumnIndex];
                                // The value is unboxed directly, so it has to be stored as a boxed
                                // float; any other type throws InvalidCastException, which the
                                // catch turns into a false return.
                                float metricval = value == null ? float.NaN : (float)value;

                                // A row must also appear in the stored sample infos to be
                                // classified.
                                int i = oldSampleInfos.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                                if (!float.IsNaN(metricval) && i != -1)
                                {
                                    if (!DataComparison.CompareThreshold(metricval, val, criteria.Operand.ToString(), criteria.Min, criteria.Max))
                                    {
                                        failedQCCallRateFiles.Add(row.ID, metricval);
                                    }
                                    else
                                    {
                                        // The indexer is used here, so a repeated ID keeps its
                                        // last value instead of throwing as Add would.
                                        PassedCallRatefiles[row.ID] = metricval;
                                    }
                                }
                            }
                        }

                        // Every ID returned by the filtered reader is passed, whether or not it
                        // was classified, so only CELs with no report row at all count as missing.
                        FindMissingQCInfoCelsList(celsListForGenoQcOut);
                    }
                    else
                        return false; 
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in ApplyCallRateQC StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in ApplyCallRateQC " + ex.Message);
                workflow.Message = "Error applying Call rate QC Criteria.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends the sample QC summary to the workflow log in qcSummaryDirectory, counted from
        /// the pass maps as in CreateSampleQCSummaryFile, plus a line for samples without QC
        /// information; every exception is swallowed.
        /// </summary>
        private void AddSampleQCSummaryToAxiomWorkflowLogFile(string qcSummaryDirectory, bool thresoldsNotApplied)
        {
            try
            {
                using (StreamWriter axiomWorkflowLogFile = new StreamWriter(Path.Combine(qcSummaryDirectory, JobOrderHelper.GetWorkflowLogFileName()), true))
                {
                    axiomWorkflowLogFile.WriteLine("##########################################################");
                    axiomWorkflowLogFile.WriteLine("Sample QC summary");
                    axiomWorkflowLogFile.WriteLine("");

                    if (thresoldsNotApplied)
                        axiomWorkflowLogFile.WriteLine("[Warning] The thresholds were not applied");

                    axiomWorkflowLogFile.WriteLine("Number of input samples=@" + CelToBarcodeMap.Count.ToString());

                    int dqcPassedFileCnt = PassedDishQCFiles.Count();
                    
                    axiomWorkflowLogFile.WriteLine("Samples passing DQC=@" + dqcPassedFileCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString());

                    int dqcqcPassedFileCnt = PassedCallRatefiles.Count();
                    
                    axiomWorkflowLogFile.WriteLine("Samples passing DQC and QC CR=@" + dqcqcPassedFileCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString());

                    // Samples on failed plates are subtracted from those passing dish QC and call
                    // rate.
                    int dqcqcpassedFileCnt = dqcqcPassedFileCnt - failedAvgQCCallRateFiles.Count(); 

                    float per = 0f;

                    // Unlike the summary file, the percentage here is taken over the samples that
                    // have a call rate result; for example 90 passing, 5 failing and 6 on failed
                    // plates give 84 / 95, about 88.4%.
                    int rowcnt = PassedCallRatefiles.Count() + failedQCCallRateFiles.Count();
                    if (rowcnt != 0)
                        per = ((float)dqcqcpassedFileCnt / (float)rowcnt) * 100;
                    else
                        per = 0f;

                    axiomWorkflowLogFile.WriteLine("Samples passing DQC, QC CR and Plate QC=@" + dqcqcpassedFileCnt.ToString() + " out of @" + CelToBarcodeMap.Count.ToString()  + " (" + Utils.RoundFloatToStringEnglishCulture(per) + "%)");

                    // Samples without QC information are subtracted so that they are not counted
                    // as failing.
                    int dqcqcFailedFileCnt = CelToBarcodeMap.Count - dqcqcpassedFileCnt - missingQCInfoCelsList.Count();


                    axiomWorkflowLogFile.WriteLine("Number of failing samples=@" + dqcqcFailedFileCnt.ToString());
                    axiomWorkflowLogFile.WriteLine("Number of input samples without QC information=@" + missingQCInfoCelsList.Count.ToString());

                    axiomWorkflowLogFile.WriteLine("Number of Samples Genotyped=@" + CurCelsList.Count.ToString());

                    // Average call rate of the passing samples, leaving out those on plates that
                    // failed the average call rate test.
                    if (PassedCallRatefiles.Count > 0)
                    {
                        // calc avg call rate for the original passing samples
                        float tmpCallrate = 0f;
                        int cnt = 0;
                        foreach (var cr in PassedCallRatefiles)
                        {
                            if (!failedAvgQCCallRateFiles.ContainsKey(cr.Key))
                            {
                                tmpCallrate = tmpCallrate + cr.Value;
                                cnt = cnt + 1;
                            }
                        }

                        float avgCR = 0f;
                        if (cnt > 0)
                            avgCR = tmpCallrate / cnt;
                        
                        axiomWorkflowLogFile.WriteLine("Average QC CR for the passing samples: " + Utils.RoundFloatToStringEnglishCulture(avgCR));
                    }
                    if (GenderInfo.Count > 0)
                    {
                        string genderInfoValue = String.Empty;
                        foreach (var pair in GenderInfo)
                        {
                            genderInfoValue = genderInfoValue + pair.Key + "=" + pair.Value.ToString() + " ";
                        }

                        if (!GenderInfo.ContainsKey("female"))
                        {
                            genderInfoValue = genderInfoValue + "female=0 ";
                        }

                        if (!GenderInfo.ContainsKey("male"))
                        {
                            genderInfoValue = genderInfoValue + "male=0 ";
                        }

                        if (!GenderInfo.ContainsKey("unknown"))
                        {
                            genderInfoValue = genderInfoValue + "unknown=0 ";
                        }
                        axiomWorkflowLogFile.WriteLine("Sex Calls Counts=" + genderInfoValue);
                    }
                    axiomWorkflowLogFile.WriteLine("##########################################################");
                    axiomWorkflowLogFile.Flush();
                    axiomWorkflowLogFile.Close();
                }
            }
            catch (Exception)
            {
                //Trap exception here as AddSampleQCSummaryToAxiomWorkflowLogFile is called a number of times from the same thread
                //while the file is already in use by another process.
                //e.g. The Sample_QCSummary.txt is written in the Workflow Log file
            }
        }

        /// <summary>
        /// Appends the import-CELs form of the sample QC summary to the workflow log, with counts
        /// taken by subtracting failures from the input count; the count of samples without QC
        /// information is written but not subtracted.
        /// </summary>
        private void AddSampleQCSummaryToAxiomWorkflowLogFileImportCelsCase(string qcSummaryDirectory, bool thresoldsNotApplied)
        {
            try
            {
                using (StreamWriter axiomWorkflowLogFile = new StreamWriter(Path.Combine(qcSummaryDirectory, JobOrderHelper.GetWorkflowLogFileName()), true))
                {
                    axiomWorkflowLogFile.WriteLine("##########################################################");
                    axiomWorkflowLogFile.WriteLine("Sample QC summary");
                    axiomWorkflowLogFile.WriteLine("");

                    if (thresoldsNotApplied)
                        axiomWorkflowLogFile.WriteLine("[Warning] The thresholds were not applied");

                    axiomWorkflowLogFile.WriteLine("Number of input samples: " + CelToBarcodeMap.Count.ToString());

                    // Input count minus dish QC failures, matching the summary file written by
                    // CreateSampleQCSummaryFileImportCelsCase.
                    int dqcpassCnt = CelToBarcodeMap.Count - failedDishQCFiles.Count();
                    axiomWorkflowLogFile.WriteLine("Samples passing DQC=: " + dqcpassCnt.ToString() + " out of  " + CelToBarcodeMap.Count.ToString());
                    axiomWorkflowLogFile.WriteLine("Samples passing DQC and QC CR: " + PassedCallRatefiles.Count.ToString() + " out of " + CelToBarcodeMap.Count.ToString());

                    // For example 100 inputs with 6 plate, 5 dish QC and 4 call rate failures give
                    // 85 passing and 15 failing, over all input samples.
                    int dqcqcpasscnt = CelToBarcodeMap.Count - failedAvgQCCallRateFiles.Count() - failedDishQCFiles.Count() - failedQCCallRateFiles.Count(); 
                    float per = 0f;
                    if (CelToBarcodeMap.Count != 0)
                        per = ((float)dqcqcpasscnt / (float)CelToBarcodeMap.Count) * 100;
                    axiomWorkflowLogFile.WriteLine("Samples passing DQC, QC CR and Plate QC: " + dqcqcpasscnt.ToString() + " out of  " + CelToBarcodeMap.Count.ToString() + " (" + Utils.RoundFloatToStringEnglishCulture(per) + "%)");

                    int dqcqcfail = CelToBarcodeMap.Count - dqcqcpasscnt; 
                    axiomWorkflowLogFile.WriteLine("Number of failing samples=: " + dqcqcfail.ToString());
                    axiomWorkflowLogFile.WriteLine("Number of input samples without QC information=" + missingQCInfoCelsList.Count.ToString());

                    axiomWorkflowLogFile.WriteLine("Number of Samples Genotyped=: " + CurCelsList.Count.ToString());

                    if (PassedCallRatefiles.Count > 0)
                    {
                        // calc avg call rate for the original passing samples
                        float tmpCallrate = 0f;
                        int cnt = 0;
                        foreach (var cr in PassedCallRatefiles)
                        {
                            if (!failedAvgQCCallRateFiles.ContainsKey(cr.Key))
                            {
                                tmpCallrate = tmpCallrate + cr.Value;
                                cnt = cnt + 1;
                            }
                        }

                        float avgCR = 0f;
                        if (cnt > 0)
                            avgCR = tmpCallrate / cnt;

                        axiomWorkflowLogFile.WriteLine("Average QC CR for the passing samples: " + Utils.RoundFloatToStringEnglishCulture(avgCR));
                    }
                    if (GenderInfo.Count > 0)
                    {
                        string genderInfoValue = String.Empty;
                        foreach (var pair in GenderInfo)
                        {
                            genderInfoValue = genderInfoValue + pair.Key + "=" + pair.Value.ToString() + " ";
                        }

                        if (!GenderInfo.ContainsKey("female"))
                        {
                            genderInfoValue = genderInfoValue + "female=0 ";
                        }

                        if (!GenderInfo.ContainsKey("male"))
                        {
                            genderInfoValue = genderInfoValue + "male=0 ";
                        }

                        if (!GenderInfo.ContainsKey("unknown"))
                        {
                            genderInfoValue = genderInfoValue + "unknown=0 ";
                        }
                        axiomWorkflowLogFile.WriteLine("Sex Calls Counts=" + genderInfoValue);
                    }
                    axiomWorkflowLogFile.WriteLine("##########################################################");
                    axiomWorkflowLogFile.Flush();
                    axiomWorkflowLogFile.Close();
                }
            }
            catch (Exception)
            {
                //Trap exception here as AddSampleQCSummaryToAxiomWorkflowLogFile is called a number of times from the same thread
                //while the file is already in use by another process.
                //e.g. The Sample_QCSummary.txt is written in the Workflow Log file
            }
        }

        /// <summary>
        /// Logs every CEL whose sex column in the geno QC results contains FEMALE to the CN control
        /// log that lists all samples, under a control_samples header; RunGenoQCStep calls it
        /// before dish QC failures are removed, so females failing dish QC are included.
        /// </summary>
        public bool IdentifyFemaleCNControlSamplesCarrierScreening(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, List<string> newCelsList)
        {
            try
            {
                HashSet<string> celList = new HashSet<string>();
                newCelsList.ForEach(c => celList.Add(Path.GetFileName(c)));

                IQCResultTextTableReader qcResultReader = Bootstrapper.Resolve<IQCResultTextTableReader>();
                // The geno QC table is read from the given result container, the same table used
                // by ApplyDishQCCriteria.
                qcResultReader.Initialize(analysisResultIn.GetStreamByName("QC\\Geno-qcResults.txt", FileMode.Open, FileAccess.Read));

                //Read(actually index) the records for all the samples listed in the editted celslist
                using (IIDFilterTableReader filterTableReader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    filterTableReader.Initialize(qcResultReader, celList);
                    // The sex call column is matched by exact name; without it nothing is logged
                    // and false is returned.
                    ITableColumn qcColumn = filterTableReader.Columns.FirstOrDefault(c => c.Name.Equals("cn-probe-chrXY-ratio_sex"));
                    if (qcColumn != null)
                    {
                        List<SampleInfo> oldSampleInfos = WorkflowHelper.ReadSuitcaseSampleInfos(analysisResultIn);
                        List<SampleInfo> newSampleInfos = workflow.GetSampleInfos();

                        if (oldSampleInfos == null || newSampleInfos == null || newSampleInfos.Count <= 0 || oldSampleInfos.Count <= 0)
                            return false;
                        List<string> celsListForGenoQcOut = new List<string>();

                        // The header is written before any row is read, so the log gets it even
                        // when no female sample is found.
                        JobOrderHelper.LogToFileCNcontrolSamplesAll("control_samples");
                        //Loop through the records indexed and apply the QC criteria
                        while (filterTableReader.MoveNext())
                        {
                            ITableRow row = filterTableReader.Current;
                            string exactCelId = row.ID;

                            int ind = CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                            if (ind != -1)
                            {
                                // ToString on a null cell throws NullReferenceException, which
                                // ends the search through the catch below.
                                string metricval = filterTableReader.Current.ColumnValues[qcColumn.ColumnIndex].ToString();

                                int i = oldSampleInfos.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                                //celList contains the cels in the editted cel list
                                if (!string.IsNullOrEmpty(metricval) && i != -1)
                                {
                                    // The value is upper-cased before the test, so any case of
                                    // female matches, while male does not contain FEMALE and is
                                    // not logged.
                                    if (metricval.ToUpper().Contains("FEMALE"))
                                    {
                                        celsListForGenoQcOut.Add(Path.GetFileName(exactCelId));
                                        JobOrderHelper.LogToFileCNcontrolSamplesAll(exactCelId);
                                    }

                                }
                            }
                        }


                    }
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in IdentifyCNControlSamplesCarrierScreening StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in IdentifyCNControlSamplesCarrierScreening " + ex.Message);
                workflow.Message = "Error Identifying CNControlSamples CarrierScreening Criteria.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds each sample's dish QC and call rate result to its plate's record and then has every
        /// plate compute its average call rate and percentage of passing samples; the failed maps
        /// come in as parameters while the passed maps are read from the fields.
        /// </summary>
        protected void RunPlateQC(Dictionary<string, float> failedDishQCFiles, Dictionary<string, float> failedQCCallRateFiles, 
            Dictionary<string, string> CelToBarcodeMap, IDictionary<string, PlateQCInfo> plateQcMap, string qcSummaryDirectory)
        {
            // Any exception, such as a CEL file name missing from CelToBarcodeMap, is logged and
            // ends the method, so plates not yet processed get no averages.
            try
            {
                //Add scores to each of the plates (CEL Files containers)
                if (failedDishQCFiles != null)
                {
                    foreach (KeyValuePair<string, float> cel in failedDishQCFiles)
                    {
                        // The key is reduced to a file name, since CelToBarcodeMap is keyed by
                        // file name.
                        string plateBarcode = CelToBarcodeMap[Path.GetFileName(cel.Key)];
                        // Samples with an empty barcode or one not in plateQcMap are skipped.
                        if (!String.IsNullOrEmpty(plateBarcode) && plateQcMap.ContainsKey(plateBarcode))
                        {
                            plateQcMap[plateBarcode].SetFailedDishQCInfo(cel.Key, cel.Value);
                        }
                    }
                }

                if (PassedDishQCFiles != null)
                {
                    foreach (KeyValuePair<string, float> cel in PassedDishQCFiles)
                    {
                        string plateBarcode = CelToBarcodeMap[Path.GetFileName(cel.Key)];
                        if (!String.IsNullOrEmpty(plateBarcode) && plateQcMap.ContainsKey(plateBarcode))
                        {
                            plateQcMap[plateBarcode].SePassedDishQCInfo(cel.Key, cel.Value);
                        }
                    }
                }

                if (failedQCCallRateFiles != null)
                {
                    foreach (KeyValuePair<string, float> cel in failedQCCallRateFiles)
                    {
                        string plateBarcode = CelToBarcodeMap[Path.GetFileName(cel.Key)];
                        if (!String.IsNullOrEmpty(plateBarcode) && plateQcMap.ContainsKey(plateBarcode))
                        {
                            plateQcMap[plateBarcode].SetfailedCallRateInfo(cel.Key, cel.Value);
                        }
                    }
                }

                if (PassedCallRatefiles != null)
                {
                    foreach (KeyValuePair<string, float> cel in PassedCallRatefiles)
                    {
                        string plateBarcode = CelToBarcodeMap[Path.GetFileName(cel.Key)];
                        if (!String.IsNullOrEmpty(plateBarcode) && plateQcMap.ContainsKey(plateBarcode))
                        {
                            plateQcMap[plateBarcode].SetPassedCallRateInfo(cel.Key, cel.Value);
                        }
                    }
                }

                // Runs only after all four loops, since the averages depend on every sample's
                // result being recorded on its plate.
                if (plateQcMap.Count > 0)
                {
                    foreach (KeyValuePair<string, PlateQCInfo> plate in plateQcMap)
                    {
                        plateQcMap[plate.Key].CalculateAvgCallRateForPlate();
                        plateQcMap[plate.Key].CalculatepercentOKSamplesForPlate();
                    }
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in RunPlateQC StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in RunPlateQC " + ex.Message);
            }
        }

        /// <summary>
        /// Logs the female samples still in CurCelsList to the passing CN control log;
        /// IdentifyCNControlSamplesDMET calls it after dish QC, call rate and plate removals, so
        /// only samples that passed all three appear.
        /// </summary>
        public bool IdentifyPassCNControlSamplesCarrierScreening(IAnalysisResult analysisResultIn, IWorkflowInfo workflow)
        {
            try
            {
                HashSet<string> celList = new HashSet<string>();
                // Built from CurCelsList at the time of the call rather than from a parameter.
                CurCelsList.ForEach(c => celList.Add(Path.GetFileName(c)));

                IQCResultTextTableReader qcResultReader = Bootstrapper.Resolve<IQCResultTextTableReader>();
                qcResultReader.Initialize(analysisResultIn.GetStreamByName("QC\\Geno-qcResults.txt", FileMode.Open, FileAccess.Read));

                //Read(actually index) the records for all the samples listed in the editted celslist
                using (IIDFilterTableReader filterTableReader = Bootstrapper.Resolve<IIDFilterTableReader>())
                {
                    filterTableReader.Initialize(qcResultReader, celList);
                    ITableColumn qcColumn = filterTableReader.Columns.FirstOrDefault(c => c.Name.Equals("cn-probe-chrXY-ratio_sex"));
                    if (qcColumn != null)
                    {
                        List<SampleInfo> oldSampleInfos = WorkflowHelper.ReadSuitcaseSampleInfos(analysisResultIn);
                        List<SampleInfo> newSampleInfos = workflow.GetSampleInfos();

                        if (oldSampleInfos == null || newSampleInfos == null || newSampleInfos.Count <= 0 || oldSampleInfos.Count <= 0)
                            return false;                        
                        // The header is written before any row is read, so the log gets it even
                        // when no female sample passes.
                        JobOrderHelper.LogToFileCNcontrolSamplesPass("control_samples");
                        //Loop through the records indexed and apply the QC criteria
                        while (filterTableReader.MoveNext())
                        {
                            ITableRow row = filterTableReader.Current;
                            string exactCelId = row.ID;

                            int ind = CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                            if (ind != -1)
                            {
                                string metricval = filterTableReader.Current.ColumnValues[qcColumn.ColumnIndex].ToString();

                                int i = oldSampleInfos.FindIndex(x => Path.GetFileName(x.FileName).Equals(row.ID, StringComparison.OrdinalIgnoreCase));
                                //celList contains the cels in the editted cel list
                                if (!string.IsNullOrEmpty(metricval) && i != -1)
                                {
                                    // Upper-casing makes the female test ignore case; unlike the
                                    // all-samples log, the file name is logged here rather than
                                    // the row ID.
                                    if (metricval.ToUpper().Contains("FEMALE"))
                                    {                                        
                                        JobOrderHelper.LogToFileCNcontrolSamplesPass(Path.GetFileName(exactCelId));
                                    }
                                }
                            }
                        }
                    }
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile("Exception in IdentifyCNControlSamplesCarrierScreening StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in IdentifyCNControlSamplesCarrierScreening " + ex.Message);
                workflow.Message = "Error Identifying Pass CNControlSamples CarrierScreening Criteria.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds to missingQCInfoCelsList each full path in CurCelsList whose file name is absent
        /// from the given IDs, ignoring case and skipping paths already added; for example a.CEL
        /// and b.CEL with only a.CEL in the report adds b.CEL.
        /// </summary>
        protected void FindMissingQCInfoCelsList(List<string> oldCelsList)
        {
            foreach (string cel in CurCelsList)
            {
                if (oldCelsList.FindIndex(x => x.Equals(Path.GetFileName(cel), StringComparison.OrdinalIgnoreCase)) == -1)
                {
                    if (!missingQCInfoCelsList.Contains(cel))
                    {
                        missingQCInfoCelsList.Add(cel);
                    }
                }
            }
        }

        /// <summary>
        /// Computes each sample's call rate over the recommended probesets outside the sex
        /// chromosomes and writes it to QC\Sample_QCFilteredCR.txt with the plate barcode; it
        /// returns false when the recommended list is missing or empty and true once the file is
        /// written.
        /// </summary>
        public static bool calculateFilteredCR(IWorkflowInfo workflow, IAnalysisResult analysisResult, List<SampleInfo> sampleInfos)
        { 

            string recommendedPsFile = Path.Combine(workflow.OutputPath, "SNPolisher", "Recommended.ps");
            if (!File.Exists(recommendedPsFile))
                return false;

            // readRecommendedPsFile lower-cases the IDs, matching the lower-cased probeset IDs
            // compared below.
            List<string> polymorphicProbesets = readRecommendedPsFile(recommendedPsFile);

            if (polymorphicProbesets.Count() == 0)
                return false;
            //sort by the ordinal order 
            polymorphicProbesets.Sort();

            List<string> sexChromosomeProbesets = SpecialSNPReader.readProbeSetsOnSexChromosomes(Path.Combine(workflow.LibraryPath, workflow.ChipType + ".specialSNPs"));
            sexChromosomeProbesets.Sort();

            using (BlobReader blobReader = new DataAccess.Blob.BlobReader(analysisResult, 40, false))
            {
                blobReader.Init();

                //For setting the callrate, count the number of Non No-calls in all of the polymorphic probesets
                int numberUsed = 0;
                // It is indexed by the sample order in the blob.
                int[] callsCount = new int[blobReader.SampleCount];

                //get SNV rows
                var probsetRedr = blobReader.GetProbesetRowReader();

                while (probsetRedr.MoveNext())
                {
                    string _curPrb = probsetRedr.Current.ID.ToLower();
                    //If the current probe is on the sex chromosome, don't process
                    if (sexChromosomeProbesets.BinarySearch(_curPrb) >= 0)
                        continue;

                    if (polymorphicProbesets.BinarySearch(_curPrb) < 0)
                        continue;

                    for (int sampInd = 0; sampInd < probsetRedr.Current.Samples.Length; sampInd++)
                    {
                        //If it's not a NoCall, add to counter, else do nothing
                        if (probsetRedr.Current.Samples[sampInd].CallByte >= 0)
                        {
                            callsCount[sampInd]++; 
                        }
                    }
                    // Only probesets that reach this line add to the denominator shared by all
                    // samples.
                    numberUsed++;
                }

                double[] result = new double[blobReader.SampleCount];
                for (int resInd = 0; resInd < callsCount.Length; resInd++)
                {
                    // For example 200 usable probesets and 190 calls for a sample give 95; with no
                    // usable probesets every sample gets 0.
                    result[resInd] = numberUsed > 0 ? ((Convert.ToDouble(callsCount[resInd])) * 100) / numberUsed : 0;
                }

                Dictionary<string, string> _celsBarcodesMap = new Dictionary<string, string>();
                // File name to plate barcode; a later entry with the same file name replaces an
                // earlier one.
                foreach (var ele in sampleInfos)
                {
                    _celsBarcodesMap[ele.FileName] = ele.PlateBarcode;
                }
                

                using ( TextWriter textWriter = new StreamWriter(new FileStream(Path.Combine(workflow.OutputPath, "QC\\Sample_QCFilteredCR.txt"), FileMode.Create)))
                {
                    textWriter.WriteLine("cel_files\tplate_barcode\tfiltered_call_rate");
                    for (int i = 0; i < blobReader.SampleCount; i++)
                    {
                        textWriter.Write(blobReader.SampleIDs[i]);                        
                        textWriter.Write('\t');
                        // The blob sample ID is used as the key, so an ID missing from sampleInfos
                        // throws KeyNotFoundException, which is not caught in this method.
                        textWriter.Write(_celsBarcodesMap[blobReader.SampleIDs[i]]);
                        textWriter.Write('\t');
                        // Rounded to 3 decimals and written with exactly three, for example
                        // 95.12345 becomes 95.123.
                        textWriter.WriteLine(Utils.RoundDouble(result[i], 3).ToString("F3"));
                    }
                }
            }

            return true; // successful
        }
        /// <summary>
        /// Returns the lower-cased probeset IDs after the header, skipping blank lines; if the
        /// first line is not probeset_id in any case, the list comes back empty and
        /// calculateFilteredCR returns false.
        /// </summary>
        static List<string> readRecommendedPsFile(string recommendedPsFile)
        {
            List<string> retVal = new List<string>();

            using (StreamReader streamReader = new StreamReader(recommendedPsFile))
            {
                // Ignore the header
                string line = streamReader.ReadLine();

                if (line != null && line.ToLower() == "probeset_id")
                {
                    while (!streamReader.EndOfStream)
                    {
                        line = streamReader.ReadLine();
                        if (!String.IsNullOrEmpty(line))
                            retVal.Add(line.ToLower());                        
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Writes an input file for the QC collector executable with the output folder, the
        /// collector config next to this assembly and the JSON output path, runs it, and returns
        /// true only on Success; an exception puts its message in workflow.Message and returns
        /// false.
        /// </summary>
        public static bool RunQcCollector(IWorkflowInfo workflow)
        { 
            try
            {
                string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                //Prepare JobOrder File
                string jobOrderFileName = Path.Combine(workflow.OutputPath, @"Temp\QcCollector.APT2Input");

                string qccollectorExe = Path.Combine(executingDir, Properties.Resources.QcCollectorExe);

                // AddParam appends name and value pairs that CreateInputXmlFile turns into the
                // collector's input file.
                List<KeyValuePair<string, string>> inputParamList = new List<KeyValuePair<string, string>>();
                inputParamList.AddParam("data-dir", workflow.OutputPath);
                inputParamList.AddParam("config-file", Path.Combine(executingDir, "axas-qc-collector-config.xml"));
                inputParamList.AddParam("json-output-file", Path.Combine(workflow.OutputPath, @"QC\collector-qc-file.json"));

                string analysisLogFile = Path.Combine(workflow.OutputPath, @"Logs\QcCollector.log");

                if (JobOrderHelper.CreateInputXmlFile(workflow, jobOrderFileName, inputParamList, qccollectorExe))
                {
                    ExecuteAPT2Analysis analysis = new ExecuteAPT2Analysis();

                    workflow.Message = "Calling QC Collector ...... ";

                    // On failure workflow.Message is logged, and the run log is written to
                    // Logs\QcCollector.log.
                    if (analysis.RunAnalysis(workflow, jobOrderFileName, analysisLogFile, null) == ExecutionStatus.Success)
                    {
                        return true;
                    }
                    else
                    {
                        JobOrderHelper.LogToFile(workflow.Message);
                        return false;
                    }
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                workflow.Message = ex.Message ;
                JobOrderHelper.LogToFile("Exception in RunQcCollector StackTrace " + ex.StackTrace);
                JobOrderHelper.LogToFile("Exception in RunQcCollector  " + ex.Message);
                return false;
            }
        }
    }
}
