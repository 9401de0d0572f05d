/*
 * Connects the dashboard grid of workflows to its DashboardVM data context. Row double-clicks, the
 * open and remove buttons and the copy command all act on the grid's selected WorkflowVM items.
 * Open and remove hand those items to the view model. Copy builds tab-separated text on the
 * clipboard. When the view model reports a new workflow, the view selects it.
 */
namespace AGATHA.Dashboard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

	using AGATHA_Resources;

	/// <summary>
	/// Interaction logic for DashboardView.xaml
	/// </summary>
	public partial class DashboardView : UserControl
	{
		public DashboardView()
		{
			InitializeComponent();
			// The tab's DashboardVM reaches the view as its data context; a workflow it reports
			// created is then selected in the grid.
			DataContextChanged += (sender, e) =>
			{
				// Detaching from the old view model stops a replaced DashboardVM from changing
				// this grid's selection, and stops it from holding a reference to this view.
				if (e.OldValue is DashboardVM oldViewModel) oldViewModel.WorkflowCreatedEvent -= OnWorkflowCreated;
				if (e.NewValue is DashboardVM newViewModel) newViewModel.WorkflowCreatedEvent += OnWorkflowCreated;
			};
		}

		/// <summary>
		/// A double-clicked row opens its own workflow by passing that WorkflowVM as the command
		/// parameter. Rows whose data context is not a WorkflowVM do nothing.
		/// </summary>
		private void DataGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if( sender != null && sender is FrameworkElement)
			{
				FrameworkElement element = sender as FrameworkElement;

				if( element != null )
				{
					WorkflowVM workflow = element.DataContext as WorkflowVM;
					if (workflow != null)
					{
						workflow.OpenCommand.Execute(workflow);
					}
				}
			}
		}

		/// <summary>
		/// When the data context is not a DashboardVM, the click is ignored.
		/// </summary>
		private void OpenSelected_Click(object sender, RoutedEventArgs e)
		{
			DashboardVM viewModel = (DataContext as DashboardVM);
			if (viewModel != null)
			{
				viewModel.OpenWorkflows(GetSelectedWorkflows());
			}
		}

		private void RemoveSelected_Click(object sender, RoutedEventArgs e)
		{
			DashboardVM viewModel = (DataContext as DashboardVM);
			if (viewModel != null)
			{
				viewModel.RemoveWorkflows(GetSelectedWorkflows());
			}
		}

		/// <summary>
		/// Returns a new list that holds only the selected items that are WorkflowVM. The list is
		/// empty when nothing is selected.
		/// </summary>
		private List<WorkflowVM> GetSelectedWorkflows()
		{
			List<WorkflowVM> workflows = new List<WorkflowVM>();
			if (_dataGrid != null)
			{
				foreach (object o in _dataGrid.SelectedItems)
				{
					WorkflowVM workflow = o as WorkflowVM;
					if( workflow != null)
					{
						workflows.Add(workflow);
					}
				}
			}
			return workflows;
		}



		public void OnWorkflowCreated(object sender, DatabindableEventArgs e)
		{
			// Content that is not a WorkflowVM leaves the current selection unchanged.
			if( e != null && e.Content != null && e.Content is WorkflowVM && _dataGrid != null )
			{
				WorkflowVM workflow = (WorkflowVM)e.Content;
				_dataGrid.SelectedItem = workflow;
			}
		}

		private void _dataGrid_Loaded(object sender, RoutedEventArgs e)
		{
			// When the grid first loads, the first row is selected, provided the grid has any
			// rows.
			if (_dataGrid != null && _dataGrid.Items.Count > 0)
			{
				_dataGrid.SelectedIndex = 0;
			}
		}

		private void Copy(object sender, ExecutedRoutedEventArgs e)
		{
			CopySelectedItemsContentToClipboard();
		}

		private void CanCopy(object sender, CanExecuteRoutedEventArgs e)
		{
			// Copy stays enabled even with an empty selection.
			e.CanExecute = true;
		}

		private void CopySelectedItemsContentToClipboard()
		{
			// The check is on Items, not on SelectedItems. A grid with rows but no selection still
			// copies the header line alone.
			if( _dataGrid != null && _dataGrid.Items.Count > 0)
			{
				string[] headers = new string[] { "Batch Name", "Date Created", "Workflow Type", "Array Type", "Status", "Elapsed", "Status", "Message" };
				string tabSeparatedHeader = string.Join("\t", headers);

				StringBuilder sb = new StringBuilder();
				sb.AppendLine(tabSeparatedHeader);

				// Each selected row becomes one line of tab-separated values ending in '\n'. Two
				// selected rows give three lines, the header included.
				foreach (object o in _dataGrid.SelectedItems)
				{
					WorkflowVM workflow = o as WorkflowVM;

					sb.Append(workflow.BatchName); sb.Append('\t');
					sb.Append(workflow.DateCreated); sb.Append('\t');
					sb.Append(workflow.WorkflowMode); sb.Append('\t');
					sb.Append(workflow.ArrayPackage); sb.Append('\t');

					sb.Append(workflow.Status); sb.Append('\t');
					sb.Append(workflow.Elapsed); sb.Append('\t');

					sb.Append(workflow.Message); sb.Append('\t');
					sb.Append(workflow.WorkflowWarning); sb.Append('\n');
				}

				Clipboard.SetDataObject(sb.ToString());
			}
		}
	}
}
