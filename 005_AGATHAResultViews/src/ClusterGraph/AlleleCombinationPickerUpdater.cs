/*
 * Keeps the ClusterGraphVM passed to its constructor in a read-only field and has no other
 * members.
 */
namespace AGATHA_ResultViews.ClusterGraph
{
    public class AlleleCombinationPickerUpdater
    {
        private readonly ClusterGraphVM _clusterGraphVM;

        public AlleleCombinationPickerUpdater(ClusterGraphVM clusterGraphVM)
        {
            _clusterGraphVM = clusterGraphVM;
        }
    }
}
