/*
 * Chooses how cluster-graph samples are coloured. When no colour column is picked, samples are
 * grouped by genotype: the groups come from the distinct sample calls plus the current
 * cluster-model genotypes, and take colours from the indexed genotype palette. Without data a
 * default manager is used, and a picked column defers to the base picker. Setting DataCollection
 * rebuilds the colour manager, and CheckRow marks a row valid only when its sort index points at a
 * sample that has data.
 */
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;
using DataAccess;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
	public class ClusterGraphColorPickerVM : ColorPickerVM
	{
		private readonly IClusterModelsVM _clusterModels;

		private SNPDataCollection _dataCollection;

		public ClusterGraphColorPickerVM(ITableVM table, IClusterModelsVM clusterModels)
			: base(table, "Genotype")
		{
			_clusterModels = clusterModels;

			IsRowValid = CheckRow;

			_genotypesEnumerator = new GenotypesEnumerator();
		}

		public SNPDataCollection DataCollection
		{
			get { return _dataCollection; }
			set
			{
				_dataCollection = value;
				UpdateColorManager();
			}
		}

		private readonly GenotypesEnumerator _genotypesEnumerator;

		private bool CheckRow(RowVM row)
		{
			// The bounds checks keep HasData from being indexed out of range, so a LastSortIndex
			// of -1 simply makes the row invalid.
			return DataCollection != null && row.LastSortIndex >= 0 && row.LastSortIndex < DataCollection.HasData.Length &&
				   DataCollection.HasData[row.LastSortIndex];
		}

		protected override void UpdateColorManager()
		{
			if (ColorColumn == null)
			{
				if (DataCollection != null)
				{
					ColorManager = new GroupColorManagerVM(CreateGenotypeGroupManager(), GenotypeColorPaletteProvider.GetIndexedPalette());
				}
				else
				{
					ColorManager = new DefaultColorManager();
				}
			}
			else
			{
				base.UpdateColorManager();
			}
		}

		private GenotypeGroupManager CreateGenotypeGroupManager()
		{
			var rowsSource = new TableVMRowsSource(Table);
			var sampleGenotypes = DataCollection.GetCalls();

			var genotypes = _genotypesEnumerator.EnumerateDistinctGenotypes(sampleGenotypes.ToArray(), GetClusterGenotypes().ToArray());
			return new GenotypeGroupManager(DataCollection, rowsSource, genotypes);
		}

		private IEnumerable<string> GetClusterGenotypes()
		{
			return _clusterModels.GetCurrentGenotypes();
		}
	}
}
