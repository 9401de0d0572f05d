#region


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

        [StepType( "CN Sample QC", "Cn_sample_qc", false )] CnSampleQc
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

        Stopped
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

        [Workflow("CN Sample QC", "Cn_sample_qc", false)] Cn_sample_qc
    }
}
