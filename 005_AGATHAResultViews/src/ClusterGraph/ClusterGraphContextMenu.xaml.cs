/*
 * Context menu for the cluster graph that copies the selected samples' data to the clipboard as
 * tab-separated text, changes the call of the selected samples to a chosen genotype, and reverts
 * the selected calls. The genotype choices are built once in the constructor from the first
 * sample's allele-signal count and sorted for display. With a null graph the menu gets no data,
 * and each handler then does nothing.
 */
using DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AGATHA_ResultViews.ClusterGraph
{
	public partial class ClusterGraphContextMenu : ContextMenu
	{
		private readonly ClusterGraphVM _graph;
		private readonly Table.ITableVM _sampleTableVM;
		private readonly char[] alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();

		public ClusterGraphContextMenu(ClusterGraphVM graph)
		{
			this.InitializeComponent();

			if (graph == null)
			{
				return;
			}
			_graph = graph;
			this._sampleTableVM = _graph.SampleTable;

			var genotypes = GetGenotypeStrings(_graph.DataCollection);
			Array.Sort(genotypes);
			ChangeCallMenu.ItemsSource = genotypes;
		}

		private void Copy_Data_Click(object sender, RoutedEventArgs e)
		{
			if (_graph?.DataCollection == null)
			{
				return;
			}

			var idList = GetSelectedData(_graph);
			// The clipboard is cleared before the selection is checked, so copying with nothing
			// selected leaves it empty.
			Clipboard.Clear();
			if (idList.Count > 0)
			{
				Clipboard.SetDataObject(string.Join(Environment.NewLine, idList));
			}
		}

		private List<string> GetSelectedData(ClusterGraphVM graph)
		{
			// Rows are ordered by LastSortIndex so the copied lines follow the table's order. Each
			// line holds the ID, the current SNP, the call, the confidence to six decimals, and
			// then every allele signal.
			List<string> dataStrings = graph.DataCollection
				.Where(d => d.Row != null && d.Row.IsSelected)
				.OrderBy(d => d.Row.LastSortIndex)
				.Select(d => string.Format("{0}\t{1}\t{2}\t{3:F6}\t{4}", d.Row.ID, graph.CurrentSNP, d.Data.Call, d.Data.Confidence, string.Join("\t", d.Data.allelesSignals))).ToList();

			// The header's signal column count comes from the first sample. For example, 3 signals
			// give the columns Allele A, Allele B and Allele C after Confidence.
			int signalCount = graph.DataCollection.First().Data.allelesSignals.Length;

			List<string> allele_ids = new List<string>();
			for (int i = 0; i < signalCount; i++)
			{
				allele_ids.Add(string.Format("Allele {0}", alphabet[i]));
			}

			dataStrings.Insert(0, "Sample Filename\tprobeset_id\tCall\tConfidence\t" + string.Join("\t", allele_ids));

			return dataStrings;
		}

		private void Change_Call_Click(object sender, RoutedEventArgs e)
		{
			// Need to use DataContext here for binding to check for validity
			if (!(sender is MenuItem item) || _sampleTableVM == null || _graph == null || item.Header == null)
			{
				return;
			}

			// The chosen call is read from the item's DataContext, which is the genotype string
			// bound through ItemsSource.
			var call = (string)item.DataContext;
			_graph.ChangeCalls(call);
			e.Handled = true;
		}

		private void Revert_Selected_Calls_Click(object sender, RoutedEventArgs e)
		{
			_graph?.RevertCalls(true);
		}

		private static string[] GetGenotypeStrings(SNPDataCollection dataCollection)
		{
			// All calls possible for the allele count are taken from the call map, then reduced to
			// distinct genotypes with no extra cluster genotypes.
			var callsFromCallMap = CallConverter.GetCallsFromCallMap(dataCollection[0].Data.allelesSignals.Length);
			GenotypesEnumerator enumerator = new GenotypesEnumerator();
			return enumerator.EnumerateDistinctGenotypes(callsFromCallMap, new string[0]);
		}
	}
}
