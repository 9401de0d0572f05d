/*
 * Exposes a concordance tab's table view model and its concordance settings.
 */
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Concordance
{
    interface IConcordanceTabViewModel
    {
        ITableVM Table { get; }
        ConcordanceSettings ConcordanceSettings { get; }
    }
}
