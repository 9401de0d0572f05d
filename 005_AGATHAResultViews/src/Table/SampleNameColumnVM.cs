/*
 * Supplies the sample or experiment name column, a string column built exactly like its base that
 * differs from it only in its default width.
 */
using AGATHA_ResultViews.Table.Column;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// The column for the sample / experiment name.
    /// </summary>
    public class SampleNameColumnVM : StringNormalColumnVM
    {
        /// <inheritdoc />
        public SampleNameColumnVM(string columnKey, string columnName, IDialogService dialogService,
            IAnalysisResult analysisResult, string[] columnValues) : 
            base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }

        /// <summary>
        /// Returns a constant 250, overriding the base column's default width.
        /// </summary>
        public override double DefaultWidth { get { return 250; } }
    }
}
