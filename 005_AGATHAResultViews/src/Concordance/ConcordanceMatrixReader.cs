using System.Collections.Generic;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Lays a concordance set out as a sample-by-sample matrix: one row and one float column per
    /// sample, holding the pair's concordance percentage (100 on the diagonal, NaN for a pair that
    /// was not compared).
    /// </summary>
    public class ConcordanceMatrixReader : CollectionTableReader, IConcordanceMatrixReader
    {
        public void Initialize(ConcordanceSet concordanceSet, IList<string> sampleNames)
        {
            base.Initialize(ConcordanceNames.IndexColumnKey);

            Columns = sampleNames.Select((name, index) => (ITableColumn)new TableColumn<float>(name, index)).ToArray();

            for (int row = 0; row < sampleNames.Count; row++)
            {
                var values = new object[sampleNames.Count];
                for (int col = 0; col < sampleNames.Count; col++)
                {
                    ConcordanceInfo info;
                    if (row == col)
                        values[col] = 100f;
                    else if (concordanceSet.TryGet(sampleNames[row], sampleNames[col], out info))
                        values[col] = info.ConcordancePercent;
                    else
                        values[col] = float.NaN;
                }
                _rows.Add(new TableRow(sampleNames[row], values, row));
            }
            _rowEnum = _rows.GetEnumerator();
        }
    }
}
