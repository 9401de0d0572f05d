using AGATHA_Resources;

namespace AGATHA
{
    /// <summary>
    /// The main program's window; its data context is the MainViewVM. Being a CustomWindow, it
    /// comes to the front when a second start of the program asks for it.
    /// </summary>
    public partial class MainWindow : CustomWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
