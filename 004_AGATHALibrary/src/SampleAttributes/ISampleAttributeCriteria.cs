using DataAccess.Interfaces;


namespace AGATHA_Library.SampleAttributes
{
    /// <summary>
    /// A check over sample attributes that is fed rows from the base table and then from the
    /// imported attributes table. Check fills in CheckResult and ErrorMessage.
    /// </summary>
    public interface ISampleAttributeCriteria
    {
        /// <summary>
        /// Contains the check result
        /// </summary>
        bool CheckResult { get; }
        /// <summary>
        /// Contains the error message if check failed
        /// </summary>
        string ErrorMessage { get; }

        bool InitializeAttributesReader(ITableReader tr);

        void PreapareAttributesRow(ITableRow row);
        bool Check();
        bool InitializeBaseTableReader(ITableReader baseTableReader);
        void PreapareBaseTableRow(ITableRow row);
    }
}
