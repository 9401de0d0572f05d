/*
 * Holds string constants that give fixed names to the literal keys and names used for workflow and
 * APT parameters, so code can refer to one name instead of repeating the strings.
 */
namespace AxiomAPTAnalysisBL
{
    internal class WorkflowParameterMapping
    {
        /// <summary>
        /// Most values are lower-case and hyphenated, but later ones use other casings and an
        /// underscore, so each must be matched exactly as written.
        /// </summary>
        public const string CelsTxtFile = "cel-files";
        public const string Guid = "guid";
        public const string LibraryFilePath = "analysis-files-path";
        public const string MetaDataInfo = "meta-data-info";
        public const string APTOutputFolder = "out-dir";
        public const string OutputFolder = "outputFolder";
        public const string ProductName = "product-name";
        public const string ProductVersion = "product-version";
        public const string ProgramCompany = "program-company";
        public const string ProgramName = "program-name";
        public const string ProgramVersion = "program-version";
        public const string APTLogFile = "log-file";
        public const string APTOutFile = "out-file";
        /// <summary>
        /// APTOutFile and APTOutputFile hold different strings, "out-file" and "output-file", so
        /// one cannot stand in for the other.
        /// </summary>
        public const string APTOutputFile = "output-file";
        public const string APTInputFile = "input-file";
        public const string CreatedOn = "CreatedOn";
        public const string ExecutableName = "executableName";
        public const string APTParameterSet = "ParameterSet";
        public const string APTParameterFile = "ParameterFile";
        public const string APTParameter = "Parameter";
        public const string APTParameters = "Parameters";
        public const string APTParamcurrentValue = "currentValue";
        public const string APTParamName = "name";
        public const string APTNodeName = "analysis";
        /// <summary>
        /// The underscore in "cel_files" makes this a different key from CelsTxtFile's "cel-files".
        /// </summary>
        public const string APTParamCel_files = "cel_files";
    }
}
