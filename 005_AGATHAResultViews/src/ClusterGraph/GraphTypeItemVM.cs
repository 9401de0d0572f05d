/*
 * Pairs a display label with a GraphType for one selectable entry. The label can change later; the
 * type cannot.
 */
using AGATHA_Resources;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.ClusterGraph
{
    public class GraphTypeItemVM : BaseVM
    {
        public string DisplayName { get; set; }
        public GraphType GraphType { get; }

        public GraphTypeItemVM(string displayName, GraphType graphType)
        {
            DisplayName = displayName;
            GraphType = graphType;
        }
    }
}
