/*
 * Runs one analysis job described by an IWorkflowInfo and reports whether it finished. RunWorkflow
 * chooses between a path that starts from an existing suitcase result and a path that imports CEL
 * files directly, turns any exception into a false result with the workflow message set, and
 * afterwards cleans the temp folder and runs post-analysis handling. Most routines create an
 * analysis result container, record the workflow info in it, and either call an
 * AutomatedQCWorkflow worker directly or build a Chain of steps that share one context and run in
 * the order they were added. Later public methods rerun OTV calling, PS supplemental
 * classification or SNP QC on an existing result and write updated threshold settings back into
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_Library;
using Zensaro.AnalysisInterop;
using AGATHA.Pipeline;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.FinalPSClassification;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.PlateNormalizeSummarySignals;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.RegenotypePlateNormSignals;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.SNPPolishRegnotypedProbesets;
using AxiomAPTAnalysisBL.AnalysisWorkflows.AutomatedQc.AdvancedPlateNormalization.UpdateGenotypeResults;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamples;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckNumberOfPlateAndScans;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FixedRegionAnalysis;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.FullRefCreation;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.Initialization;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.RefCheckStep;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SignatureSnpGenotyping;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.TempRefAndMAPD;
using DataAccess;
using DataAccess.Services;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    /// <summary>
    /// This class is the single access point for all the Axiom Analysis workflows.
    /// </summary>
    /// <remarks>
    /// In order to minimize the changes in the client code, this class has been kept as it is and 
    /// references to obsolete steps of the original workflow have been removed.
    /// </remarks>
    internal class AxiomAPTAnalysis : AbstractAnalysisWorkflow 
    {
        /// <summary>
        /// Passed only into the contexts of the chain-based workflows below; this class does not
        /// log through it itself.
        /// </summary>
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Like the logging service, handed to every context created for the automated QC and
        /// copy-number reference chains.
        /// </summary>
        private readonly IConfigurationService _configurationService;

        // Ensure it is not possible to instantiate the class from outside DataObj dll.
        internal AxiomAPTAnalysis(IWorkflowInfo workflow, ILoggingService loggingService, IConfigurationService configurationService)
        {
            _loggingService = loggingService;
            _configurationService = configurationService;
            // Inherited field that every method below reads run settings, status, progress and
            // messages from, so it must be set before any Run method is called.
            _workflow = workflow;
        }

        /// <summary>
        /// Method from toplevel to start running workflow
        /// </summary>
        /// <returns></returns>
        public override bool RunWorkflow()
        {
            bool completed = false;

            // Any exception from either path is caught here, so the cleanup and post-analysis
            // calls after the block still run and the caller receives false instead of an
            // exception.
            try
            {
                //Determine if working with a suitecase file or directly with cel files
                completed = _workflow.IsSuitCase ? RunWorkflowUsingSuitcase() : RunWorkflowUsingImportCels();
            }
            catch (Exception e)
            {
                // The exception text becomes the user-visible workflow message and replaces any
                // message a step set earlier.
                _workflow.Message =  e.Message;
                JobOrderHelper.LogToFile("Exception in RunWorkflow " + e.Message);
                JobOrderHelper.LogToFile("Exception in RunWorkflow StackTrace " + e.StackTrace);
                completed = false;
            }

            // Abort cleanup runs only when a cancel was requested and the run did not complete; a
            // run that completed despite a late cancel keeps its output. The warning is cleared
            // first so an aborted run reports no leftover warning.
            if (_workflow.IsCancelling && !completed)
            {
                _workflow.WorkflowWarning = string.Empty;
                JobOrderHelper.AbortCleanup(_workflow);
            }

            // Reached on success, failure and cancellation alike, so the temp folder is cleared
            // and post-analysis is told the outcome in every case.
            JobOrderHelper.CleanupAptTempFolder(_workflow.OutputPath);
            JobOrderHelper.PostAnalysis(_workflow, completed);

            return completed;
        }

        /// <summary>
        /// Routes by workflow mode, and the first match wins. With workflow keys, six name checks
        /// and four legacy types are tried; without keys only the four legacy types are recognised,
        /// so copy-number and best-practices modes are never reached. An unrecognised mode falls
        /// through to false without setting any message.
        /// </summary>
        public bool RunWorkflowUsingImportCels()
        {
            AddMessage("Started " + _workflow.WorkflowMode.DisplayName + ".....................");

            if (_workflow.WorkflowMode.HasWorkflowKeys)
            {
                // The first three name checks ignore case, for example "Copynumber_Ref_Creation"
                // matches; the three name checks further down use plain Equals and are
                // case-sensitive.
                if (_workflow.WorkflowMode.WorkflowName.Equals("copynumber_ref_creation", StringComparison.OrdinalIgnoreCase))
                {
                    return RunSimpleReferenceCreationWorkflow();
                }
                if (_workflow.WorkflowMode.WorkflowName.Equals("copy_number_discovery", StringComparison.OrdinalIgnoreCase))
                {
                    return RunCopynumberDiscovery();
                }
                if (_workflow.WorkflowMode.WorkflowName.Equals("copy_number_fixed", StringComparison.OrdinalIgnoreCase))
                {
                    return RunCopynumberFixedRegions();
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AutomatedQCWorkflow))
                {
                    return RunAutomatedQcWorkflowPipeline(_workflow);
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow))
                {
                    return RunSampleQcWorkflow();
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
                {
                    // Genotyping, SNP polisher and OTV caller outputs from an earlier run are
                    // deleted before the pipeline runs, so new results are not mixed with old
                    // files; true marks this as stand-alone genotyping.
                    CleanupOldGenotypingOnwardsDataFromFolder(_workflow);

                    return RunSummaryGenotypeWorkflowPipeline(_workflow, true);
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SummaryAndGenotypingWorkflow))
                {
                    return RunSummary_onlyGenotypingWorkflow();
                }
                // Exact, case-sensitive match, unlike the copy-number checks above;
                // "Initial_copynumber_ref_creation" would not match and would end in false.
                if (_workflow.WorkflowMode.WorkflowName.Equals("initial_copynumber_ref_creation"))
                {
                    return RunInitialCopynumberRefCreation(_workflow);
                }
                if (_workflow.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation"))
                {
                    return RunBestPracticesCopynumberRefCreationStep1(_workflow);
                }
                if (_workflow.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation_step2"))
                {
                    return RunBestPracticesCopynumberRefCreationStep2(_workflow);
                }
            }
            else
            {
                // Same legacy routing as the keyed branch, repeated here because modes without
                // workflow keys skip all of the name checks.
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AutomatedQCWorkflow))
                {
                    return RunAutomatedQcWorkflowPipeline(_workflow);
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow))
                {
                    return RunSampleQcWorkflow();
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
                {
                    CleanupOldGenotypingOnwardsDataFromFolder(_workflow);

                    return RunSummaryGenotypeWorkflowPipeline(_workflow, true);
                }
                if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SummaryAndGenotypingWorkflow))
                {
                    return RunSummary_onlyGenotypingWorkflow();
                }
            }
            // Only reached when no branch matched the mode.
            return false;
        }

        /// <summary>
        /// Has three outcomes. Automated QC and sample QC clean earlier outputs and then dispatch
        /// as a CEL import. Summary plus genotyping refuses to run over existing genotyping files.
        /// Genotyping may re-apply dish QC and call-rate QC from the stored suitcase and, if either
        /// changed, reruns genotyping here directly; otherwise it also dispatches as a CEL import.
        /// </summary>
        public bool RunWorkflowUsingSuitcase()
        {
            bool completed;
            // Fetched once and handed to each QC re-application call, so all three work on the
            // same CEL file list.
            List<string> celFilesToUse = _workflow.GetCelFileList();
            // Kept separate from SuitcaseFilePath because the two are compared later: equal paths
            // mean genotyping writes into the same suitcase, different paths mean a save-as into a
            // new one.
            string workingInputSuitcaseFilePath = _workflow.InputSuitcaseFilePath;

            // One worker serves both the QC re-application calls and the later RunGenotyping call
            // on the rerun path.
            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
            bool reRunGenotyping;

            if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AutomatedQCWorkflow)
                || (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow)))
            {
                // For a new QC run, the stored configuration file is removed together with earlier
                // sample QC files and genotyping-onward outputs before the batch is locked and
                // dispatched.
                string configFileName = Path.Combine(_workflow.OutputPath, @"AxiomAnalysisSuiteData\Configuration.xml");
                if (File.Exists(configFileName))
                {
                    Utils.TryDeleteFile(configFileName);
                }
                // Deletes, under OutputPath, the files named in the AbortCleanupSampleQCFiles
                // setting.
                JobOrderHelper.RemoveFilesByGivenCsvFileNames(_workflow.OutputPath, Properties.Settings.Default.AbortCleanupSampleQCFiles);

                CleanupOldGenotypingOnwardsDataFromFolder(_workflow);

                // If starting an Automated QC analysis, no need to check for reapplying the per Dish qc threshold.
                // just run it as before.

                // Claim control of the batch (prevents any other NARNIA instance from corrupting the file).
                IntPtr localSuitcaseHandle;
                // The batch lock is taken on the output suitcase path before the dispatcher starts
                // the QC pipeline.
                GlobalConfiguration.LockBatch(_workflow.SuitcaseFilePath, out localSuitcaseHandle);

                return RunWorkflowUsingImportCels();
            }
            else
            {
                // Attempt to load the suitcase before proceeding.
                reRunGenotyping = false;
                // The input suitcase is opened only to read stored results for the checks below;
                // writing happens through a second open or a newly created result.
                using (IAnalysisResult suitcaseResult = AnalysisResult.Open(workingInputSuitcaseFilePath, null, true, true))
                {
                    // Summary plus genotyping is not allowed to overwrite results: finding any one
                    // of the four existing genotype, summary or report files stops the run.
                    if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SummaryAndGenotypingWorkflow))
                    {
                        // The genotype files are looked for in the AxiomAnalysisSuiteData folder,
                        // and the summary and report files directly under OutputPath.
                        if (File.Exists(Path.Combine(_workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin")) ||
                            File.Exists(Path.Combine(_workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.index.txt")) ||
                            File.Exists(Path.Combine(_workflow.OutputPath, Path.GetFileName(@"AxiomGT1.summary.txt"))) ||
                            File.Exists(Path.Combine(_workflow.OutputPath, Path.GetFileName(@"AxiomGT1.report.txt"))))
                        {
                            // Returns false with this message; RunWorkflow then runs post-analysis
                            // with completed set to false, and no abort cleanup runs unless a
                            // cancel was also requested.
                            _workflow.Message = "You're about to update the existing genotyping results data. Please run an analysis using a different batch name.";
                            return false;
                        }

                        // The Per Dish Qc threshold does not need to be applied when stand-alone summary + genotyping is invoked.
                        suitcaseResult.Dispose();
                        // The dispatcher routes this mode to RunSummary_onlyGenotypingWorkflow.
                        return RunWorkflowUsingImportCels();
                    }

                    // else its not a Axiom AMP QC run and assume its a genotyping only run... so lets
                    // check if the AMP QC threshold needs to be applied and rerun the AMP QC.

                    if (_workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
                    {
                        // Claim control of the batch (prevents any other NARNIA instance from corrupting the file).
                        IntPtr suitcaseHandle;
                        // For the genotyping check this lock is taken on the input suitcase path,
                        // while the other branches lock SuitcaseFilePath.
                        GlobalConfiguration.LockBatch(_workflow.InputSuitcaseFilePath, out suitcaseHandle);

                        // The order is kept: dish QC is re-applied first, gender info is read
                        // next, and the call-rate check then receives whether dish QC was
                        // re-applied.
                        bool reDishQC = worker.ReapplyDishQCIfRequired(_workflow, suitcaseResult, celFilesToUse);
                        worker.ReadGenderInfoSuitcase(_workflow, suitcaseResult, celFilesToUse);
                        bool reCallRate = worker.ReapplyCallRateQCIfRequired(_workflow, suitcaseResult, celFilesToUse, reDishQC);
                        // Either re-application is enough to rerun genotyping; for example,
                        // reDishQC false and reCallRate true still sets reRunGenotyping.
                        if (reDishQC || reCallRate) { reRunGenotyping = true; }
                    }
                    suitcaseResult.Dispose();
                }

                //Another instance of the suitcase will be opened for writing results to
                if (reRunGenotyping)
                {
                    string message;
                    // Case-insensitive path comparison, so paths differing only in letter case
                    // count as the same suitcase and genotyping is written into it instead of a
                    // copy.
                    if (string.Compare(_workflow.SuitcaseFilePath, workingInputSuitcaseFilePath, true) == 0)
                    {
                        using (IAnalysisResult analysisResult = AnalysisResult.Open(_workflow.SuitcaseFilePath, null, true, true))
                        {
                            // The mode is set on the result before the cleanup and workflow-info
                            // steps that follow.
                            analysisResult.WorkflowMode = _workflow.WorkflowMode;

                            //Do not move this, it should happen before we assign thresholds below, since instantiation erases threshold settings on GenotypingWorkflow objects
                            CleanupOldGenotypingOnwardsDataFromFolder(_workflow);
                            AddWorkflowInfoToSuitcase(_workflow, analysisResult);

                            IntPtr localSuitcaseHandle;
                            GlobalConfiguration.LockBatch(_workflow.SuitcaseFilePath, out localSuitcaseHandle);

                            // Called with false for stand-alone, and this in-place branch does not
                            // call worker.Init, unlike the save-as branch below.
                            completed = worker.RunGenotyping(analysisResult, _workflow, false, out message);
                            if (completed)
                            {
                                // Optimize runs only after successful genotyping; a failed run
                                // leaves the result unoptimized.
                                analysisResult.Optimize();
                            }
                        }
                    }
                    else // save as operation
                    {
                        // Save-as: a new result is created from the workflow, and the three QC
                        // files genotyping needs are copied into it from the input suitcase before
                        // genotyping starts.
                        using (IAnalysisResult newSuitecaseResult = AnalysisResult.Create(_workflow))
                        {
                            newSuitecaseResult.WorkflowMode = _workflow.WorkflowMode;

                            using (IAnalysisResult oldResult = AnalysisResult.Open(workingInputSuitcaseFilePath, null, true, true))
                            {
                                //Copy required files from selected Suitecase to new Suitecase
                                CopyFilesFromSuitcase(oldResult, newSuitecaseResult, @"QC\Geno-qcResults.txt");
                                // File.Copy is called without overwrite, so an existing target or
                                // a missing source throws, and that exception reaches
                                // RunWorkflow's catch.
                                CopyFilesFromSuitcase(oldResult, newSuitecaseResult, @"QC\sample_QC_cel_files.txt");
                                CopyFilesFromSuitcase(oldResult, newSuitecaseResult, @"QC\GenotypingQC.report.txt");
                            }

                            // Init runs before the workflow info is written into the new suitcase,
                            // the same order RunGenotypingWorkflow_Internal uses for stand-alone
                            // runs.
                            worker.Init(_workflow);

                            AddWorkflowInfoToSuitcase(_workflow, newSuitecaseResult);

                            IntPtr localSuitcaseHandle;
                            GlobalConfiguration.LockBatch(_workflow.SuitcaseFilePath, out localSuitcaseHandle);

                            // Genotyping reads the copied QC files from the new suitcase rather
                            // than the input one.
                            completed = worker.RunGenotyping(newSuitecaseResult, _workflow, false, out message);
                            if (completed)
                            {
                                //make sure we save the new suitcase
                                newSuitecaseResult.Optimize();
                            }

                        }

                    }
                    // If cancelled, abort and clean up!
                    if ((_workflow.IsCancelling) || (!completed))
                    {
                        // On cancel or failure the genotyping and SNP polisher files are removed;
                        // cleanup errors are swallowed so the message that explains the failure
                        // stays visible.
                        try
                        {
                            JobOrderHelper.AbortCleanupGenotypingAndSnPolisherFiles(_workflow.OutputPath);
                        }
                        catch (Exception)
                        {
                            //Swallow clean up error so users can see orginal exception
                        }
                    }
                    
                    // RunWorkflow receives this value and runs its own abort cleanup when the run
                    // was also cancelled.
                    return completed;
                }
                else
                {
                    // Claim control of the batch (prevents any other NARNIA instance from corrupting the file).
                    IntPtr suitcaseHandle;
                    // Neither QC threshold needs re-applying, so the output batch is locked and
                    // the dispatcher runs the normal genotyping pipeline, which also clears old
                    // genotyping outputs first.
                    GlobalConfiguration.LockBatch(_workflow.SuitcaseFilePath, out suitcaseHandle);

                    return RunWorkflowUsingImportCels();
                }
            }
        }

        /// <summary>
        /// Aggregates the required file deletion routines for initial windows
        /// </summary>
        /// <param name="workflow"></param>
        private static void CleanupOldGenotypingOnwardsDataFromFolder(IWorkflowInfo workflow)
        {
            // Deletes three groups under OutputPath in this order: files listed in
            // AbortCleanupGenotypingFiles, then SNP polisher and supplemental files, then files
            // listed in AbortCleanupOTVCallerFiles.
            JobOrderHelper.RemoveFilesByGivenCsvFileNames(
                workflow.OutputPath,
                Properties.Settings.Default.AbortCleanupGenotypingFiles);
            JobOrderHelper.AbortCleanupSnPolisherAndSuppFiles(workflow.OutputPath);
            JobOrderHelper.RemoveFilesByGivenCsvFileNames(
                workflow.OutputPath,
                Properties.Settings.Default.AbortCleanupOTVCallerFiles);
        }

        /// <summary>
        /// Utility function to copy relevant files from old Suitecase directory to new Suitecase directory
        /// </summary>
        /// <param name="oldSuitcase"></param>
        /// <param name="newSuitcase"></param>
        /// <param name="fileName"></param>
        private static void CopyFilesFromSuitcase(IAnalysisResult oldSuitcase, IAnalysisResult newSuitcase, string fileName)
        {
            // The same relative path, which may include a subfolder such as QC, is used on both
            // sides; File.Copy throws if that subfolder is missing in the new suitcase or the
            // target file already exists.
            File.Copy(Path.Combine(oldSuitcase.DirectoryPath, fileName), Path.Combine(newSuitcase.DirectoryPath, fileName));
        }

        /// <summary>
        /// Main method for Copynumber Discovery(standard) workflow
        /// </summary>
        /// <returns></returns>
        public bool RunCopynumberDiscovery()
        {
            bool completed;
            // Creates a new result, initializes the worker for discovery, records the workflow
            // info, then runs discovery; the worker's message is not used here.
            using (IAnalysisResult analysisResult = AnalysisResult.Create(_workflow))
            {
                analysisResult.WorkflowMode = _workflow.WorkflowMode;

                AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
                worker.InitCopynumberDiscovery(_workflow);

                AddWorkflowInfoToSuitcase(_workflow, analysisResult);

                string message;
                // The four progress and message members are passed as delegates, so the worker
                // reports through this workflow's message and progress handling.
                completed = worker.RunCopynumberDiscovery(analysisResult, _workflow, out message, AddMessage, SetProgressCount, StepProgress, TerminateProgress);

                if (completed)
                {
                    // Only a completed run is optimized; a failed one is disposed as it stands.
                    analysisResult.Optimize();
                }   
            }

            return completed;
        }

        /// <summary>
        /// Main method for Copynumber FixedRegions(standard) workflow
        /// </summary>
        /// <returns></returns>
        public bool RunCopynumberFixedRegions()
        {
            bool completed;
            // Same sequence as copy-number discovery, with fixed-region initialization and
            // execution on the worker.
            using (IAnalysisResult analysisResult = AnalysisResult.Create(_workflow))
            {
                analysisResult.WorkflowMode = _workflow.WorkflowMode;

                AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
                worker.InitCopynumberFixedRegions(_workflow);

                AddWorkflowInfoToSuitcase(_workflow, analysisResult);

                string message;
                completed = worker.RunCopynumberFixedRegions(analysisResult, _workflow, out message, AddMessage, SetProgressCount, StepProgress, TerminateProgress);

                if (completed)
                {
                    analysisResult.Optimize();
                }
            }

            return completed;
        }

        public bool RunCopynumberBestPracticesWorkflow()
        {
            // Workflow-Etest_BP3_MouseAncestry
            // Calling workflow will set the Best practice override flags to true,
            // which will tell APT not to require min sample number to be met
            // to generate region report.
            RunSampleQcWorkflow();
            return true;
        }

        public bool RunSimpleReferenceCreationWorkflow()
        {
            // The output folder is created before AnalysisResult.Create, which is given the same
            // workflow.
            if (!Directory.Exists(_workflow.OutputPath))
            {
                Directory.CreateDirectory(_workflow.OutputPath);
            }

            bool completed;
            using (IAnalysisResult analysisResult = AnalysisResult.Create(_workflow))
            {
                analysisResult.WorkflowMode = _workflow.WorkflowMode;

                AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
                worker.InitSimpleRefCreation(_workflow);

                AddWorkflowInfoToSuitcase(_workflow, analysisResult);

                // RunSimpleReferenceCreation assigns refOutput through its out parameter to the
                // file it produced, replacing this starting value.
                string refOutput = _workflow.OutputPath;

                completed = worker.RunSimpleReferenceCreation(analysisResult, _workflow, out refOutput);

                // The library is touched only when the run completed, the produced file exists,
                // and the library has no file of the same name, so an existing library reference
                // is not replaced.
                if (completed && File.Exists(refOutput))
                {
                    if (!File.Exists(Path.Combine(_workflow.LibraryPath, Path.GetFileName(refOutput))))
                    {
                        File.Copy(refOutput, _workflow.LibraryPath);
                    }
                }
            }

            return completed;
        }

        /// <summary>
        /// Used as the body of the AutomatedQC chain step: it sets the mode, initializes the
        /// worker, records workflow info and returns the worker's result, while its message is not
        /// used.
        /// </summary>
        private bool RunAutomatedQcWorkflow_Internal(IWorkflowInfo workflow, IAnalysisResult analysisResult)
        { 
            analysisResult.WorkflowMode = workflow.WorkflowMode;

            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
            worker.Init(workflow);
            AddWorkflowInfoToSuitcase(workflow, analysisResult);

            string message;
            return worker.RunAutomatedQC(analysisResult, workflow, out message, AddMessage, SetProgressCount, StepProgress, TerminateProgress);
        }

        /// <summary>
        /// This step Collects the Quality controls
        /// </summary>
        private bool RunQcCollectorStep(IWorkflowInfo workflow)
        {
            // The collector's boolean result is its own; callers below decide whether it may
            // change the workflow status and message.
            return AnalysisWorkflow.RunQcCollector(workflow);
        }

        /// <summary>
        /// Main method for AutomatedQC(standard) workflow
        /// </summary>
        /// <returns></returns>
        public bool RunAutomatedQcWorkflowPipeline(IWorkflowInfo workflow)
        {
            // CEL-import runs clear leftovers from an earlier run here; suitcase runs already
            // removed their outputs in RunWorkflowUsingSuitcase before reaching this point.
            if (!workflow.IsSuitCase)
            {
                JobOrderHelper.AbortCleanup(workflow);
            }

            using (var analysisResult = AnalysisResult.Create(workflow))
            {
                // The context carries the workflow, the new result and both services, and every
                // handler in the chain receives this same object.
                IAutomatedQcContext context = new AutomatedQcContext(
                    workflow,
                    analysisResult,
                    _loggingService,
                    _configurationService);

                // Handlers run in the order they are added below; the finalizer added last is
                // meant to run even when an earlier step fails.
                Chain<IAutomatedQcContext> automatedQcWorkflow = new Chain<IAutomatedQcContext>();

                var initializationStep = new AutomatedQcInitializationAction();
                automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(initializationStep));

                // Share of total progress given to the standard QC step; for example, automated_qc
                // with plate normalization on a workflow that is not carrier screening or DMET
                // gets 0.9.
                double standardFraction = GetStandardWorkflowFraction(context);
                var runAutomatedQcWorkflow = new ForwardToDelegateFunc(
                    "AutomatedQC", 
                    standardFraction,
                    a=>
                    {
                        // The worker runs with the progress multiplier mode set to the standard
                        // fraction; after the reset, Progress is pinned to exactly that fraction
                        // so the plate-normalization steps start from a known value.
                        a.Workflow.SetProgressMultiplierMode(standardFraction);
                        bool result = RunAutomatedQcWorkflow_Internal(a.Workflow, a.AnalysisResult);
                        a.Workflow.ResetProgressMultiplierMode();
                        a.Workflow.Progress = standardFraction;

                        return result;
                    });
                automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(runAutomatedQcWorkflow));

                if (context.IsPlateNorm)
                {
                    // What is left after the standard step and the 0.01 reserved for the finish
                    // step; for example 1 - 0.9 - 0.01 = 0.09 is split among the
                    // plate-normalization steps.
                    double remainingProgress = 1 - standardFraction - 0.01;
                    AddAPNSteps(automatedQcWorkflow, workflow, analysisResult, remainingProgress);
                }

                // Constructed with the 0.01 share subtracted above when plate normalization is on.
                var finishStep = new AutomatedQCFinishStep(workflow, 0.01, true);
                automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(finishStep));

                var collectQCStep = new ForwardToDelegateFunc(
                    "QCCollector",
                    0,
                    a =>
                        {
                            // Status and message are captured before the collector runs; if an
                            // earlier step had already failed, both are restored afterwards so the
                            // collector's own outcome does not replace the failure. When the
                            // status was Ok, whatever the collector sets stays.
                            WorkflowStatus currentStatus = context.Workflow.Status;
                            string currentMessage = a.Workflow.Message;

                            bool toReturn = RunQcCollectorStep(a.Workflow);

                            if (currentStatus != WorkflowStatus.Ok)
                            {
                                context.Workflow.Status = currentStatus;
                                a.Workflow.Message = currentMessage;
                            }
                            return toReturn;
                        });

                ////QCCollector needs to be a finalizer so that it is executed regardless of the fact that
                ////any other steps failed
                automatedQcWorkflow.AddFinalizer(new AutomatedQcRequestHandler(collectQCStep));

                // After the chain, Progress is set to 1 whatever the outcome and the result info
                // is saved; success is read only from the workflow status.
                automatedQcWorkflow.Execute(context);
                workflow.Progress = 1;
                analysisResult.SaveInfo();
                return context.Workflow.Status == WorkflowStatus.Ok;
            }  
        }

        /// <summary>
        /// Without plate normalization the standard step owns all progress (1). With it:
        /// automated_qc gives 0.9, or 0.93 for carrier screening or DMET; probeset_genotyping gives
        /// 0.85, or 0.93 for carrier screening or DMET; any other name gives 0.85. Names are
        /// compared with ==, so case matters.
        /// </summary>
        private static double GetStandardWorkflowFraction(IAutomatedQcContext context)
        {
            // If plate normalization is not selected just return 1, nothing to do here
            if (!context.IsPlateNorm)
            {
                return 1;
            }

            bool isCarrierScreeningOrDmet = WorkflowHelper.IsItCarrierScreeningOrDmetWorkflow(context.Workflow.AnalysisCategory);
            if (context.Workflow.WorkflowMode.WorkflowName == "automated_qc")
            {
                if (!isCarrierScreeningOrDmet)
                {
                    return 0.9;
                }
                return 0.93;
            }
            
            if (context.Workflow.WorkflowMode.WorkflowName == "probeset_genotyping")
            {
                if (!isCarrierScreeningOrDmet)
                {
                    return 0.85;
                }
                return 0.93;
            }

            return 0.85;
        }

        private void AddAPNSteps(
            Chain<IAutomatedQcContext> automatedQcWorkflow,
            IWorkflowInfo workflow,
            IAnalysisResult analysisResult,
            double remainingProgress)
        {
            // The five weighted steps get 0.1, 0.1, 0.2, 0.4 and 0.2 of the remaining progress,
            // which sum to 1.0; with 0.09 remaining that is 0.009, 0.009, 0.018, 0.036 and 0.018.
            // The temp-file removal step is added last and takes no share.
            var plateNormalizeSummarySignalsStep = new PlateNormSummarySignalsAction(workflow, 0.1 * remainingProgress);
            automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(plateNormalizeSummarySignalsStep));

            var regenotypePlateNormSignalsStep = new RegenotypePlateNormSignalsAction(workflow, 0.1 * remainingProgress);
            automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(regenotypePlateNormSignalsStep));

            var snpPolishRegenotypedProbesetsStep = new SNPPolishRegenotypedProbesetsAction(workflow, 0.2 * remainingProgress);
            automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(snpPolishRegenotypedProbesetsStep));

            var updateGenotypeResultsStep = new UpdateGenotypeResultsAction(workflow, 0.4 * remainingProgress);
            automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(updateGenotypeResultsStep));

            var finalPSClassificationStep = new FinalPSClassificationAction(workflow, 0.2 * remainingProgress);
            automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(finalPSClassificationStep));

            var removeTempFilesStep = new RemoveTempFilesAction();
            automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(removeTempFilesStep));
        }

        public bool RunSummary_onlyGenotypingWorkflow()
        {
            // Calls the worker directly with stand-alone set to true, without creating a result or
            // calling Init here; the worker's message is not used.
            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
            string message;
            return worker.RunSummary_onlyGenotypingWorkflow(_workflow, true, out message);
        }

        private bool RunInitialCopynumberRefCreation(IWorkflowInfo workflow)
        {
            // Builds an eleven-step chain. Initialization, signature SNP genotyping and the
            // plate-and-scan count check come first, then sample and plate identification and QC,
            // the minimum-sample check, the temporary reference, the per-region check, full
            // reference creation, the reference check and the finish step.
            using (var analysisResult = AnalysisResult.Create(workflow))
            {
                ICopynumberRefCreationContext context = new InitialCopynumberRefCreationContext(
                    workflow,
                    analysisResult,
                    _loggingService,
                    _configurationService);

                Chain<ICopynumberRefCreationContext> copynumberRefCreation = new Chain<ICopynumberRefCreationContext>();

                var initializationStep = new InitializationAction();
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(initializationStep));

                var signatureSnpGenotypingStep = new SignatureSnpGenotypingAction(workflow, 0.025);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(signatureSnpGenotypingStep));

                var checkNumberPlateAndScansStep = new CheckNumberOfPlateAndScansAction();
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(checkNumberPlateAndScansStep));

                var sampleAndPlateIdentificationStep = new SampleAndPlateIdentificationStep(workflow, 0.005);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(sampleAndPlateIdentificationStep));

                // Progress for this step is given as a tuple of four values instead of a single
                // share; only the explicit shares 0.025, 0.005, 0.33 and 0.44 are single numbers
                // in this chain.
                var sampleAndPlateQcInitialStep = new SampleAndPlateQCStep(workflow, 0, Tuple.Create(0.020, 0.0, 0.06, 0.0));
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(sampleAndPlateQcInitialStep));

                var checkMinimumNumberOfSamplesStep = new CheckMinimumNumberOfSamplesAction();
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(checkMinimumNumberOfSamplesStep));

                var tempRefAndMapdStep = new TempRefStep(workflow, 0.33);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(tempRefAndMapdStep));

                var checkMinimumNumberOfSamplesPerRegionStep = new CheckMinimumNumberOfSamplesPerRegionAction();
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(checkMinimumNumberOfSamplesPerRegionStep));

                var fullRefCreationStep = new FixRegionWaveCorrectionRef(workflow, 0.44);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(fullRefCreationStep));

                // All params are ranges
                var refCheckStep = new RefCheckStep(workflow, 0,Tuple.Create(0.070, 0.040, 0.010));
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(refCheckStep));

                var finishStep = new FinishStep(workflow, 0);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(finishStep));

                copynumberRefCreation.Execute(context);
                // The reference name is recorded only on success, while progress is set to 1 and
                // the info is saved whatever the outcome.
                if (context.Workflow.Status == WorkflowStatus.Ok)
                {
                    analysisResult.ReferenceName = workflow.ReferenceName;
                }
                // Sets progress on the _workflow field instead of the parameter; the dispatcher
                // passes _workflow here, so both refer to the same object.
                _workflow.Progress = 1;
                analysisResult.SaveInfo();
                return context.Workflow.Status == WorkflowStatus.Ok;
            }
        }

        private bool RunBestPracticesCopynumberRefCreationStep1(IWorkflowInfo workflow)
        {
            // First best-practices stage, a seven-step chain: initialization, signature SNP
            // genotyping with a 0.1 share, sample and plate identification and QC, the
            // minimum-sample check, fixed-region analysis and the finish step. Unlike the initial
            // reference chain it builds no temporary or full reference.
            using (var analysisResult = AnalysisResult.Create(workflow))
            {
                ICopynumberRefCreationContext context = new BestPracticesCopynumberRefCreationContext(
                    workflow,
                    analysisResult,
                    _loggingService,
                    _configurationService);

                Chain<ICopynumberRefCreationContext> copynumberRefCreation = new Chain<ICopynumberRefCreationContext>();

                var initializationStep = new InitializationAction();
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(initializationStep));

                var signatureSnpGenotypingStep = new SignatureSnpGenotypingAction(workflow, 0.1);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(signatureSnpGenotypingStep));

                var sampleAndPlateIdentificationStep = new SampleAndPlateIdentificationStep(workflow, 0);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(sampleAndPlateIdentificationStep));

                // All params are ranges
                var sampleAndPlateQCStep = new SampleAndPlateQCStep(workflow, 0, Tuple.Create(0.100, 0.00, 0.250, 0.00));
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(sampleAndPlateQCStep));

                var checkMinNumOfSamples = new CheckMinimumNumberOfSamplesAction();
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(checkMinNumOfSamples));

                //Checking the output samples has to be greater to minimum nummber of sample in copy number reference.
                var fixedRegionAnalysisStep = new FixedRegionAnalysisStep(workflow, 0, Tuple.Create(0.310, 0.230, 0.010)); 
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(fixedRegionAnalysisStep));
                
                var finishStep = new FinishStep(workflow, 0);
                copynumberRefCreation.AddHandler(new CopynumberRefCreationRequestHandler(finishStep));

                // Same completion handling as the initial reference creation: reference name only
                // on success, then progress and save in every case.
                copynumberRefCreation.Execute(context);
                if (context.Workflow.Status == WorkflowStatus.Ok)
                {
                    analysisResult.ReferenceName = workflow.ReferenceName;
                }
                _workflow.Progress = 1;
                analysisResult.SaveInfo();
                return context.Workflow.Status == WorkflowStatus.Ok;
            }
        }

        private bool RunBestPracticesCopynumberRefCreationStep2(IWorkflowInfo workflow)
        {
            // Second best-practices stage, a six-step chain using the same context type as stage
            // one: its own initialization, an input-sample count check, the per-region check, full
            // reference creation with a 0.790 share, a stage-two fixed-region analysis and the
            // finish step.
            using (var analysisResult = AnalysisResult.Create(workflow))
            {
                ICopynumberRefCreationContext context = new BestPracticesCopynumberRefCreationContext(
                    workflow,
                    analysisResult,
                    _loggingService,
                    _configurationService);

                Chain<ICopynumberRefCreationContext> copynumberRefCreationStep2 = new Chain<ICopynumberRefCreationContext>();
                
                var initializationStep = new BestPracticesCopynumberRefStep2InitializationAction();
                copynumberRefCreationStep2.AddHandler(new CopynumberRefCreationRequestHandler(initializationStep));

                var checkNumOfInputSamples = new CheckMinimumNumberOfInputSamples(workflow, 0);
                copynumberRefCreationStep2.AddHandler(new CopynumberRefCreationRequestHandler(checkNumOfInputSamples));

                var checkMinimumNumberOfSamplesPerRegionStep = new CheckMinimumNumberOfSamplesPerRegionAction();
                copynumberRefCreationStep2.AddHandler(new CopynumberRefCreationRequestHandler(checkMinimumNumberOfSamplesPerRegionStep));

                var fullRefCreationStep = new FixRegionWaveCorrectionRef(workflow, 0.790);
                copynumberRefCreationStep2.AddHandler(new CopynumberRefCreationRequestHandler(fullRefCreationStep));
          
                var fixedRegionAnalysisStep = new FixedRegionAnalysisBPCNRefStep2(workflow, 0, Tuple.Create(0.2, 0.01));
                copynumberRefCreationStep2.AddHandler(new CopynumberRefCreationRequestHandler(fixedRegionAnalysisStep));

                var finishStep = new FinishStep(workflow, 0);
                copynumberRefCreationStep2.AddHandler(new CopynumberRefCreationRequestHandler(finishStep));

                // Completion handling matches stage one.
                copynumberRefCreationStep2.Execute(context);
                if (context.Workflow.Status == WorkflowStatus.Ok)
                {
                    analysisResult.ReferenceName = workflow.ReferenceName;
                }
                _workflow.Progress = 1;
                analysisResult.SaveInfo();
                return context.Workflow.Status == WorkflowStatus.Ok;
            }
        }

        /// <summary>
        /// By default summary + genotyping run script will run with running the Sample QC step.  
        /// </summary>
        /// <param name="analysisResult"></param>
        /// <param name="standAloneGenotyping"> a boolean that defines whether this is a stand-alone step or a piped genotyping step</param>
        private bool RunGenotypingWorkflow_Internal(IWorkflowInfo workflow, IAnalysisResult analysisResult, bool standAloneGenotyping)
        {  
            // Mode, initialization, workflow info and genotyping all read the _workflow field; the
            // worker is initialized only for stand-alone genotyping.
            analysisResult.WorkflowMode = _workflow.WorkflowMode;

            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();

            if (standAloneGenotyping)
            {
                worker.Init(_workflow); 
            }

            AddWorkflowInfoToSuitcase(_workflow, analysisResult);

            string message;
            // The stand-alone flag is passed through to RunGenotyping, and the message output is
            // not used.
            return worker.RunGenotyping(analysisResult, _workflow, standAloneGenotyping, out message);
        }

        /// <summary>
        /// Main method for Summary+genotyping workflow
        /// </summary>
        /// <returns></returns>
        public bool RunSummaryGenotypeWorkflowPipeline(IWorkflowInfo workflow, bool standAloneGenotyping)
        {
            // The output folder is created before the result is created in it.
            if (!Directory.Exists(workflow.OutputPath))
            {
                Directory.CreateDirectory(workflow.OutputPath);
            }

            using (var analysisResult = AnalysisResult.Create(workflow))
            {
                IAutomatedQcContext context = new AutomatedQcContext(
                    workflow,
                    analysisResult,
                    _loggingService,
                    _configurationService);

                Chain<IAutomatedQcContext> automatedQcWorkflow = new Chain<IAutomatedQcContext>();

                var initializationStep = new AutomatedQcInitializationAction();
                automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(initializationStep));

                // Same fraction table as the QC pipeline; for example probeset_genotyping on a
                // workflow that is not carrier screening or DMET gets 0.85.
                double standardFraction = GetStandardWorkflowFraction(context);
                var runAutomatedQcWorkflow = new ForwardToDelegateFunc(
                    "Genotyping",
                    standardFraction,
                    a =>
                    {
                        a.Workflow.SetProgressMultiplierMode(standardFraction);
                        bool result = RunGenotypingWorkflow_Internal(a.Workflow, a.AnalysisResult, standAloneGenotyping);
                        a.Workflow.ResetProgressMultiplierMode();
                        a.Workflow.Progress = standardFraction;

                        return result;
                    });
                automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(runAutomatedQcWorkflow));

                // With 0.85 for the standard step, 1 - 0.85 - 0.01 = 0.14 remains, split as 0.014,
                // 0.014, 0.028, 0.056 and 0.028 across the weighted plate-normalization steps.
                if (context.IsPlateNorm)
                {
                    double remainingProgress = 1 - standardFraction - 0.01;
                    AddAPNSteps(automatedQcWorkflow, workflow, analysisResult, remainingProgress);
                }

                // This pipeline ends with the finish step and adds no QC collector finalizer,
                // unlike the automated QC pipeline.
                var finishStep = new AutomatedQCFinishStep(workflow, 0.01, true);
                automatedQcWorkflow.AddHandler(new AutomatedQcRequestHandler(finishStep));
                
                // Success comes only from the workflow status after the chain; progress is set to
                // 1 and info saved whatever the outcome.
                automatedQcWorkflow.Execute(context);
                workflow.Progress = 1;
                analysisResult.SaveInfo();
                return context.Workflow.Status == WorkflowStatus.Ok;
            }  
        }

        /// <summary>
        /// Main method for SampleQC(standard) workflow, execs R script. 
        /// </summary>
        /// <returns></returns>
        public bool RunSampleQcWorkflow()
        {
            bool completed;
            
            // Runs sample QC directly on the worker, then runs the QC collector whether or not
            // sample QC completed.
            using (IAnalysisResult analysisResult = AnalysisResult.Create(_workflow))
            {
                string message = null;
                analysisResult.WorkflowMode = _workflow.WorkflowMode;

                AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
                worker.Init(_workflow);

                AddWorkflowInfoToSuitcase(_workflow, analysisResult);

                string updateDir;
                completed = worker.RunSampleQCWorkflow(analysisResult, _workflow, out updateDir, AddMessage, SetProgressCount, StepProgress, TerminateProgress);

                if (completed)
                {
                    analysisResult.Optimize();
                }
                else if (!string.IsNullOrEmpty(_workflow.Message))
                {
                    // The failure message is saved before the collector runs, because the
                    // collector may overwrite it.
                    message = _workflow.Message;
                }

                // The collector's result is ignored; only the sample QC outcome is returned.
                RunQcCollectorStep(_workflow); 

                // Restored only when sample QC failed with a non-empty message, so a successful
                // run keeps whatever the collector set.
                if (!completed && message != null)
                {
                    _workflow.Message = message;
                }
            }

            return completed;
        }

        public override bool RunOtvCallerWorkflow(IAnalysisResult analysisResult, string snpPosteriorsFile, string pidFile, Utils.SetCancellable d)
        {
            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
            // Returns true straight away only when OTV calling succeeded and no cancel is pending;
            // otherwise the OTV caller files are removed and the worker's result is returned, so a
            // cancelled but successful run is cleaned up and still returns true.
            var results = worker.RunOTVCaller(analysisResult, _workflow, snpPosteriorsFile, pidFile, d);
            // If not cancelled and OTV Caller has completed successfully, directly return to caller.
            if (!_workflow.IsCancelling & results) { return true; }

            // Otherwise remove all tmp and crush all potentially corrupted files(OTV Caller).
            try
            {
                // Cleanup errors are swallowed so the earlier failure message stays visible.
                JobOrderHelper.RemoveFilesByGivenCsvFileNames(_workflow.OutputPath, Properties.Settings.Default.AbortCleanupOTVCallerFiles);
            }
            catch (Exception)
            {
                //Swallow clean up error so users can see orginal exception
            }

            return results;
        }

        public void UpdatePsSuppConfig(IAnalysisResult analysisResult)
        {
            // Copies the ps_supplemental thresholds from the workflow's threshold configuration
            // into the one stored with the result and saves it. If the result has no stored
            // configuration, a new one is saved holding every category and the version from the
            // workflow configuration.
            ThresholdConfiguration updatedThresholdConfig = analysisResult.GetThresholdConfiguration();
            ThresholdConfiguration configTempThreshold = _workflow.GetThresholdConfig();
            ThresholdStep configTempSupplementStep = null;
            // Takes the first category whose name is exactly "ps_supplemental"; if none exists,
            // configTempSupplementStep stays null.
            foreach (var step in configTempThreshold.Categories)
            {
                if (step.Name.Equals("ps_supplemental"))
                {
                    configTempSupplementStep = step;
                    break;
                }
            }

            if (updatedThresholdConfig != null)
            {
                // An index is counted next to the foreach so the matching category is assigned
                // through Categories[updatedIndex]. When the workflow configuration had no
                // ps_supplemental category, the ?. makes the stored category's Thresholds null;
                // when the stored configuration has no such category, nothing changes but it is
                // still saved.
                int updatedIndex = 0;
                foreach (var step in updatedThresholdConfig.Categories)
                {
                    if (step.Name.Equals("ps_supplemental"))
                    {
                        updatedThresholdConfig.Categories[updatedIndex].Thresholds = configTempSupplementStep?.Thresholds;
                        break;
                    }
                    updatedIndex++;
                }

                // Stored under AxiomAnalysisSuiteData in the result, opened for read and write and
                // created if missing.
                using (Stream thresholdStream = analysisResult.GetNewDestinationStream(@"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    ThresholdConfiguration.Save(updatedThresholdConfig, thresholdStream);
                }
            } else
            {
                // With nothing stored yet, every category of the workflow configuration is added
                // in its existing order and the version is carried over, so the saved file matches
                // the workflow settings.
                ThresholdConfiguration newThresholdConfig = new ThresholdConfiguration();
                foreach (var step in configTempThreshold.Categories)
                {
                    newThresholdConfig.Categories.Add(step);
                }
                newThresholdConfig.Version = configTempThreshold.Version;

                using (Stream thresholdStream = analysisResult.GetNewDestinationStream(@"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    ThresholdConfiguration.Save(newThresholdConfig, thresholdStream);
                }
            }
        }

        public override bool RunPsClassificationSupplemental(IAnalysisResult analysisResult, string snpPosteriorsFile, Utils.SetCancellable d)
        {
            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
            // Thresholds are written back only after a successful supplemental run, using the same
            // ps_supplemental copy that UpdatePsSuppConfig performs.
            var results = worker.RunPsClassificationSupplemental(analysisResult, _workflow, snpPosteriorsFile, d);
            if (results)
            {

                ThresholdConfiguration updatedThresholdConfig = analysisResult.GetThresholdConfiguration();
                ThresholdConfiguration configTempThreshold = _workflow.GetThresholdConfig();
                ThresholdStep configTempSupplementStep = null;
                foreach (var step in configTempThreshold.Categories)
                {
                    if (step.Name.Equals("ps_supplemental"))
                    {
                        configTempSupplementStep = step;
                        break;
                    }
                }

                if (updatedThresholdConfig != null)
                {
                    int updatedIndex = 0;
                    foreach (var step in updatedThresholdConfig.Categories)
                    {
                        if (step.Name.Equals("ps_supplemental"))
                        {
                            // Same null case as UpdatePsSuppConfig: without a ps_supplemental
                            // category in the workflow configuration, the stored category's
                            // thresholds become null.
                            updatedThresholdConfig.Categories[updatedIndex].Thresholds = configTempSupplementStep?.Thresholds;
                            break;
                        }
                        updatedIndex++;
                    }

                    using (Stream thresholdStream = analysisResult.GetNewDestinationStream(@"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        ThresholdConfiguration.Save(updatedThresholdConfig, thresholdStream);
                    }
                }
                else
                {
                    ThresholdConfiguration newThresholdConfig = new ThresholdConfiguration();
                    foreach (var step in configTempThreshold.Categories)
                    {
                        newThresholdConfig.Categories.Add(step);
                    }
                    newThresholdConfig.Version = configTempThreshold.Version;

                    using (Stream thresholdStream = analysisResult.GetNewDestinationStream(@"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        ThresholdConfiguration.Save(newThresholdConfig, thresholdStream);
                    }
                }
            }

            // If cancelled or failed, remove all tmp and crush all potentially corrupted files(PS Class Supp).
            if (_workflow.IsCancelling || !results)
            {
                try
                {
                    // Deletes the files listed in AbortCleanupPS_SupplementalFiles; errors are
                    // swallowed so the failure message stays visible.
                    JobOrderHelper.RemoveFilesByGivenCsvFileNames(_workflow.OutputPath, Properties.Settings.Default.AbortCleanupPS_SupplementalFiles);
                }
                catch (Exception)
                {
                    //Swallow clean up error so users can see orginal exception
                }
            }
            return results;
        }

        public override bool RunSnpqcWorkflow(IAnalysisResult analysisResult, string biallelicSnpPosteriorsFile, string multiAllelicSnpPosteriorsFile, bool runSupplemental, bool useSsPs)
        {
            AutomatedQCWorkflow worker = new AutomatedQCWorkflow();
            // The workflow's threshold configuration is passed to SNP polishing, and on success
            // the snp_qc and MA_SNP_qc thresholds are copied into the configuration stored with
            // the result.
            bool result = worker.RunSNPPolisherUsingSuitcase(analysisResult, _workflow, _workflow.GetThresholdConfig(), biallelicSnpPosteriorsFile, multiAllelicSnpPosteriorsFile, runSupplemental, useSsPs);
            if (result)
            {
                ThresholdConfiguration actualThresholdConfig = analysisResult.GetThresholdConfiguration();
                ThresholdConfiguration configTempThreshold = _workflow.GetThresholdConfig();

                if (actualThresholdConfig != null)
                {

                    // FirstOrDefault returns null when a category is missing on either side, and
                    // the copy below then skips that category, leaving the stored thresholds as
                    // they were.
                    ThresholdStep configTempPSQCStep = configTempThreshold?.Categories.FirstOrDefault(c => c.Name.Equals("snp_qc"));
                    ThresholdStep actualPSQCStep = actualThresholdConfig.Categories.FirstOrDefault(c => c.Name.Equals("snp_qc"));
                    if (actualPSQCStep != null && configTempPSQCStep != null)
                    {
                        actualPSQCStep.Thresholds = configTempPSQCStep.Thresholds;
                    }

                    ThresholdStep configTempMAPSQCStep = configTempThreshold?.Categories.FirstOrDefault(c => c.Name.Equals("MA_SNP_qc"));
                    ThresholdStep actualMAPSQCStep = actualThresholdConfig.Categories.FirstOrDefault(c => c.Name.Equals("MA_SNP_qc"));
                    if (actualMAPSQCStep != null && configTempMAPSQCStep != null)
                    {
                        actualMAPSQCStep.Thresholds = configTempMAPSQCStep.Thresholds;
                    }

                    using (Stream thresholdStream = analysisResult.GetNewDestinationStream(@"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        ThresholdConfiguration.Save(actualThresholdConfig, thresholdStream);
                    }
                }
                else
                {
                    // With no stored configuration, the whole workflow configuration is saved,
                    // version first and then every category in order.
                    ThresholdConfiguration newThresholdConfig = new ThresholdConfiguration();
                    newThresholdConfig.Version = configTempThreshold.Version;
                    foreach (var step in configTempThreshold.Categories)
                    {
                        newThresholdConfig.Categories.Add(step);
                    }

                    using (Stream thresholdStream = analysisResult.GetNewDestinationStream(@"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                    {
                        ThresholdConfiguration.Save(newThresholdConfig, thresholdStream);
                    }
                }
                // Runs after the save above and reads the result's threshold configuration again,
                // so ps_supplemental is updated on top of the SNP QC changes.
                UpdatePsSuppConfig(analysisResult);
            }

            // If not cancelled or completed successfully return current run status.
            if (!_workflow.IsCancelling & result) { return true; }

            // If cancelled, abort and clean up !
            try
            {
                // Reached on cancel or failure: SNP polisher and supplemental files are removed,
                // errors are swallowed, and the original result is returned, so a cancelled but
                // successful run returns true after cleanup.
                JobOrderHelper.AbortCleanupSnPolisherAndSuppFiles(_workflow.OutputPath);
            }
            catch (Exception)
            {
                //Swallow clean up error so users can see orginal exception
            }
            return result;
        }

        public override void AbortCleanupForReanalyzeSnp()
        {
            // Cleanup for re-analysing SNPs depends only on the stored workflow, so no result or
            // files are needed here.
            JobOrderHelper.AbortCleanupForReanalyzeSnp(_workflow);
        }
    }
}
