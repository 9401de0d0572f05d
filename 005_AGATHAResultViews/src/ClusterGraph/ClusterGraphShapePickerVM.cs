/*
 * Extends the shape picker so that, when no column is chosen, shapes follow the genotype calls of
 * the current SNP data. The distinct calls feed a genotype group manager that works over the
 * table's rows. Setting DataCollection rebuilds the shape manager, so a new SNP takes effect at
 * once. While no collection is set, no genotype manager is made.
 */
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Shape picker of the cluster graph: with no shape column picked, samples take the shape of
    /// their genotype.
    /// </summary>
    public class ClusterGraphShapePickerVM : ShapePickerVM
    {
        private SNPDataCollection _dataCollection;
        private readonly GenotypesEnumerator _genotypesEnumerator;

        public ClusterGraphShapePickerVM(ITableVM table)
            : base(table, "Genotype")
        {
            _genotypesEnumerator = new GenotypesEnumerator();
            IsRowValid = CheckRow;
        }

        public SNPDataCollection DataCollection
        {
            get { return _dataCollection; }
            set
            {
                _dataCollection = value;
                UpdateShapeManager();
            }
        }

        private bool CheckRow(RowVM row)
        {
            // LastSortIndex is used as the row's position in HasData. Rows with a negative or
            // out-of-range index, or with no data, are invalid, and so is every row while no
            // collection is set.
            return DataCollection != null && row.LastSortIndex >= 0 && row.LastSortIndex < DataCollection.HasData.Length &&
                   DataCollection.HasData[row.LastSortIndex];
        }

        protected override ShapeManagerVM CreateShapeManager(ColumnVM column)
        {
            if (column != null)
                return base.CreateShapeManager(column);
            if (DataCollection == null)
                return null;

            var genotypes = _genotypesEnumerator.EnumerateDistinctGenotypes(DataCollection.GetCalls());
            return new GenotypeShapeManagerVM(new GenotypeGroupManager(DataCollection, new TableVMRowsSource(_table), genotypes));
        }
    }
}
