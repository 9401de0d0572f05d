/**
 * @file	InterpretWorkflowProgress.cs
 *
 * @brief	Implements the interpret workflow progress class.
 */

using System;
using System.Collections.Generic;
using System.Linq;

using DataAccess;

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    /// class for determining the progress percent based on the workflow status
    /// </summary>
    internal class InterpretWorkflowProgress
    {
        // Name of the APT Genotype Axiom executable file.
        public const string AptGenotypeAxiomExeFile = "apt-genotype-axiom.exe";
        /// <summary>
        /// These executable names are matched against the exename argument to choose a step weight.
        /// Most branches compare case-insensitively. Some Equals calls and the switch in
        /// SetEndProgressDmet compare exactly, so the name's casing matters there.
        /// </summary>
        public const string AptGenoQcExeFile = "apt-geno-qc-axiom.exe";
        public const string AptCopynumberSsaExeFile = "apt-copynumber-axiom-safer.exe";
        public const string AptCopynumberCnvMixExeFile= "apt-copynumber-axiom-cnvmix.exe";
        public const string AptCopynumberHMMExeFile= "apt-copynumber-axiom-hmm.exe";
        public const string AptPsMetricsExeFile = "ps-metrics.exe";
        public const string AptPsClassificationExeFile = "ps-classification.exe";
        public const string AptOtvCallerExeFile = "otv-caller.exe";

        // Progress constants for different workflow steps.
        public const float SigSnpPercent = 5.6f / 100.0f;
        /// <summary>
        /// Best Practices weights are fractions of the whole run, so 5.6f / 100.0f is 0.056.
        /// GetProgressPercent multiplies a 0–100 step value by these, giving a 0–100 share.
        /// SetEndProgress adds them to a 0–1 oldPercent.
        /// </summary>
        public const float AptGenoQcPercent = 5.6f / 100.0f;
        public const float QcGenotypingPercentBestPracticesWorkflow = 16.7f / 100.0f;
        public const float GenotypingPercentBestPracticesWorkflow = 62.2f / 100.0f;
        public const float PsMetricsPercentBestPracticesWorkflow = 7.8f / 100.0f;
        public const float PsClassificationPercentBestPracticesWorkflow = 2.2f / 100.0f;

        // Progress constants for Sample QC workflow steps.
        public const float SigSnpPercentSampleQcWorkflow = 0.35f;
        /// <summary>
        /// The three Sample QC weights, 0.35, 0.1 and 0.55, add up to exactly 1. A run that
        /// finishes all three steps therefore adds a full 1.0 through SetEndProgress.
        /// </summary>
        public const float GenoQcPercentSampleQcWorkflow = 0.1f;
        public const float QcGenotypingPercentSampleQcWorkflow = 0.55f;

        // Progress constants for Genotyping workflow steps.
        public const float GenotypingPercentGenotypingWorkflow = 0.882f;
        /// <summary>
        /// The Genotyping workflow weights, 0.882, 0.071 and 0.047, add up to 1. Axiom genotyping
        /// takes most of the bar and the two ps-* tools share the rest.
        /// </summary>
        public const float PsMetricsPercentGenotypingWorkflow = 0.071f;
        public const float PsClassificationPercentGenotypingWorkflow = 0.047f;

        // Progress constants for SNP QC workflow steps.
        public const float PsMetricsPercentSnpQcWorkflow = 0.8f;
        /// <summary>
        /// SNP QC has only two weighted steps, 0.8 and 0.2, which add up to 1. Both branches choose
        /// between them by curStep alone.
        /// </summary>
        public const float PsClassificationPercentSnpQcWorkflow = 0.2f;
        
        // Progress constants for DMET Best Practices steps
        public const float DmetSigSnpPercentBestPracticesWorkflow = 0.043F;
        /// <summary>
        /// DMET Best Practices weights reach GetProgressPercentDmetAutomatedQc. There they are
        /// either multiplied by a running 0–100 value or added to a prior fraction, depending on
        /// isMult.
        /// </summary>
        public const float DmetGenoQcPercentBestPracticesWorkflow = 0.043F;
        public const float DmetQcGenotypingPercentBestPracticesWorkflow = 0.075F;
        public const float DmetPsSummarisationPercentBestPracticesWorkflow = 0.161F;
        public const float DmetCopyNumberPercentBestPracticesWorkflow = 0.323F;
        public const float DmetGenotypingPercentBestPracticesWorkflow = 0.323F;
        public const float DmetPsMetricsPercentBestPracticesWorkflow = 0.022F;
        public const float DmetPsClassificationPercentBestPracticesWorkflow = 0.011F;
        public const float DmetOtvPercentBestPracticesWorkflow = 0.01F;

        // Progress constants for DMET Sample QC workflow steps.
        public const float DmetSigSnpPercentSampleQcWorkflow = 0.35F;
        /// <summary>
        /// These carry the same values as the non-DMET Sample QC weights. As a result, mixing the
        /// two sets in GetProgressPercentDmet gives identical numbers.
        /// </summary>
        public const float DmetGenoQcPercentSampleQcWorkflow = 0.1F;
        public const float DmetQcGenotypingPercentSampleQcWorkflow = 0.55F;

        // Progress constants for DMET Genotyping workflow steps.
        public const float DmetPsSummarisationPercentGenotypingWorkflow = 0.269F;
        /// <summary>
        /// Both copy-number executables, SSA and CNV-mix, share this one weight in the DMET
        /// Genotyping workflow.
        /// </summary>
        public const float DmetCopyNumberPercentGenotypingWorkflow = 0.323F;
        public const float DmetGenotypingPercentGenotypingWorkflow = 0.376F;
        public const float DmetPsMetricsPercentGenotypingWorkflow = 0.022F;
        public const float DmetPsClassificationPercentGenotypingWorkflow = 0.011F;
        public const float DmetOtvPercentGenotypingWorkflow = 0.01F;

        // Progress constants for DMET SNP QC workflow steps.
        public const float DmetPsMetricsPercentSnpQcWorkflow = 0.4F;
        /// <summary>
        /// SetEndProgressDmet writes these same three values as literals rather than reading these
        /// fields. A change here therefore reaches only GetProgressPercentDmet.
        /// </summary>
        public const float DmetPsClassificationPercentSnpQcWorkflow = 0.005F;
        public const float DmetOtvPercentSnpQcWorkflow = 0.1F;
        /// <summary>
        /// An enum constant representing the workflow step enum
        /// </summary>
        public enum WorkflowStepEnum
        {
            /// <summary>
            /// The explicit numbers fix each member's integer value. The progress methods branch on
            /// only some members. A step matched by no branch adds nothing: GetProgressPercent
            /// returns 0 and SetEndProgress leaves Progress unchanged.
            /// </summary>
            SignatureSNPAnalysis = 0,
            apt_geno_qc=1,
            QCGenotyping = 2,
            Genotyping = 3,
            Ps_Metrics = 4,
            Ps_Classification = 5,
            otv_caller = 6,
            Supplemental = 7,
            PsSummarisation = 8,
            CopyNumber = 9,
            copynumber_ref_file=10,
            cn_genotyping=11,
            copynumber_discovery=12,
            FixedRegionPerformanceMetrics = 13,
        }
        /// <summary>
        /// message is text from stdout of a running process
        /// </summary>
        public static int ParseProgressString(string message)
        {
            // prog stays 0 on every early return. Any message that does not fit the expected shape
            // therefore reports 0 rather than failing.
            int prog = 0;

            // A null message makes Split throw. The empty catch below swallows that and any other
            // exception, and the method returns 0.
            try
            {
                // The message is split on single spaces only. Two spaces in a row produce an empty
                // token that still counts as a position.
                string[] tempArr = message.Split(new char[] { ' ' });

                if (tempArr.Length < 1)
                {
                    return prog;
                }

                // delete the 'Genotyping' cause it is not included in substring
                List<string> tempList = tempArr.ToList<string>();

                if (tempList.Count < 1)
                {
                    return prog;
                }
                // The first token is dropped, so every later index is one less than its position
                // in the raw message.
                tempList.RemoveAt(0);

                // At least five tokens must remain after the removal, which means six
                // space-separated tokens in the original message.
                if (tempList.Count <= 4)
                {
                    return prog;
                }

                // The fifth remaining token is expected to look like key=value. For example, "A B
                // C D E pct=42" leaves [B, C, D, E, pct=42]. tempList[4] is then "pct=42", which
                // splits into "pct" and "42".
                tempArr = tempList[4].Split(new char[] { '=' });

                // The token must contain exactly one '='. Text such as "a=b=3", or a token with no
                // '=', yields 0.
                if (tempArr.Length != 2)
                {
                    return prog;
                }

                // On failure TryParse sets prog to 0, so returning prog returns 0. A value like
                // "42%" fails to parse.
                if (!int.TryParse(tempArr[1], out prog))
                {
                    return prog;
                }

                // Values above 100 are capped, so 150 becomes 100. Negative numbers are not
                // clamped and pass through unchanged.
                if (prog > 100)
                {
                    prog = 100;
                }
            }
            catch
            {
            }
            return prog;
        }
        /// <summary>
        /// Sets workflow.Progress to oldPercent plus the full weight of the step that ended, on a
        /// 0–1 scale. Combinations of mode, executable and step that no branch matches leave
        /// Progress as it was.
        /// </summary>
        public static void SetEndProgress(IWorkflowInfo workflow, string exename, WorkflowStepEnum curStep, double oldPercent)
        {
            // Carrier screening and DMET categories are routed away first. Every branch below
            // therefore applies only to the other categories.
            if (WorkflowHelper.IsItCarrierScreeningOrDmetWorkflow(workflow.AnalysisCategory))
            {
                SetEndProgressDmet(workflow, exename, curStep, oldPercent);
                return;
            }

            // This workflow is identified by its name and checked before any legacy type. It jumps
            // straight to just under 1, whatever step ended.
            if (workflow.WorkflowMode.WorkflowName.Equals("copynumber_ref_creation",StringComparison.OrdinalIgnoreCase))
            {
                workflow.Progress = 0.9999999;
                return;
            }

            // In Best Practices, apt-genotype-axiom serves three steps, so curStep picks the
            // weight. Each other executable has a single fixed weight.
            if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.BestPracticesWorkflow))
            {
                if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                    {
                        workflow.Progress = oldPercent + SigSnpPercent;
                    }
                    else if (curStep == WorkflowStepEnum.QCGenotyping)
                    {
                        // For example, oldPercent 0.2 at the end of QC genotyping gives 0.2 +
                        // 0.167 = 0.367.
                        workflow.Progress = oldPercent + QcGenotypingPercentBestPracticesWorkflow;
                    }
                    else if (curStep == WorkflowStepEnum.Genotyping)
                    {
                        workflow.Progress = oldPercent + GenotypingPercentBestPracticesWorkflow;
                    }
                }
                else if (exename.Equals(AptGenoQcExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    // apt-geno-qc adds SigSnpPercent, which holds the same 0.056 as
                    // AptGenoQcPercent.
                    workflow.Progress = oldPercent + SigSnpPercent;
                }
                else if (exename.Equals(AptPsMetricsExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    workflow.Progress = oldPercent + PsMetricsPercentBestPracticesWorkflow;
                }
                else if (exename.Equals(AptPsClassificationExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    workflow.Progress = oldPercent + PsClassificationPercentBestPracticesWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow))
            {
                // Sample QC has no Genotyping or ps-* weights. Ending any other step leaves
                // Progress unchanged.
                if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                    {
                        workflow.Progress = oldPercent + SigSnpPercentSampleQcWorkflow;
                    }
                    else if (curStep == WorkflowStepEnum.QCGenotyping)
                    {
                        workflow.Progress = oldPercent + QcGenotypingPercentSampleQcWorkflow;
                    }
                }
                else if (exename.Equals(AptGenoQcExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    workflow.Progress = oldPercent + GenoQcPercentSampleQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SNPQCWorkflow))
            {
                // The SNP QC branch ignores exename and chooses the weight from curStep alone.
                if (curStep == WorkflowStepEnum.Ps_Metrics)
                {
                    workflow.Progress = oldPercent + PsMetricsPercentSnpQcWorkflow;
                }
                else if (curStep == WorkflowStepEnum.Ps_Classification)
                {
                    workflow.Progress = oldPercent + PsClassificationPercentSnpQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
            {
                if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    if (curStep == WorkflowStepEnum.Genotyping)
                    {
                        // In this workflow apt-genotype-axiom adds weight only for the Genotyping
                        // step. Its other steps leave Progress unchanged.
                        workflow.Progress = oldPercent + GenotypingPercentGenotypingWorkflow;
                    }
                }
                else if (exename.Equals(AptPsMetricsExeFile))
                {
                    // This Equals overload is ordinal and case-sensitive, unlike the comparison
                    // above it. Only the exact lowercase name reaches this line.
                    workflow.Progress = oldPercent + PsMetricsPercentGenotypingWorkflow;
                }
                else if (exename.Equals(AptPsClassificationExeFile))
                {
                    workflow.Progress = oldPercent + PsClassificationPercentGenotypingWorkflow;
                }
            }
        }
        /// <summary>
        /// This scales a 0–100 value into one third of the range. For example, 60 becomes 19.8.
        /// </summary>
        public static double GetProgress(double percent)
        {
            // 0.33 means this phase total progress
            return percent * 0.33;
        }
        /// <summary>
        /// Returns the running step's share of the whole workflow on a 0–100 scale: the parsed
        /// stdout value times the step's weight. For example, 50 during Best Practices Genotyping
        /// gives 50 × 0.622 = 31.1. Anything not matched returns 0.
        /// </summary>
        public static double GetProgressPercent(IWorkflowInfo workflow, string progressMessage, string exename, WorkflowStepEnum curStep)
        {
            // The DMET path does its own parsing, so the message is not parsed twice here.
            if (WorkflowHelper.IsItCarrierScreeningOrDmetWorkflow(workflow.AnalysisCategory))
            {
                return GetProgressPercentDmet(workflow, progressMessage, exename, curStep);
            }

            double retVal = 0;
            // The message is parsed once and reused by the weighted branches. The region branch
            // below parses it again.
            int prog = ParseProgressString(progressMessage);

            if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.BestPracticesWorkflow))
            {
                if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                    {
                        retVal = prog * SigSnpPercent;
                    }
                    else if (curStep == WorkflowStepEnum.QCGenotyping)
                    {
                        retVal = prog * QcGenotypingPercentBestPracticesWorkflow;
                    }
                    else if (curStep == WorkflowStepEnum.Genotyping)
                    {
                        retVal = prog * GenotypingPercentBestPracticesWorkflow;
                    }
                }
                else if (exename.Equals(AptGenoQcExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = prog * SigSnpPercent;
                }
                else if (exename.Equals(AptPsMetricsExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = prog * PsMetricsPercentBestPracticesWorkflow;
                }
                else if (exename.Equals(AptPsClassificationExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = prog * PsClassificationPercentBestPracticesWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow))
            {
                // This comparison is case-sensitive, while the geno-qc check just below ignores
                // case.
                if (exename.Equals(AptGenotypeAxiomExeFile))
                {
                    if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                    {
                        retVal = prog * SigSnpPercentSampleQcWorkflow;
                    }
                    else if (curStep == WorkflowStepEnum.QCGenotyping)
                    {
                        retVal = prog * QcGenotypingPercentSampleQcWorkflow;
                    }
                }
                else if (exename.Equals(AptGenoQcExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = prog * GenoQcPercentSampleQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SNPQCWorkflow))
            {
                // These are two separate ifs rather than else-if. Because curStep can equal only
                // one value, at most one assignment runs.
                if (curStep == WorkflowStepEnum.Ps_Metrics)
                {
                    retVal = prog * PsMetricsPercentSnpQcWorkflow;
                }

                if (curStep == WorkflowStepEnum.Ps_Classification)
                {
                    retVal = prog * PsClassificationPercentSnpQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
            {
                if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
                { 
                    if (curStep == WorkflowStepEnum.Genotyping)
                    {
                        retVal = prog * GenotypingPercentGenotypingWorkflow;
                    }
                }
                else if (exename.Equals(AptPsMetricsExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = prog * PsMetricsPercentGenotypingWorkflow;
                }
                else if (exename.Equals(AptPsClassificationExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    retVal = prog * PsClassificationPercentGenotypingWorkflow;
                }      
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Fixed_Region_Analysis_Workflow) ||
                     workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Discovery_Region_Analysis_Workflow) ||
                     workflow.WorkflowMode.IsLegacyEqual(WorkflowType.PostGenotypingAnalysisWorkflow))
            {
                // Region and post-genotyping modes report the tool's own 0–100 value unweighted.
                // Each tool's run fills the whole bar.
                retVal = ParseProgressString(progressMessage);
            }
            else if (workflow.WorkflowMode.WorkflowName.Equals("copy_number_discovery",StringComparison.OrdinalIgnoreCase) ||
                     workflow.WorkflowMode.WorkflowName.Equals("copy_number_fixed",StringComparison.OrdinalIgnoreCase))
            {
                // These name checks are reached only if none of the legacy types above matched.
                retVal= GetCopyNumberDiscoveryOrFixedRegionProgress(exename,curStep, prog);
            }
            else if (workflow.WorkflowMode.WorkflowName.Equals("dual",StringComparison.OrdinalIgnoreCase))
            {
                // The "dual" mode is routed to GetSampleRescueProgress by name.
                retVal=GetSampleRescueProgress(exename, curStep, prog);
            }

            // 0 here means the mode, executable or step matched no branch above.
            return retVal;
        }
        /// <summary>
        /// Caps apt-genotype-axiom at 99 by multiplying by .99, so an input of 100 gives 99. Every
        /// other executable's value passes through unchanged.
        /// </summary>
        private static double GetSampleRescueProgress(string exename, WorkflowStepEnum curStep, double prog)
        {
            if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
            {
                return prog * .99; //99% - Total progress is 99% in legacy workflow. Apt side gives progress 100%
            }        
            return prog;
        }

        //////////////////////////////////////////////////////////////////////////
        //// Now below code is about the Dmet workflow
        //////////////////////////////////////////////////////////////////////////
        public static void SetEndProgressDmet(IWorkflowInfo workflow, string exename, WorkflowStepEnum curStep, double oldPercent)
        {
             // Best Practices passes isMult false, so the step weight is added to oldPercent
             // rather than multiplied.
             if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.BestPracticesWorkflow))  
             {
                 workflow.Progress = GetProgressPercentDmetAutomatedQc(exename, curStep, oldPercent ,false);
             }
             else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow))  
             {             
                // DMET Sample QC uses the DMET-named weights. Their values match the non-DMET
                // Sample QC ones, so 0.35 + 0.1 + 0.55 again reach 1.
                if (exename.Equals(AptGenotypeAxiomExeFile, StringComparison.OrdinalIgnoreCase))
                {
                     if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                     {
                         workflow.Progress = oldPercent + DmetSigSnpPercentSampleQcWorkflow;
                     }
                     else if (curStep == WorkflowStepEnum.QCGenotyping)
                     {
                         workflow.Progress = oldPercent + DmetQcGenotypingPercentSampleQcWorkflow;
                     }
                     
                }
                else if (exename.Equals(AptGenoQcExeFile, StringComparison.OrdinalIgnoreCase))
                {
                    workflow.Progress = oldPercent + DmetGenoQcPercentSampleQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SNPQCWorkflow))
            {     
                //DMET SNP QC has been consolidated into DMET Genotyping
                if (curStep == WorkflowStepEnum.Ps_Metrics)
                {
                    // These literals equal DmetPsMetricsPercentSnpQcWorkflow,
                    // DmetPsClassificationPercentSnpQcWorkflow and DmetOtvPercentSnpQcWorkflow.
                    // Unlike GetProgressPercentDmet, this branch also handles otv_caller.
                    workflow.Progress = oldPercent + 0.4F;
                }
                else if (curStep == WorkflowStepEnum.Ps_Classification)
                {
                    workflow.Progress = oldPercent + 0.005F;
                }
                else if (curStep == WorkflowStepEnum.otv_caller)
                {
                    workflow.Progress = oldPercent + .1F;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
            {
                // A switch on const strings matches exact case only. Executables with no case,
                // such as apt-copynumber-axiom-hmm.exe and otv-caller.exe, leave Progress
                // unchanged.
                switch (exename)
                {
                    case AptGenotypeAxiomExeFile:
                        // apt-genotype-axiom runs both the Genotyping and PsSummarisation steps
                        // here, each with its own weight.
                        if (curStep == WorkflowStepEnum.Genotyping)
                        {
                            workflow.Progress = oldPercent + DmetGenotypingPercentGenotypingWorkflow;
                        }
                        else if (curStep == WorkflowStepEnum.PsSummarisation)
                        {
                            workflow.Progress = oldPercent + DmetPsSummarisationPercentGenotypingWorkflow;
                        }
                        
                        break;
                    // Both copy-number executables fall through to the same 0.323 weight.
                    case AptCopynumberSsaExeFile:
                    case AptCopynumberCnvMixExeFile:
                        workflow.Progress = oldPercent + DmetCopyNumberPercentGenotypingWorkflow;
                        break;
                    case AptPsMetricsExeFile:
                        workflow.Progress = oldPercent + DmetPsMetricsPercentGenotypingWorkflow;
                        break;
                    case AptPsClassificationExeFile:
                        workflow.Progress = oldPercent + DmetPsClassificationPercentGenotypingWorkflow;
                        break;
                }
            }
        }
        /// <summary>
        /// get the current progress
        /// </summary>
        public static double GetProgressPercentDmet(IWorkflowInfo workflow, string progressMessage, string exename, WorkflowStepEnum  curStep)
        {
            double retVal = 0;
            // The parsed value is 0–100, or 0 when the message cannot be read.
            int prog = ParseProgressString(progressMessage); // Get number from message

            if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.BestPracticesWorkflow))
            {
                // isMult takes its default of true, so the result is prog times the step's DMET
                // Best Practices weight.
                retVal = GetProgressPercentDmetAutomatedQc(exename,curStep,prog);
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SampleQCWorkflow))
            {
                // For apt-genotype-axiom this branch uses the non-DMET Sample QC weights. Their
                // values equal the DMET ones, so the result is the same. The comparison is
                // case-sensitive.
                if (exename.Equals(AptGenotypeAxiomExeFile))
                {
                    if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                    {
                        retVal = prog * SigSnpPercentSampleQcWorkflow;
                    }
                    else if (curStep == WorkflowStepEnum.QCGenotyping)
                    {
                        retVal = prog * QcGenotypingPercentSampleQcWorkflow;
                    }
                    
                }
                else if (exename.Equals(AptGenoQcExeFile))
                {
                    retVal = prog * DmetGenoQcPercentSampleQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.SNPQCWorkflow))
            {
                //DMET SNP QC has been consolidated into DMET Genotyping
                if (curStep == WorkflowStepEnum.Ps_Metrics)
                {
                    // Only Ps_Metrics and Ps_Classification give a value here. An otv_caller step
                    // returns 0 from this method.
                    retVal = prog * DmetPsMetricsPercentSnpQcWorkflow;
                }
                else if (curStep == WorkflowStepEnum.Ps_Classification)
                {
                    retVal = prog * DmetPsClassificationPercentSnpQcWorkflow;
                }
            }
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.GenotypingWorkflow))
            {
                // DMET Genotyping weighting is handled by the helper, which also covers
                // otv-caller.
                retVal=GetProbesetGenotpingDmetProgress(exename, curStep, prog);
            }
            else if (workflow.WorkflowMode.WorkflowName.Equals("copy_number_discovery",StringComparison.OrdinalIgnoreCase) ||
                     workflow.WorkflowMode.WorkflowName.Equals("copy_number_fixed",StringComparison.OrdinalIgnoreCase))
            {
                // In the DMET path the copy-number names are checked before the region legacy
                // types, the reverse of GetProgressPercent's order.
                retVal= GetCopyNumberDiscoveryOrFixedRegionProgress(exename,curStep, prog);
            }
            // 3 modes below are same
            else if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Fixed_Region_Analysis_Workflow) ||
                     workflow.WorkflowMode.IsLegacyEqual(WorkflowType.Discovery_Region_Analysis_Workflow)||
                     workflow.WorkflowMode.IsLegacyEqual(WorkflowType.PostGenotypingAnalysisWorkflow))
            {
                // Each phase of Postgenotyping etc, uses a separate console program that reports 0-100%
                retVal = prog;
            }

            // As with GetProgressPercent, 0 is returned when nothing matched.
            return retVal;
        }

        /// <summary>
        /// Serves two scales. With isMult true it turns a running 0–100 value into a weighted
        /// share: geno-qc at 50 gives 50 × 0.043 = 2.15. With isMult false it adds the weight to a
        /// prior 0–1 fraction: 0.3 becomes 0.343. All name checks here are case-sensitive.
        /// </summary>
        private static double GetProgressPercentDmetAutomatedQc(string exeName, WorkflowStepEnum curStep, double prog, bool isMult = true)
        {
            // A null or empty name returns 0 before any Equals call, so it cannot throw.
            if (String.IsNullOrEmpty(exeName))
            {
                return 0;
            }
            // apt-genotype-axiom covers four steps. Any other step falls through to the final
            // return 0.
            if (exeName.Equals(AptGenotypeAxiomExeFile))
            {
                if (curStep == WorkflowStepEnum.SignatureSNPAnalysis)
                {
                    return isMult ? prog * DmetSigSnpPercentBestPracticesWorkflow : prog + DmetSigSnpPercentBestPracticesWorkflow;
                }
                else if (curStep == WorkflowStepEnum.QCGenotyping)
                {
                    return isMult ? prog * DmetQcGenotypingPercentBestPracticesWorkflow : prog + DmetQcGenotypingPercentBestPracticesWorkflow;
                }
                else if (curStep == WorkflowStepEnum.Genotyping)
                {
                    return isMult ? prog * DmetGenotypingPercentBestPracticesWorkflow : prog + DmetGenotypingPercentBestPracticesWorkflow;
                }
                else if (curStep == WorkflowStepEnum.PsSummarisation)
                {
                    return isMult ? prog * DmetPsSummarisationPercentBestPracticesWorkflow : prog + DmetPsSummarisationPercentBestPracticesWorkflow;
                }
            }
            else if (exeName.Equals(AptGenoQcExeFile))
            {
                return isMult ? prog * DmetGenoQcPercentBestPracticesWorkflow : prog + DmetGenoQcPercentBestPracticesWorkflow;
            }
            else if (exeName.Equals(AptCopynumberSsaExeFile) || exeName.Equals(AptCopynumberCnvMixExeFile))
            {
                // SSA and CNV-mix share one weight. The HMM executable is not listed and gets 0.
                return isMult ? prog * DmetCopyNumberPercentBestPracticesWorkflow : prog + DmetCopyNumberPercentBestPracticesWorkflow;
            }
            else if (exeName.Equals(AptPsMetricsExeFile))
            {
                return isMult ? prog * DmetPsMetricsPercentBestPracticesWorkflow : prog + DmetPsMetricsPercentBestPracticesWorkflow;
            }
            else if (exeName.Equals(AptPsClassificationExeFile))
            {
                return isMult ? prog * DmetPsClassificationPercentBestPracticesWorkflow : prog + DmetPsClassificationPercentBestPracticesWorkflow;
            }
            else if (exeName.Equals(AptOtvCallerExeFile))
            {
                return isMult ? prog * DmetOtvPercentBestPracticesWorkflow : prog + DmetOtvPercentBestPracticesWorkflow;
            }
            // An executable that no branch names returns 0 in both the multiply mode and the add
            // mode.
            return 0;
        }
        /// <summary>
        /// get the probset genotype based on the DMET progress
        /// </summary>
        private static double GetProbesetGenotpingDmetProgress(string exeName, WorkflowStepEnum curStep, double prog)
        {
            // As in the Best Practices helper, an empty or null name short-circuits to 0.
            if (String.IsNullOrEmpty(exeName))
            {
                return 0;
            }
            // Only the Genotyping and PsSummarisation steps are weighted for apt-genotype-axiom.
            // Other steps fall through to 0.
            if (exeName.Equals(AptGenotypeAxiomExeFile))
            {
                if (curStep == WorkflowStepEnum.Genotyping)
                {
                    return prog * DmetGenotypingPercentGenotypingWorkflow;
                }
                else if (curStep == WorkflowStepEnum.PsSummarisation)
                {
                    return prog * DmetPsSummarisationPercentGenotypingWorkflow;
                }
            }
            else if (exeName.Equals(AptCopynumberSsaExeFile) || exeName.Equals(AptCopynumberCnvMixExeFile))
            {
                // For example, a copy-number tool reporting 40 gives 40 × 0.323 = 12.92.
                return prog * DmetCopyNumberPercentGenotypingWorkflow;
            }
            else if (exeName.Equals(AptPsMetricsExeFile))
            {
                return prog * DmetPsMetricsPercentGenotypingWorkflow;
            }
            else if (exeName.Equals(AptPsClassificationExeFile))
            {
                return prog * DmetPsClassificationPercentGenotypingWorkflow;
            }
            else if (exeName.Equals(AptOtvCallerExeFile))
            {
                // otv-caller adds only 0.01 per point, so 100 reported gives 1.
                return prog * DmetOtvPercentGenotypingWorkflow;
            }
            return 0;
        }
        /// <summary>
        /// we process ssa step and others
        /// </summary>
        static double GetCopyNumberDiscoveryOrFixedRegionProgress(string exeName, WorkflowStepEnum curStep,double prog)
        {
            // Here exeName is dereferenced without a null check, unlike the two DMET helpers. Case
            // is ignored.
            if (exeName.Equals(AptGenotypeAxiomExeFile,StringComparison.OrdinalIgnoreCase))
            {
                // Genotyping fills half the bar, so 80 reported gives 40.
                return prog * 0.5;
            }
            else if (exeName.Equals(AptCopynumberHMMExeFile,StringComparison.OrdinalIgnoreCase) || 
                     exeName.Equals(AptCopynumberCnvMixExeFile,StringComparison.OrdinalIgnoreCase))
            {
                // HMM and CNV-mix fill the other half at the same 0.5 weight, so each reaches at
                // most 50.
                return prog * 0.5;
            }
            // Any other executable, including apt-copynumber-axiom-safer.exe, reports its 0–100
            // value unchanged.
            return prog;
        }
    }
}
