/*
 * A string column named Results that rates each row's concordance value as Low, Marginal or High.
 * The constructor copies the float at the given value index of every row into an array. The nested
 * retriever then finds a row's float by RowIndex and compares it with thresholds that the owning
 * table sets after construction.
 */
using System.Collections.Generic;
using DataAccess.Services;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Concordance
{
    public class ResultColumnVM : ColumnVM
    {
        private readonly ConcordanceResultRetriever _concordanceResultRetriever;

        public ResultColumnVM(IDialogService dialogService, IAnalysisResult analysisResult, IReadOnlyList<RowVM> fullCollection, int index = 4) : base("Results", "Results", SupportedColumnValueType.String, dialogService, analysisResult)
        {
            int length = fullCollection.Count;
            float[] concordanceValue = new float[length];
            for (int ii = 0; ii < length; ii++)
            {
                // The cast unboxes, so each value at this index must be a boxed float; any other
                // type throws InvalidCastException.
                concordanceValue[ii] = (float)fullCollection[ii].Values[index];
            }
            _concordanceResultRetriever = new ConcordanceResultRetriever(concordanceValue);
        }

        public override ColumnType ColumnType => ColumnType.Normal;

        /// <summary>
        /// The copy shares the rating of this column, so both follow the same thresholds.
        /// </summary>
        public override ColumnVM Clone()
        {
            return (ColumnVM)MemberwiseClone();
        }

        public override IValueRetriever<string> GetStringValueRetriever()
        {
            return _concordanceResultRetriever;
        }

        private class ConcordanceResultRetriever : IThresholdValueRetriever
        {
            private readonly float[] _values;

            public ConcordanceResultRetriever(float[] values)
            {
                this._values = values;
            }

            public bool TryGetValue(RowVM row, out string value)
            {
                // RowIndex must fall within the array built at construction; rows added later have
                // no entry.
                float concordanceValue = this._values[row.RowIndex];
                // Both bounds are inclusive. With thresholds 95 and 98, the value 95 gives Low, 97
                // and 98 give Marginal, and 98.5 gives High. Until the thresholds are set they are
                // both 0, so any positive value rates High.
                value = concordanceValue <= this.LowThreshold ? "Low" :
                    concordanceValue <= this.HighThreshold ? "Marginal" :
                    "High";
                return true;
            }

            public double LowThreshold { get; set; }

            public double HighThreshold { get; set; }
        }
    }
}
