/*
 * Declares applying and reading graph settings for a tab, identified by a key.
 */
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.Common
{
    public interface ITabVMSettings
    {
        void ApplySettings(GraphSettings setting);
        GraphSettings GetGraphSettings();
        string Key { get; }
    }
}
