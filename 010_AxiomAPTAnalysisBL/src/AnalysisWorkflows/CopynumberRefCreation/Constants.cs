/*
 * Holds the folder names, file names, extensions and step names shared by the copy-number
 * reference workflow. The contexts and steps combine them with the workflow's output or library
 * folder to build paths.
 */
namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation
{
    public static class Constants
    {
        /// <summary>
        /// Subfolder of the workflow output path. The contexts build paths such as
        /// &lt;OutputPath&gt;\CNRef\fixed_cnregion.ref_calls.txt from it, and FinishStep prunes it
        /// on disk cleanup.
        /// </summary>
        public const string REF_FOLDER = "CNRef";
        public const string CN_DATA_FOLDER = "CNData";
        public const string QC_FOLDER = "QC";
        public const string TEMP_FOLDER = "Temp";
        public const string LOG_FOLDER = "Logs";
        public const string AXIOM_ANALYSIS_SUITE_DATA_FOLDER = "AxiomAnalysisSuiteData";
        public const string CN_REF_CEL_FILES = "cn_ref_cel_files.txt";
        public const string CN_REPORT_FILE_NAME = "AxiomCNVMix.report.txt";
        public const string SNP_REF_LIB_FILE_EXT = "signatureSNPs.refs.txt";
        public const string SNP_CALLS_FILE_NAME = "AxiomSS1.calls.txt";
        public const string SNP_CONFIDENCES_FILE = "AxiomSS1.confidences.txt";
        public const string CEL_HEADERS_FILE = "cel_headers.txt";
        public const string SampleNameLookupFileName = "SampleNameLookup.txt";
        public const string CN_REGIONS_REFCALLS_EXT = "cn_region_refcalls";
        public const string REF_PLATE_MAP_FILE_EXT = "plate_map.txt";
        public const string CN_MODELS_TEMPLATE_EXT = "cn_models_template";
        /// <summary>
        /// These names are compared case-insensitively with analysis config step names, and
        /// FinishStep compares the best-practices one with the workflow mode name, so they must
        /// match the names used there.
        /// </summary>
        public const string INITIAL_COPYNUMBER_REF_CREATION_STEP_NAME = "initial_copynumber_ref_creation";
        public const string BEST_PRACTICES_COPYNUMBER_REF_CREATION_STEP_NAME = "best_practices_copynumber_ref_creation";
        public const string TEMP_REF_APT_FILE = "TempRefCreation.APT2Input";
        public const string TEMP_REF_LOG_FILE = "TempRefCreationAPT2.log";
        public const string FULL_REF_APT_FILE = "RefCreation.APT2Input";
        public const string CNVMIX_CN_QC_SUMMARY_FILE = "CNVmixUtil.cnregions.qc.txt";
        public const string DATA_SIGNATURE_ANALYSIS_FILE = "data_signature_analysis.txt";
        public const string SIGNATURE_ANALYSIS_FILE = "signature_analysis.txt";
        public const string FULL_CN_REPORT_FILE_NAME = "FixRegionReference.cnref_qc_report.txt";
        public const string TEMP_CN_REPORT_FILE_NAME = "TempReference.cnref_qc_report.txt";

        /// <summary>
        /// Unlike the const members above, these are static fields read at run time, not
        /// compile-time constants.
        /// </summary>
        public static string OUT_CEL_FILE_PLATE_ID = "plate_id_cel_list.txt";
        public static string FIXED_REGIONS_CALLS_FILE = "fixed_cnregion.ref_calls.txt";
        public static string CN_REF_NORMALS = "cnregion.ref_normals.txt";
        /// <summary>
        /// A relative path with a Windows separator, meant to be joined to a base folder, e.g.
        /// Path.Combine(output, this) gives output\CNRef\cnregion.normal_report.txt.
        /// </summary>
        public static string CN_REGION_NORMAL_REPORT_FILE_NAME = REF_FOLDER + "\\" + "cnregion.normal_report.txt";
        public static string GENERIC_CN_REGION_NAME = "GENERIC";
    }
}
