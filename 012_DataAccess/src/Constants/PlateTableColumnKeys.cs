/*
 * Supplies the column keys of the plate table in snake_case, followed by header text for ten of
 * them. A key and its label are tied only by the _Display suffix on the C# name. Nothing links
 * them in code, so renaming the text of one leaves the other unchanged. Being const, both kinds of
 * value are compiled into referencing assemblies.
 */
namespace DataAccess.Constants
{
    public static class PlateTableColumnKeys
    {
        /// <summary>
        /// Four keys have no _Display partner: PlateQCAverageCallRateWarning,
        /// PlateCNQCNumFilesAnalyzed, Ctrl_min_concordance and Ctrl_min_snp_comparisons.
        /// </summary>
        public const string PlateQCAverageCallRateWarning = "plate_qc_average_call_rate_warning";
        public const string PlateBarcode = "plate_barcode";
        public const string PlateQCResult = "plate_qc_result";
        public const string PlateQCPercentSamplesPassed = "plate_qc_percentsamplespassed";
        public const string PlateQCAverageCallRate = "plate_qc_averagecallrate";
        public const string PlateNumOfFiles = "plate_num_of_files";
        public const string PlateNumOfFilesFailedDishQC = "plate_num_of_files_failed_dish_qc";
        public const string PlateNumOfFilesFailedQCCallRate = "plate_num_of_files_failed_qc_call_rate";
        public const string PlateNumOfSamplesPassed = "plate_num_of_samples_passed";
        public const string Plate_number_of_controls_found = "plate_number_of_controls_found";
        public const string Plate_controls_in_normal_wells = "plate_controls_in_normal_wells";
        public const string PlateCNQCNumFilesAnalyzed = "plate_cnqc_number_of_files_analyzed";
        /// <summary>
        /// These two start with "ctrl_" rather than "plate_", so a filter on the plate_ prefix
        /// skips them.
        /// </summary>
        public const string Ctrl_min_concordance = "ctrl_min_concordance";
        public const string Ctrl_min_snp_comparisons = "ctrl_min_snp_comparisons";


        /// <summary>
        /// The labels are free text with spaces and capitals, so they cannot stand in for the
        /// snake_case keys above. For example, PlateQCResult_Display is only "Result".
        /// </summary>
        public const string PlateBarcode_Display = "Plate Barcode";
        public const string PlateQCResult_Display = "Result";
        public const string PlateQCPercentSamplesPassed_Display = "Percent of passing samples";
        public const string PlateQCAverageCallRate_Display = "Average call rate for passing samples";
        public const string PlateNumOfFiles_Display = "Number of files in a batch";
        public const string PlateNumOfFilesFailedDishQC_Display = "Number of files failing dish QC";
        public const string PlateNumOfFilesFailedQCCallRate_Display = "Number of files failing QC Call rate";
        public const string PlateNumOfSamplesPassed_Display = "Number of samples that passed";
        public const string Plate_number_of_controls_found_Display = "Number of controls found";
        public const string Plate_controls_in_normal_wells_Display = "Controls in normal wells";
    }
}
