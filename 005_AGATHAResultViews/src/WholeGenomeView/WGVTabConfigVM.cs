/*
 * Holds an editable copy of a whole genome view tab's settings for a settings dialog. These cover
 * the colour and sort modes, the cytoband and background toggles, the maximum sample count, and
 * cloned data types in four collections ordered by DisplayIndex. The constructor copies values
 * from the tab, and edits touch only these copies until ApplySettings writes them back and calls
 * LoadTracks. Pairs of boolean properties act as radio-button views of each mode enum. Validate
 * reports the sample-count box's error, and Dispose disposes the clones and clears the collection
 * references.
 */
using System;
using System.Collections.Generic;
using AGATHA_Library;
using AGATHA_ResultViews.WholeGenomeView.Lib.VM;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_ResultViews.Table.WholeGenomeView;
using System.Collections.ObjectModel;

namespace AGATHA_ResultViews.WholeGenomeView
{
	public class WGVTabConfigVM: BaseVM, IDisposable, IWGVTabConfigVM
	{
		private WGVColorMode _colorMode;
		/// <summary>
		/// When SetField reports a change, it also raises change notices for both boolean views so
		/// bound radio buttons update together.
		/// </summary>
		public WGVColorMode ColorMode
		{
			get { return this._colorMode; }
			set
			{
				if (!this.SetField(ref this._colorMode, value, "ColorMode"))
				{
					return;
				}
				this.OnPropertyChanged("ColorBySamples", "ColorByDataTypes");
			}
		}

		/// <summary>
		/// Setting false is ignored; the mode only changes when the other option is set true.
		/// </summary>
		public bool ColorByDataTypes
		{
			get { return this._colorMode == WGVColorMode.ByDataType; }
			set
			{
				if (value)
				{
					this.ColorMode = WGVColorMode.ByDataType;
				}
			}
		}

		public bool ColorBySamples
		{
			get { return this._colorMode == WGVColorMode.BySample; }
			set
			{
				if (value)
				{
					this.ColorMode = WGVColorMode.BySample;
				}
			}
		}

		/// <summary>
		/// Works like ColorMode, with SortBySamples and SortByDataTypes as its boolean views.
		/// </summary>
		private WGVSortMode _sortMode;
		public WGVSortMode SortMode
		{
			get { return _sortMode; }
			set
			{
				if (!this.SetField(ref this._sortMode, value, "SortMode"))
				{
					return;
				}
				this.OnPropertyChanged("SortBySamples", "SortByDataTypes");
			}
		}

		public bool SortByDataTypes
		{
			get { return this._sortMode == WGVSortMode.ByDataType; }
			set
			{
				if (value)
				{
					this.SortMode = WGVSortMode.ByDataType;
				}
			}
		}

		public bool SortBySamples
		{
			get { return this._sortMode == WGVSortMode.BySample; }
			set
			{
				if (value)
				{
					this.SortMode = WGVSortMode.BySample;
				}
			}
		}

		/// <summary>
		/// Each collection holds clones, so dialog edits leave the tab untouched until
		/// ApplySettings. Segment, Probeset and ReproSeqTiles types share the sample collection;
		/// data types of other kinds appear in none.
		/// </summary>
		public ObservableCollection<WGVDataTypeVM> HistogramDataTypeCollection { get; private set; }
		public ObservableCollection<WGVDataTypeVM> SampleDataTypeCollection { get; private set; }
		public ObservableCollection<WGVDataTypeVM> RegionFileDataTypeCollection { get; private set; }
		public ObservableCollection<WGVDataTypeVM> AnnotationDataTypeCollection { get; private set; }

