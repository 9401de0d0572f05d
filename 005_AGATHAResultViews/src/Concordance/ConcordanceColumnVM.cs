/*
 * A float column for concordance values: numeric access comes from the base class, while text is
 * produced by passing those floats through a ConcordanceStringConverter built with the "G" format.
 */
using DataAccess.Services;

namespace AGATHA_ResultViews.Concordance
{
    public class ConcordanceColumnVM : AGATHA_ResultViews.Table.Column.FloatNormalColumnVM
    {
        public ConcordanceColumnVM(string columnKey, string columnName, IDialogService dialogService, IAnalysisResult analysisResult, float[] columnValues, double defaultWidth = 60)
            : base(columnKey, columnName, dialogService, analysisResult, columnValues)
        {
            this.DefaultWidth = defaultWidth;
        }

        public override Table.IValueRetriever<string> GetStringValueRetriever()
        {
            var converter = new ConcordanceStringConverter("G");
            return new Table.ColumnValueRetrieverWithConverter<string, float>(GetFloatValueRetriever(), converter);
        }

        /// <summary>
        /// Read-only and set once in the constructor, so it is 60 unless a caller passes a width;
        /// ConcordanceTableVM passes 80.
        /// </summary>
        public override double DefaultWidth { get; }
    }
}
