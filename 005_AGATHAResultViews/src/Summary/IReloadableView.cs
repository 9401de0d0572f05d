/*
 * A view that can reload, record whether it is closing, and expose its flow-document viewer.
 */
using System.Windows.Controls;

namespace AGATHA_ResultViews.Summary
{
    public interface IReloadableView
    {
        void Reload();

        bool IsClosing { get; set; }

        FlowDocumentScrollViewer Viewer { get; }
    }
}
