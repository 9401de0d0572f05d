/*
 * On Loaded, fills ExternalTools.Document with the document built by the view model's
 * CreateDocument.
 */
using System.Windows;
using System.Windows.Controls;

namespace AGATHA_ResultViews.ExternalTools
{
	public partial class ExternalToolsView : UserControl
	{
		public ExternalToolsView()
		{
			InitializeComponent();
		}

		private void ExternalTools_OnLoaded(object sender, RoutedEventArgs e)
		{
			// With a missing or non-IExternalToolsVM DataContext, the document stays unchanged and
			// no error is raised.
			if (DataContext is IExternalToolsVM externalTools)
			{
				ExternalTools.Document = externalTools.CreateDocument();
			}
		}
	}
}