		/// <summary>
		/// Collapsed when the collection is empty, or null after Dispose.
		/// </summary>
		public Visibility HistogramDataTypeCollectionVisibility
		{
			get
			{
				if (this.HistogramDataTypeCollection == null || !this.HistogramDataTypeCollection.Any())
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility SampleDataTypeCollectionVisibility
		{
			get
			{
				if (this.SampleDataTypeCollection == null || !this.SampleDataTypeCollection.Any())
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility RegionFileDataTypeCollectionVisibility
		{
			get
			{
				if (this.RegionFileDataTypeCollection == null || !this.RegionFileDataTypeCollection.Any())
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Visibility AnnotationDataTypeCollectionVisibility
		{
			get
			{
				if (this.AnnotationDataTypeCollection == null || !this.AnnotationDataTypeCollection.Any())
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public ICommand MoveUpCommand { get; private set; }
		public ICommand MoveDownCommand { get; private set; }
		public ICommand DefaultCommand { get; private set; }

		private bool _showChromosomesBackgroundColor;
		public bool ShowChromosomesBackgroundColor
		{
			get { return this._showChromosomesBackgroundColor; }
			set { this.SetField(ref this._showChromosomesBackgroundColor, value, "ShowChromosomesBackgroundColor"); }
		}

		private bool _showCytobands = true; // for backwards compatibility
		public bool ShowCytobands
		{
			get { return this._showCytobands; }
			set { this.SetField(ref this._showCytobands, value, "ShowCytobands"); }
		}

		/// <summary>
		/// Get-only; Validate reads its Error and ApplySettings its integer value.
		/// </summary>
		public DoubleTextBoxVM MaxNumberOfDisplaySamples { get; }

		public WGVTabConfigVM(IWholeGenomeViewTabVM tab)
		{
			this._colorMode = tab.ColorModeProperty.Property;
			this._sortMode = tab.SortModeProperty.Property;
			this._showChromosomesBackgroundColor = tab.ShowChromosomesBackgroundColor;
			this._showCytobands = tab.ShowCytobands;
			this.MaxNumberOfDisplaySamples = new DoubleTextBoxVM(tab.MaxNumberOfDisplaySamples, 10, 5000);

			this.HistogramDataTypeCollection = new ObservableCollection<WGVDataTypeVM>(tab.DataTypes.OrderBy(d => d.DisplayIndex).Where(d => d.DataType == WGVDataType.Histogram).Select(d => d.Clone()).ToList());
			this.SampleDataTypeCollection = new ObservableCollection<WGVDataTypeVM>(tab.DataTypes.OrderBy(d => d.DisplayIndex).Where(d => d.DataType == WGVDataType.Segment || d.DataType == WGVDataType.Probeset || d.DataType == WGVDataType.ReproSeqTiles).Select(d => d.Clone()).ToList());
			this.RegionFileDataTypeCollection = new ObservableCollection<WGVDataTypeVM>(tab.DataTypes.OrderBy(d => d.DisplayIndex).Where(d => d.DataType == WGVDataType.Region).Select(d => d.Clone()).ToList());
			this.AnnotationDataTypeCollection = new ObservableCollection<WGVDataTypeVM>(tab.DataTypes.OrderBy(d => d.DisplayIndex).Where(d => d.DataType == WGVDataType.Annotation).Select(d => d.Clone()).ToList());

			this.MoveUpCommand = new GenericCommand<WGVDataTypeVM>(this.MoveDataTypeUp);
			this.MoveDownCommand = new GenericCommand<WGVDataTypeVM>(this.MoveDataTypeDown);
			this.DefaultCommand = new GenericCommand(ResetToDefault);
		}

		/// <summary>
		/// Changes only the copies; the tab keeps its settings until ApplySettings runs.
		/// </summary>
		private void ResetToDefault()
		{
			this.ColorMode = WGVColorMode.ByDataType;
			this.SortMode = WGVSortMode.BySample;
			this.ShowChromosomesBackgroundColor = false;
			this.ShowCytobands = true;
			
			// Sets the text "400".
			this.MaxNumberOfDisplaySamples.Value = 400.ToString("D");

			ResetCollection(this.HistogramDataTypeCollection);
			ResetCollection(this.SampleDataTypeCollection);
			ResetCollection(this.RegionFileDataTypeCollection);
			ResetCollection(this.AnnotationDataTypeCollection);
		}

		/// <summary>
		/// Looks up each default by DataTypeName, except IsExpanded, which is always set true. It
		/// then sorts by the reset DisplayIndex and refills the collection with clones in that
		/// order.
		/// </summary>
		private static void ResetCollection(ObservableCollection<WGVDataTypeVM> collection)
		{
			foreach (var d in collection)
			{
				d.Height = WGVDefaultSettings.GetDataTypeHeight(d.DataTypeName);
				d.CustomRangeY = WGVDefaultSettings.GetDataTypeRangeY(d.DataTypeName);
				d.IsVisible = WGVDefaultSettings.GetDataTypeIsVisible(d.DataTypeName);
				d.DataTypeColor1 = WGVDefaultSettings.GetDataTypeColor1(d.DataTypeName);
				d.DataTypeColor2 = WGVDefaultSettings.GetDataTypeColor2(d.DataTypeName);
				d.AutoScale = WGVDefaultSettings.GetDataTypeAutoScale(d.DataTypeName);
				d.IsFrozen = WGVDefaultSettings.GetDataTypeIsFrozen(d.DataTypeName);
				d.DisplayIndex = WGVDefaultSettings.GetDataTypeDisplayIndex(d.DataTypeName);
				d.IsExpanded = true;
				d.UsePercentage = WGVDefaultSettings.GetDataTypeUsePercentage(d.DataTypeName);
			}
			var list = collection.OrderBy(d => d.DisplayIndex).Select(d => d.Clone()).ToList();
			collection.Clear();
			collection.AddRange(list);
		}

		/// <summary>
		/// Tries all four collections; MoveDataType leaves any collection that does not contain the
		/// item unchanged.
		/// </summary>
		private void MoveDataTypeUp(WGVDataTypeVM dataType)
		{
			this.MoveDataType(true, dataType, this.HistogramDataTypeCollection);
			this.MoveDataType(true, dataType, this.AnnotationDataTypeCollection);
			this.MoveDataType(true, dataType, this.SampleDataTypeCollection);
			this.MoveDataType(true, dataType, this.RegionFileDataTypeCollection);
		}

		private void MoveDataTypeDown(WGVDataTypeVM dataType)
		{
			this.MoveDataType(false, dataType, this.HistogramDataTypeCollection);
			this.MoveDataType(false, dataType, this.AnnotationDataTypeCollection);
			this.MoveDataType(false, dataType, this.SampleDataTypeCollection);
			this.MoveDataType(false, dataType, this.RegionFileDataTypeCollection);
		}

		/// <summary>
		/// Records the DisplayIndex at each position, moves the item one place, then gives the
		/// recorded values back by position. The set of indices stays the same and only their
		/// owners change. Example: A(3), B(7), C(9); moving C up gives A(3), C(7), B(9). Moving the
		/// first item up or the last down does nothing.
		/// </summary>
		private void MoveDataType(bool up, WGVDataTypeVM dataType, ObservableCollection<WGVDataTypeVM> collection)
		{
			if (dataType == null)
			{
				return;
			}
			var ndx = collection.IndexOf(dataType);
			if (ndx < 0)
			{
				return;
			}
			var displayIndices = new int[collection.Count];
			for (int i = 0; i < displayIndices.Length; i++)
			{
				displayIndices[i] = collection[i].DisplayIndex;
			}
			if (up)
			{
				if (ndx == 0)
				{
					return;
				}
				collection.RemoveAt(ndx);
				collection.Insert(ndx - 1, dataType);
			}
			else
			{
				if (ndx == collection.Count - 1)
				{
					return;
				}
				collection.RemoveAt(ndx);
				collection.Insert(ndx + 1, dataType);
			}
			for (int i = 0; i < collection.Count; i++)
			{
				collection[i].DisplayIndex = displayIndices[i];
			}
		}
		
		/// <summary>
		/// All scalar settings and data types are written to the tab before LoadTracks runs. An
		/// empty sample-count value falls back to 400.
		/// </summary>
		public void ApplySettings(IWholeGenomeViewTabVM tab)
		{
			tab.ShowChromosomesBackgroundColor = this.ShowChromosomesBackgroundColor;
			tab.ColorModeProperty.Property = this.ColorMode;
			tab.SortModeProperty.Property = this.SortMode;
			tab.ShowCytobands = this.ShowCytobands;
			tab.MaxNumberOfDisplaySamples = this.MaxNumberOfDisplaySamples.GetIntValue() ?? 400;

			ApplySettingsCollection(tab, this.HistogramDataTypeCollection);
			ApplySettingsCollection(tab, this.SampleDataTypeCollection);
			ApplySettingsRegionFileCollection(tab, this.RegionFileDataTypeCollection);
			ApplySettingsCollection(tab, this.AnnotationDataTypeCollection);

			tab.LoadTracks();
		}

		/// <summary>
		/// Matches clones to the tab's data types by DataTypeName, using the first match. Clones
		/// whose name is no longer in the tab are skipped, and tab types without a clone are not
		/// changed.
		/// </summary>
		private static void ApplySettingsCollection(IWholeGenomeViewTabVM tab, ObservableCollection<WGVDataTypeVM> collection)
		{
			foreach (var clonedDataType in collection)
			{
				var dataType = tab.DataTypes.FirstOrDefault(d => d.DataTypeName == clonedDataType.DataTypeName);
				if (dataType == null)
				{
					continue;
				}
				clonedDataType.ApplySettingsTo(dataType);
			}
		}

		private static void ApplySettingsRegionFileCollection(IWholeGenomeViewTabVM tab, ObservableCollection<WGVDataTypeVM> collection)
		{
		}

		/// <summary>
		/// Disposes only the cloned data types, not the tab's own. A second call does nothing
		/// because each collection is already null.
		/// </summary>
		public void Dispose()
		{
			if (this.HistogramDataTypeCollection != null)
			{
				foreach (var dataType in this.HistogramDataTypeCollection)
				{
					dataType.Dispose();
				}
				this.HistogramDataTypeCollection = null;
			}
			if (this.AnnotationDataTypeCollection != null)
			{
				foreach (var dataType in this.AnnotationDataTypeCollection)
				{
					dataType.Dispose();
				}
				this.AnnotationDataTypeCollection = null;
			}
			if (this.SampleDataTypeCollection != null)
			{
				foreach (var dataType in this.SampleDataTypeCollection)
				{
					dataType.Dispose();
				}
				this.SampleDataTypeCollection = null;
			}
			if (this.RegionFileDataTypeCollection != null)
			{
				foreach (var dataType in this.RegionFileDataTypeCollection)
				{
					dataType.Dispose();
				}
				this.RegionFileDataTypeCollection = null;
			}
		}

		/// <summary>
		/// Only the sample-count box is checked, and its error text is returned unchanged.
		/// </summary>
		public bool Validate(out string error)
		{
			error = null;
			if (!String.IsNullOrEmpty(this.MaxNumberOfDisplaySamples.Error))
			{
				error = this.MaxNumberOfDisplaySamples.Error;
				return false;
			}

			return true;
		}
	}

}
