using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Groups the plotted samples of a marker by their call. Each group's index is the genotype's
    /// palette slot, so the colours of points, ellipses and legend agree. While the table shows
    /// filtered rows only, rows that fail the filter join no group.
    /// </summary>
    public class GenotypeGroupManager : GroupManagerVM
    {
        private readonly SNPDataCollection _dataCollection;
        private readonly IRowsSource _rowsSource;
        private readonly string[] _genotypes;
        private Dictionary<RowVM, int> _groupIndexByRow;

        public GenotypeGroupManager(SNPDataCollection dataCollection, IRowsSource rowsSource, string[] genotypes)
        {
            _dataCollection = dataCollection;
            _rowsSource = rowsSource;
            _genotypes = genotypes;
            UpdateGroups(dataCollection.Select(d => d.Row).ToList());
        }

        public override int GetGroupIndex(RowVM row)
        {
            return row != null && _groupIndexByRow.TryGetValue(row, out int index) ? index : -1;
        }

        public override void UpdateGroups(List<RowVM> collection)
        {
            var rows = new HashSet<RowVM>(collection);
            var groups = _genotypes.ToDictionary(g => g, g => new SimpleCustomGroup(g, GenotypeToGroupIndexConverter.Convert(g, _genotypes)));
            _groupIndexByRow = new Dictionary<RowVM, int>(_rowsSource.RowsCount);

            foreach (var data in _dataCollection)
            {
                if (data.Row == null || !rows.Contains(data.Row))
                    continue;
                if (_rowsSource.ShowFilteredOnly && !data.Row.PassedFilter)
                    continue;
                if (data.Data.Call == null || !groups.TryGetValue(data.Data.Call, out var group))
                    continue;

                group.AddRow(data.Row);
                _groupIndexByRow[data.Row] = group.GroupIndex;
            }

            Groups = _genotypes.Select(g => (CustomGroup)groups[g]).ToList();
        }
    }
}
