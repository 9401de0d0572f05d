/*
 * Declares a disposable external tools tab that builds a flow document and opens a tool by name.
 */
using AGATHA_Resources;
using System;
using System.Windows.Documents;

namespace AGATHA_ResultViews.ExternalTools
{
    public interface IExternalToolsVM : ITabVM, IDisposable
    {
        FlowDocument CreateDocument();
        void OpenExternalTool(
            string name
            );
    }
}
