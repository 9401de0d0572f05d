/*
 * Holds the column keys of a copy number report: per-sample QC values and pass flags, control use
 * and CN tuning, raw and corrected metric variants, and display labels for plate-level counts.
 */
namespace DataAccess.Constants
{
    public static class AxiomCnReportColumnKeys
    {
        /// <summary>
        /// This key has the same text as CNRegionTableKeys.CelFilesKey.
        /// </summary>
        public const string sample = "cel_files";
        public const string Controlchosen = "Control chosen";
        public const string MAPD = "MAPD";
        public const string CNpassesMAPD = "CN passes MAPD";
        public const string WavinessSD = "WavinessSD";
        public const string CNpassesWavinessSD = "CN passes WavinessSD";
        public const string CNpassesQC = "CN passes QC";
        public const string Controlused = "Control used";
        public const string NumberofcontrolsforCNtuning = "Number of controls for CN tuning";
        public const string CNtunedusingcontrols = "CN tuned using controls";
        public const string MAPD_raw = "MAPD-Raw";
        public const string WavinessSD_raw = "WavinessSD-Raw";
        public const string MAPDc = "MAPDc";
        public const string WavinessSDc = "WavinessSDc";
        /// <summary>
        /// The _Display constants are display labels; the last two repeat the text of
        /// NumberofcontrolsforCNtuning and CNtunedusingcontrols.
        /// </summary>
        public const string PlateCNQCNumFilesAnalyzed_Display = "Number of files analyzed";
        public const string PlateNumberofSamplesFailingCNQC_Display = "Number of samples failing CNQC";
        public const string PlateNumberofSamplesPassingCNQC_Display = "Number of samples passing CNQC";
        public const string PlateNumberofControlsAnalyzedCNQC_Display = "Number of controls analyzed";
        public const string PlateNumberofControlsFailingCNQC_Display = "Number of controls failing CNQC";
        public const string PlateNumberofControlsforCNtuning_Display = "Number of controls for CN tuning";
        public const string PlateCNtunedusingcontrols_Display = "CN tuned using controls";
    }
}
