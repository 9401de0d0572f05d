/*
 * Application-wide names: folder and file names, executable names, a mutex name, a settings key
 * and the file format versions the code recognizes.
 */
using System.Collections.Generic;

namespace DataAccess.Constants
{
    public static class AppConstants
    {
        /// <summary>
        /// Every process that opens a named mutex with this same string shares one mutex.
        /// </summary>
        public const string SETUP_INIT_MUTEX_NAME = "AGATHA_SETUP_INIT_FILE_MUTEX";
        public const string APPLICATION_NAME = "Axiom Analysis Suite";
        public const string APPLICATION_ROOT_FOLDER_NAME = "AxiomAnalysisSuite";
        public const string APPLICATION_FOLDER_NAME = "Application";

        public const string LOG_FOLDER_NAME = "Log";
        public const string TEMP_FOLDER_NAME = "Temp";
        public const string TEMP_ATTRIBUTES_FOLDER_NAME = "ATTRIBUTES";
        public const string DEFUALT_OUTPUT_FOLDER_NAME = "Output";
        public const string DEFAULT_LIBRARY_FOLDER_NAME = "Library";
        public const string DEFAULT_EXPORT_FOLDER_NAME = "Export";
        public const string PROFILE_FOLDER_NAME = "Profiles";
        public const string WORKFLOW_FOLDER_NAME = "Workflows";
        public const string ANALYSIS_CONFIG_FOLDER_NAME = "AnalysisConfigs";
        public const string THRESHOLD_CONFIG_FOLDER_NAME = "ThresholdConfigs";
        public const string CONCORDANCE_LOG_FILE_NAME = "Concordance.log";

        /// <summary>
        /// This equals the last entry of CURRENT_SUPPORTED_VERSIONS, so the current version is
        /// accepted by that set.
        /// </summary>
        public const string CURRENT_FILE_VERSION = "2.0";
        public const string AAS_VERSION = "5.2";

        /// <summary>
        /// The HashSet uses the default comparer, so a version matches only as the exact string:
        /// "2.0" is found, but "2" and "2.00" are not.
        /// </summary>
        public static readonly HashSet<string> CURRENT_SUPPORTED_VERSIONS = new HashSet<string>()
        {
            "1.0",
            "1.1",
            "2.0"
        };


        public const string LOCK_FILE_NAME = "locked";
        public const string VIEWER_EXE = "AxiomAnalysisSuiteViewer.exe";
        public const string ANALYSIS_SUITE_EXE = "AxiomAnalysisSuite.exe";

        public const string TEMP_SETTINGS_FILENAME = "temp.settings";
        public const string HIDE_SNP_QC_CLASSIFICATION_SETTING = "HideSNPQCClassification";
    }
}
