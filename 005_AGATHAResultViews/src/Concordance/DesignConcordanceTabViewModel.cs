/*
 * Implements IConcordanceTabViewModel with get-only properties that are never assigned, so both
 * return null.
 */
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Concordance
{
    internal class DesignConcordanceTabViewModel : IConcordanceTabViewModel
    {
        public ITableVM Table { get; }

        public ConcordanceSettings ConcordanceSettings { get; }
    }
}
