using AGATHA_Resources;
using AGATHA_Resources.Common;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.Column
{
    /// <summary>
    /// The VM for the table column containing string type data.
    /// </summary>
    public class StringNormalColumnVM : NormalColumnVM<string>
    {
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="columnKey"></param>
        /// <param name="columnName"></param>
        /// <param name="dialogService"></param>
        /// <param name="analysisResult"></param>
        /// <param name="columnValues"></param>
        public StringNormalColumnVM(string columnKey, string columnName, IDialogService dialogService,
            IAnalysisResult analysisResult, string[] columnValues)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
        }
    }
}
