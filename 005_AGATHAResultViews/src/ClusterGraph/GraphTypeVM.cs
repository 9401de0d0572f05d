/*
 * Offers three graph types as items and keeps the selected item in step with the ClusterGraphVM's
 * GraphType. Construction reads the current type to pick the starting item. After that, setting
 * SelectedGraphType writes the chosen type back to the ClusterGraphVM and raises PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AGATHA_Resources;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class GraphTypeVM : BaseVM
    {
        public ObservableCollection<GraphTypeItemVM> GraphTypes { get; set; }

        private readonly ClusterGraphVM _clusterGraphVM;

        private GraphTypeItemVM _selectedGraphType;
        public GraphTypeItemVM SelectedGraphType
        {
            get => _selectedGraphType;
            set
            {
                // Choosing the same item again does nothing, so no update or notification is sent.
                if (Equals(value, _selectedGraphType))
                {
                    return;
                }

                _selectedGraphType = value;
                UpdateGraphTypeOnClusterGraphVM(value);
                OnPropertyChanged();
            }
        }

        private void UpdateGraphTypeOnClusterGraphVM(GraphTypeItemVM value)
        {
            // A null selection is stored and announced, but the ClusterGraphVM keeps its previous
            // type.
            if (value != null)
            {
                _clusterGraphVM.GraphType = value.GraphType;
            }
        }

        public GraphTypeVM(ClusterGraphVM clusterGraphVM)
        {
            GraphTypes = new ObservableCollection<GraphTypeItemVM>();
            CreateGraphTypeItems();

            // Must be set before the next line, because the lookup reads it.
            _clusterGraphVM = clusterGraphVM;
            // Writes the field directly, so construction neither pushes the type back nor raises
            // PropertyChanged. Single throws unless exactly one item matches the current
            // GraphType.
            _selectedGraphType = GetSelectedItemByCurrentGraphType();
        }

        private GraphTypeItemVM GetSelectedItemByCurrentGraphType()
        {
            return GraphTypes.Single(gt => gt.GraphType == _clusterGraphVM.GraphType);
        }

        private void CreateGraphTypeItems()
        {
            GraphTypes.Add(new GraphTypeItemVM(ClusterGraphVM.ClusterGraphLabel, GraphType.ClusterGraph));
            GraphTypes.Add(new GraphTypeItemVM(ClusterGraphVM.Log2GraphLabel, GraphType.Log2Graph));
            GraphTypes.Add(new GraphTypeItemVM(ClusterGraphVM.SignalClusterGraphLabel, GraphType.SignalClusterGraph));
        }
    }
}
