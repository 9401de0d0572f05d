using System.Windows.Controls;

namespace AGATHA.Preferences
{
    /// <summary>
    /// The preferences tab (PreferencesVM.CreateView); it binds to the PreferencesVM of the tab.
    /// </summary>
    public partial class PreferencesView : UserControl
    {
        public PreferencesView()
        {
            InitializeComponent();
        }
    }
}
