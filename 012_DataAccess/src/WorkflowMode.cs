#region

using System;
using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace DataAccess
{
    /// <summary>
    /// The identifier for an analysis step. This specifies which APT
    /// code to call for a specific section.
    /// </summary>
    public enum StepEnum
    {
        /// <summary>
        /// The key strings must match those of WorkflowType exactly, including the capital C in
        /// "Cn_sample_qc".
        /// </summary>
        [StepType("Sample QC", "sample_qc", true)] SampleQC,

        [StepType("Genotyping", "probeset_genotyping", true)] Genotyping,

        [StepType("SNP QC", "snp_qc", false)] SNPQC,

        [StepType("Multi-Allelic SNP QC", "MA_SNP_qc", false)] MA_SNPQC,

        [StepType( "PS Supplemental", "ps_supplemental", false)] Supplemental,

        [StepType( "CN Sample QC", "Cn_sample_qc", false )] CnSampleQc,

        // Steps of the legacy configurations, whose steps carry no workflow keys. Their step
        // names are the member names.
        [StepType("Genotyping", "GTYPING", false)] GTYPING,

        [StepType("Probeset Summarization", "PS_SUMMARIZATION", false)] PS_SUMMARIZATION,

        [StepType("Copy Number Genotyping", "CN_GTYPING", false)] CN_GTYPING,

        [StepType("Mixed Calls", "MIXEDCALLS", false)] MIXEDCALLS,

        [StepType("Copy Number Array", "CNARRAY", false)] CNARRAY,

        [StepType("Compound Probe", "PS_Compound_Probe", false)] PS_Compound_Probe,

        [StepType("Annotation", "PS_Annotation", false)] PS_Annotation,

        [StepType("Bayesian", "PS_Bayesian", false)] PS_Bayesian,

        [StepType("Summary Expression", "PS_SummaryExpression", false)] PS_SummaryExpression,

        [StepType("Gene Level Segmentation", "PS_GeneLevelSegmentation", false)] PS_GeneLevelSegmentation
    }

    /// <summary>
    /// The current status of a workflow.
    /// </summary>
    public enum WorkflowStatus
    {
        /// <summary>
        /// The values are implicit, so inserting a member renumbers every member after it.
        /// </summary>
        Success,

        Failed,

        Pending,

        Cancelling,

        Running,

        Stopped,

        Queued,

        Rerunning,

        Completed,

        // The names below are the other names that parts of the program use for the states
        // above; each shares the value of the state it stands for. The analysis pipelines end in
        // Ok/Success/Complete, the workflow service marks a run it has finished as Finished, which
        // the dashboard reads as Completed, and a stop request (Aborting) is what IsCancelling
        // tests for.
        Ok = Success,

        Complete = Success,

        Fail = Failed,

        Error = Failed,

        Cancelled = Cancelling,

        Aborting = Cancelling,

        Aborted = Stopped,

        Finished = Completed
    }

    /// <summary>
    /// The identifier for a workflow mode.
    /// </summary>
    public enum WorkflowType
    {
        [Workflow("Best Practices Workflow", "automated_qc", true)] automated_qc,

        [Workflow("Sample QC", "sample_qc", true)] sample_qc,

        [Workflow("Summarized Signal Intensity", "summary_only", true)] summary_only,

        [Workflow("Genotyping", "probeset_genotyping", true)] probeset_genotyping,

        [Workflow("SNP QC", "snp_qc", false)] snp_qc,

        [Workflow("PS Supplemental", "ps_supplemental", false)] ps_supplemental,

        [Workflow("OTV Caller", "otv", false)] otv,

        [Workflow("CN Sample QC", "Cn_sample_qc", false)] Cn_sample_qc,

        [Workflow("Copy Number Reference Creation", "copynumber_ref_creation", false)] copynumber_ref_creation,

        [Workflow("Initial Copy Number Reference Creation", "initial_copynumber_ref_creation", false)] initial_copynumber_ref_creation,

        [Workflow("Best Practices Copy Number Reference Creation", "best_practices_copynumber_ref_creation", false)] best_practices_copynumber_ref_creation,

        [Workflow("Copy Number Discovery", "copy_number_discovery", false)] copy_number_discovery,

        [Workflow("Copy Number Fixed Regions", "copy_number_fixed", false)] copy_number_fixed,

        // Older names of the workflows above. The key (second argument) is the workflow they
        // stand for, so IsLegacyEqual matches either name.
        [Workflow("Best Practices Workflow", "automated_qc", false)] AutomatedQCWorkflow,

        [Workflow("Best Practices Workflow", "automated_qc", false)] BestPracticesWorkflow,

        [Workflow("Sample QC", "sample_qc", false)] SampleQCWorkflow,

        [Workflow("Sample QC", "sample_qc", false)] SampleQC,

        [Workflow("Genotyping", "probeset_genotyping", false)] GenotypingWorkflow,

        [Workflow("Genotyping", "probeset_genotyping", false)] Genotyping,

        [Workflow("Summarized Signal Intensity", "summary_only", false)] SummaryAndGenotypingWorkflow,

        [Workflow("SNP QC", "snp_qc", false)] SNPQCWorkflow,

        [Workflow("SNP QC", "snp_qc", false)] WorkflowRegenerateSNPMetrics,

        [Workflow("SNP QC", "snp_qc", false)] RegenerateSNP,

        [Workflow("SNP QC", "snp_qc", false)] PostProcessingMetricsOnly,

        [Workflow("PS Supplemental", "ps_supplemental", false)] WorkflowSupplementalCalls,

        [Workflow("PS Supplemental", "ps_supplemental", false)] Supplemental,

        [Workflow("PS Supplemental", "ps_supplemental", false)] Reanalyze,

        [Workflow("OTV Caller", "otv", false)] WorkflowOTVCalls,

        [Workflow("OTV Caller", "otv", false)] OTV,

        [Workflow("OTV Caller", "otv", false)] OTVCaller,

        [Workflow("OTV Caller", "otv", false)] Reanalyze2,

        [Workflow("CN Sample QC", "Cn_sample_qc", false)] SampleQCCopyNumber,

        [Workflow("Copy Number Discovery", "copy_number_discovery", false)] CopyNumberDiscovery,

        [Workflow("Copy Number Discovery", "copy_number_discovery", false)] Discovery_Region_Analysis_Workflow,

        [Workflow("Copy Number Fixed Regions", "copy_number_fixed", false)] Fixed_Region_Analysis_Workflow,

        // Legacy workflow types with no current workflow; their key is their own name.
        [Workflow("Sample QC Copy Number CytoScan HD", "SampleQCCopyNumberCytoscanHD", false)] SampleQCCopyNumberCytoscanHD,

        [Workflow("Post Genotyping Analysis", "PostGenotypingAnalysisWorkflow", false)] PostGenotypingAnalysisWorkflow,

        [Workflow("Import CELs and Create QC Report", "ImportCELsCreateQCReport", false)] ImportCELsCreateQCReport,

        [Workflow("Continue from QC", "CreateSuitcaseContinueFromQCSnpSelect", false)] CreateSuitcaseContinueFromQCSnpSelect,

        [Workflow("Assign Calls", "AnalyzeSuitcaseAssignCalls", false)] AnalyzeSuitcaseAssignCalls,

        [Workflow("AxiomGT1 Classic", "AxiomGT1Classic", false)] AxiomGT1Classic,

        [Workflow("PS Analysis", "AxiomPSAnalysis", false)] AxiomPSAnalysis,

        [Workflow("Full", "FULL", false)] FULL,

        [Workflow("CN and Genotyping", "CNGENO", false)] CNGENO,

        [Workflow("Probeset Genotyping", "PROBEGENO", false)] PROBEGENO,

        [Workflow("CN Array", "CNARRAY", false)] CNARRAY,

        [Workflow("Gene", "Gene", false)] Gene,

        [Workflow("SNP", "SNP", false)] SNP,

        [Workflow("CN", "CN", false)] CN,

        [Workflow("CN Transcript", "CNTranscript", false)] CNTranscript,

        [Workflow("SNP Transcript", "SNPTranscript", false)] SNPTranscript,

        [Workflow("CN Gene", "CNGene", false)] CNGene,

        [Workflow("Unknown Axiom", "UnknownAxiom", false)] UnknownAxiom,

        [Workflow("CN and LOH Basic", "CN_and_LOH_basic", false)] CN_and_LOH_basic,

        [Workflow("CN and LOH Standard GC Correction", "CN_and_LOH_standard_GC_Correction", false)] CN_and_LOH_standard_GC_Correction,

        [Workflow("Legacy", "Legacy", false)] Legacy
    }

    /// <summary>
    /// Describes a step type: its display text, its key as used in the configuration files, and
    /// whether it is shown.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StepTypeAttribute : Attribute
    {
        internal StepTypeAttribute(string description, string name, bool uiShow)
        {
            Description = description;
            Name = name;
            UIShow = uiShow;
        }

        public string Description { get; private set; }

        public string Name { get; private set; }

        public bool UIShow { get; private set; }
    }

    /// <summary>
    /// Describes a workflow type: its display text, the workflow key (Mode) it stands for and
    /// whether it is offered when an analysis configuration lists no workflows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class WorkflowAttribute : Attribute
    {
        internal WorkflowAttribute(string description, string mode, bool uiShow)
        {
            Description = description;
            Mode = mode;
            UIShow = uiShow;
        }

        public string Description { get; private set; }

        public string Mode { get; private set; }

        public bool UIShow { get; private set; }
    }

    /// <summary>
    /// A workflow that can be run: either one listed in an analysis configuration (with workflow
    /// keys) or one of the legacy workflow types.
    /// </summary>
    public class WorkflowMode
    {
        [JsonProperty("name")]
        public string WorkflowName { get; set; }

        [JsonProperty("display")]
        public string DisplayName { get; set; }

        [JsonProperty("displayable")]
        public bool Displayable { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }

        [JsonProperty("show_threshold_settings")]
        public bool ShowThresholdSettings { get; set; }

        /// <summary>
        /// True when the steps and thresholds are selected by this workflow's name (the workflow
        /// keys of the configuration) rather than by the legacy workflow type.
        /// </summary>
        [JsonProperty("has_workflow_keys")]
        public bool HasWorkflowKeys { get; set; }

        /// <summary>
        /// Executables run by the workflow, in order.
        /// </summary>
        [JsonProperty("algorithms")]
        public List<string> Algorithms { get; set; }

        /// <summary>
        /// Files and folders, relative to the output folder, deleted after the run. Null means the
        /// workflow has no list of its own.
        /// </summary>
        [JsonProperty("disk_cleanup")]
        public List<string> DiskCleanup { get; set; }

        /// <summary>
        /// True when this mode is the given workflow type: its name is the type's workflow key or
        /// the type's own name, ignoring case.
        /// </summary>
        public bool IsLegacyEqual(WorkflowType type)
        {
            if (WorkflowName == null)
                return false;
            var attribute = type.GetAttribute<WorkflowAttribute>();
            return (attribute != null && WorkflowName.Equals(attribute.Mode, StringComparison.OrdinalIgnoreCase))
                || WorkflowName.Equals(type.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public static WorkflowMode FromLegacy(WorkflowType type)
        {
            var attribute = type.GetAttribute<WorkflowAttribute>();
            return new WorkflowMode
            {
                WorkflowName = attribute.Mode,
                DisplayName = attribute.Description,
                Displayable = attribute.UIShow,
                Visible = attribute.UIShow,
                ShowThresholdSettings = true,
                HasWorkflowKeys = false
            };
        }

        /// <summary>
        /// Builds the mode for a legacy workflow type name (an older info file stores the type
        /// name, or the workflow key), ignoring case. Unknown names give null.
        /// </summary>
        public static WorkflowMode FromLegacy(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
                return null;
            type = type.Trim();
            WorkflowType parsed;
            if (Enum.TryParse(type, true, out parsed) && Enum.IsDefined(typeof(WorkflowType), parsed))
                return FromLegacy(parsed);
            foreach (WorkflowType item in Enum.GetValues(typeof(WorkflowType)))
            {
                if (type.Equals(item.GetAttribute<WorkflowAttribute>().Mode, StringComparison.OrdinalIgnoreCase))
                    return FromLegacy(item);
            }
            return null;
        }

        public string Serialize()
        {
            return Serialize(this);
        }

        /// <summary>
        /// The form that Deserialize reads; Run Analysis stores the mode so as "last.workflow.mode".
        /// </summary>
        public override string ToString()
        {
            return Serialize();
        }

        /// <summary>
        /// Writes the mode as one line of JSON.
        /// </summary>
        public static string Serialize(WorkflowMode mode)
        {
            return JsonConvert.SerializeObject(mode, Formatting.None);
        }

        /// <summary>
        /// Reads what Serialize wrote. Text that is not JSON is taken as a legacy workflow type
        /// name. Null or blank text gives null.
        /// </summary>
        public static WorkflowMode Deserialize(string mode)
        {
            if (string.IsNullOrWhiteSpace(mode))
                return null;
            if (!mode.TrimStart().StartsWith("{"))
                return FromLegacy(mode);
            return JsonConvert.DeserializeObject<WorkflowMode>(mode);
        }

        /// <summary>
        /// Two modes are equal when their workflow names match, ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as WorkflowMode;
            if (other == null)
                return false;
            return string.Equals(WorkflowName, other.WorkflowName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return WorkflowName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(WorkflowName);
        }
    }
}
