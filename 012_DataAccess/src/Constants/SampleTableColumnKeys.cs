/*
 * Names the columns of the sample table: identity and plate fields, computed sex and gender, call
 * and het rates, file references, saturation and copy-number results. Three values alias
 * ParameterKeys. Others follow the qc_ and sample_attribute_ prefixes defined here but are written
 * out as literals, so they do not track those prefixes.
 */
namespace DataAccess.Constants
{
    public static class SampleTableColumnKeys
    {
        public const string ID = "SampleID";

        /// <summary>
        /// These alias ParameterKeys, so the sample-table column and the parameter key are the same
        /// string and change together.
        /// </summary>
        public const string PlateBarcode = ParameterKeys.PLATE_BARCODE;
        public const string WellPosition = ParameterKeys.WELL_POSITION;

        public const string PassFail = "Pass/Fail";

        /// <summary>
        /// Each QC_ key equals QC_Prefix plus its plain partner, for example "qc_" + "call_rate"
        /// gives QC_CallRate. Because they are literals, changing QC_Prefix alone leaves them as
        /// they are.
        /// </summary>
        public const string QC_ComputedSex = "qc_computed_sex";
        public const string QC_ComputedGender = "qc_computed_gender";
        public const string ComputedSex = "computed_sex";
        public const string ComputedGender = "computed_gender";
        public const string CallRate = "call_rate";
        public const string HetRate = "het_rate";
        public const string HomRate = "hom_rate";

        /// <summary>
        /// This equals SAMPLE_ATTRIBUTE_PREFIX plus
        /// SampleTableSpecialAttributeColumnKeys.AlternativeSampleNameColumnDisplayName, i.e.
        /// "sample_attribute_" + "Alternate Sample Name".
        /// </summary>
        public const string AlternateSampleName = "sample_attribute_Alternate Sample Name";

        public const string QC_Prefix = "qc_";
        /// <summary>
        /// QC_Prefix_Display ends in a space where QC_Prefix ends in an underscore.
        /// </summary>
        public const string QC_Prefix_Display = "QC ";
        public const string SAMPLE_ATTRIBUTE_PREFIX = "sample_attribute_";

        public const string CelFileName = "cel_files";
        public const string CelFilePath = "cel_filepath";
        public const string CelFileIdentifer = "cel_file_identifier";
        public const string ArrayID = ParameterKeys.ARRAY_ID;

        public const string Snpid = "SNPID";
        public const string SampleColumnDisplayName = "Sample Filename";

        public const string DishQC = "axiom_dishqc_DQC";

        /// <summary>
        /// The sex and gender variants differ only in the last word of the value.
        /// </summary>
        public const string CnProbechrXYratio_genderCol = "cn-probe-chrXY-ratio_gender";
        public const string CnProbechrXYratio_sexCol = "cn-probe-chrXY-ratio_sex";

        public const string QC_CallRate = "qc_call_rate";
        public const string QC_Het_Rate = "qc_het_rate";
        public const string Saturation_GC = "saturation_GC";
        public const string Saturation_AT = "saturation_AT";

        public const string UserColor = "user_color";

        public const string MAPD = "MAPD";

        /// <summary>
        /// From here on, the values are labels with spaces and capitals rather than snake_case
        /// keys.
        /// </summary>
        public const string ControlChosen = "Control chosen";
        public const string CNPassesMAPD = "CN passes MAPD";
        public const string CNPassesWavinessSD = "CN passes WavinessSD";
        public const string WavinessSD = "WavinessSD";
        public const string CNPassesQC = "CN passes QC";
        public const string ControlUsed = "Control used";
        public const string NumberOfControlsForCNTuning = "Number of controls for CN tuning";
        public const string CNTunedUsingControls = "CN tuned using controls";

        public const string CountOfCn0Segments = "Count of CN 0 Segments";
        public const string CountOfCn1Segments = "Count of CN 1 Segments";
        public const string CountOfCn2Segments = "Count of CN 2 Segments";
        public const string CountOfCn3Segments = "Count of CN 3 Segments";
        public const string AutosomePercentLOH = "Autosome % LOH";

        /// <summary>
        /// MAPD, MAPD-Raw and MAPDc are three separate columns, and so are WavinessSD,
        /// WavinessSD-Raw and WavinessSDc.
        /// </summary>
        public const string MAPD_raw = "MAPD-Raw";
        public const string WavinessSD_raw = "WavinessSD-Raw";

        public const string MAPDc = "MAPDc";
        public const string WavinessSDc = "WavinessSDc";

        public const string UsedInReference = "Used in Reference";
    }
}
