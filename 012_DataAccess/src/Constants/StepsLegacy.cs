namespace DataAccess.Constants
{
    /**
     * The type of each step in legacy Process Analysis
     */
    public enum StepsLegacy
    {
        /// <summary>
        /// The attribute string is the step type name; member order and names may be used
        /// elsewhere, so add new steps without renaming these strings.
        /// </summary>
        [StepsTypeLegacy("sample_qc")] StepsSampleQc,
        [StepsTypeLegacy("probeset_genotyping")] StepProbesetGenotyping,
        [StepsTypeLegacy("snp_qc")] StepSnpQc,
        [StepsTypeLegacy("ps_supplemental")] StepPsSupplemental,
        [StepsTypeLegacy("cn_sample_qc")] StepCnSampleQc
    }
}
