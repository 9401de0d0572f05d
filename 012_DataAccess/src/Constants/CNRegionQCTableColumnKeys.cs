/*
 * Holds the column names of a per-region CN QC table: four status columns, a rate for each check,
 * and minimum columns for three of the rates (all but the plate inlier rate).
 */
namespace DataAccess.Constants
{
    public static class CNRegionQCTableColumnKeys
    {
        /// <summary>
        /// ID has the same text as CNRegionTableKeys.CNRegion and SummaryIndexColumn.
        /// </summary>
        public const string ID = "CN Region";
        public const string ClusterSolutionStatus = "Cluster solution status";
        public const string IntegerRateStatus = "Integer rate status";
        public const string PlateInlierStatus = "Plate inlier status";
        public const string ConcordanceStatus = "Concordance status";
        public const string ClusterSolutionRate = "Cluster solution rate";
        public const string MinimumSolutionRate = "Minimum solution rate";
        public const string IntegerCNRawRate = "Integer CN_Raw rate";
        public const string MinimumIntegerCNRawRate = "Minimum integer CN_Raw rate";
        public const string PlateInlierRate = "Plate inlier rate";
        public const string Concordance = "Concordance";
        public const string MinimumConcordance = "Minimum concordance";
    }
}
