namespace DataAccess.Constants
{
    /// <summary>
    /// The constants for the workflow info meta data.
    /// </summary>
    public static class WorkflowInfoConstants
    {
        /// <summary>
        /// Name of the workflow metadata file; the names below are plain file names with no folder
        /// prefix, unlike most paths in SuitcaseConstants.
        /// </summary>
        public const string WorkflowInfoHeader = "WorkflowInfo.xml";

        /// <summary>
        /// Same file names as in SuitcaseConstants.ANALYSIS_CONFIGURATION and
        /// THRESHOLD_CONFIGURATION but without the data folder prefix.
        /// </summary>
        public const string AnalysisConfiguration = "AnalysisConfiguration.analysis_settings";
        public const string ThresholdConfiguration = "AnalysisConfiguration.threshold_settings";

        /// <summary>
        /// Differs in name from SuitcaseConstants.SAMPLE_INFO (sample_info.txt), so the two
        /// constants cannot be used in place of each other.
        /// </summary>
        public const string SampleInfo = "SampleInfo.txt";
        public const string SampleInfoBin = "SampleInfo.bin";

        /// <summary>
        /// List of input CEL files for a workflow run.
        /// </summary>
        public const string CELFileList = "CelFileList.txt";

        /// <summary>
        /// Sample QC step
        /// </summary>
        public const string Step_SampleQC = "sample_qc";

        /// <summary>
        /// Genotyping step
        /// </summary>
        public const string Step_Probeset_Genotyping = "probeset_genotyping";

        /// <summary>
        /// SNP QC step
        /// </summary>
        public const string Step_SnpQC = "snp_qc";

        /// <summary>
        /// PS Supplemental step
        /// </summary>
        public const string Step_PS_Supplemental = "ps_supplemental";

        /// <summary>
        /// CN_Sample QC step
        /// </summary>
        public const string Step_Cn_SampleQc = "cn_sample_qc";

        /// <summary>
        /// Step generic
        /// </summary>
        public const string Step_Generic = "general_analysis";

        /// <summary>
        /// Step CNDiscovery Region QC
        /// </summary>
        public const string StepDiscoveryRegionQc = "cn_discovery_region_qc";

        /// <summary>
        /// Step copy number reference file
        /// </summary>
        public const string Step_GenericReference = "copynumber_ref_file";

        /// <summary>
        /// Copy Number Discovery Step
        /// </summary>
        public const string Step_CopyNumberDiscovery = "copy_number_discovery";

        /// <summary>
        /// Copy Number Fixed Step
        /// </summary>
        public const string Step_CopyNumberFixed = "copy_number_fixed";

        /// <summary>
        /// Multi-allelic SNP QC step
        /// </summary>
        public const string Step_MA_SnpQC = "MA_SNP_qc";

        /// <summary>
        /// Step CN reference QC
        /// </summary>
        public const string Step_CN_RefQC = "cn_ref_qc";

        /// <summary>
        /// Step multi plate normalization
        /// </summary>
        public const string Step_Multi_Plate = "multi_plate_norm";

        /// <summary>
        /// For building copy number reference.
        /// </summary>
        public const string WorkflowCopynumberCreation = "copynumber_ref_creation";

        /// <summary>
        /// For building copy number reference.
        /// </summary>
        public const string WorkflowInitialCopynumberCreation = "initial_copynumber_ref_creation";

        /// <summary>
        /// For building copy number reference.
        /// </summary>
        public const string WorkflowBestPracticesCopynumberCreation = "best_practices_copynumber_ref_creation";

        /// <summary>
        /// For building copy number reference.
        /// </summary>
        public const string WorkflowBestPracticesCopynumberCreationStep2 = "best_practices_copynumber_ref_creation_step2";

        /// <summary>
        /// Workflow Automated QC
        /// </summary>
        public const string WorkflowAutomatedQC = "automated_qc";

        /// <summary>
        /// Workflow sample QC meta step.
        /// </summary>
        public const string WorkflowSampleQC = "sample_qc";

        /// <summary>
        /// Workflow summary only.
        /// </summary>
        public const string WorkflowSummaryOnly = "summary_only";

        /// <summary>
        /// Workflow Genotyping
        /// </summary>
        public const string WorkflowProbesetGenotyping = "probeset_genotyping";

        /// <summary>
        /// Workflow SNP QC
        /// </summary>
        public const string WorkflowSNPQC = "snp_qc";

        /// <summary>
        /// Workflow Ps Supplemental
        /// </summary>
        public const string WorkflowPsSupplemental = "ps_supplemental";

        /// <summary>
        /// Workflow OTV : Off-Target Variant (OTV) Caller
        /// </summary>
        public const string WorkflowOTV = "otv";

        /// <summary>
        /// Workflow Sample Quality Control for copy number.
        /// </summary>
        public const string WorkflowCNSampleQC = "Cn_sample_qc";

        /// <summary>
        /// Workflow Completion of Genotyping & CN in a single run.
        /// </summary>
        public const string WorkflowDual = "dual";

        /// <summary>
        /// Workflow Copy Number Discovery.
        /// </summary>
        public const string WorkflowCopyNumberDiscovery = "copy_number_discovery";

        /// <summary>
        /// Workflow Copy Number Fixed.
        /// </summary>
        public const string WorkflowCopyNumberFixed = "copy_number_fixed";

        /// <summary>
        /// Temporary file names used while sample attributes are handled.
        /// </summary>
        public const string Temp_SampleAttributesFile = "sampleAttributesFile.txt";
        public const string Temp_ArrSampleAttributeZip = "arrSampleAttributeZip.zip";

        /// <summary>
        /// Same file name as SuitcaseConstants.INBRED_FILE without the data folder prefix.
        /// </summary>
        public const string InbredFile = "Inbred.txt";

        /// <summary>
        /// Marker name used for custom references.
        /// </summary>
        public const string CustomRefs = "custom";

        /// <summary>
        /// Minimum total sample count for building a copy number reference; it equals the male plus
        /// female minimums (40 + 40 = 80).
        /// </summary>
        public const int minSamplesForRefCreation = 80;
        public const int minSampleForRefCreation_Male = 40;
        public const int minSampleForRefCreation_Female = 40;
        /// <summary>
        /// Compile-time defaults; since these are const, changing them needs a rebuild of every
        /// assembly that references them.
        /// </summary>
        public const bool DeleteRefModelBatch = true;
        public const bool DiskCleanup = true;
        public const bool DumpPCAPoints = false;

        /// <summary>
        /// File Name for workflow settings.
        /// </summary>
        public const string WorkflowSettingsFileName = "workflowSettings.json";
    }
}
