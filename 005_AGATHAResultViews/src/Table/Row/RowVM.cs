/*
 * Holds a table row: its ID, original index, cell values and filter and selection state, with
 * notification on selection changes. Clones share the values array. RowsSelectionChangedEventArgs
 * carries only whether any row is selected.
 */
using System;

using AGATHA_Resources;


namespace AGATHA_ResultViews.Table.Row
{
	public class RowsSelectionChangedEventArgs : EventArgs
	{
		public RowsSelectionChangedEventArgs(bool hasSelection)
		{
			this.HasSelection = hasSelection;
		}

		public bool HasSelection { get; set; }
	}

	public class RowVM : BaseVM, ICloneable
	{
		public string ID { get; }
		public int RowIndex { get; }
		internal int LastSortIndex { get; set; }

		public bool PassedFilter { get; set; }

		public object[] Values { get; set; }

		private bool _isSelected;
		public bool IsSelected
		{
			get => this._isSelected;
			set
			{
				// Setting the same value raises no PropertyChanged.
				if (this._isSelected == value)
					return;

				this._isSelected = value;
				this.OnPropertyChanged(nameof(this.IsSelected));
			}
		}
		
		public RowVM(string id, int rowIndex)
		{
			this.ID = id;
			this.RowIndex = rowIndex;
		}

		/// <summary>
		/// The copy shares the same Values array; selection, filter state and LastSortIndex are not
		/// carried over.
		/// </summary>
		public virtual RowVM Clone()
		{
			return new RowVM(this.ID, this.RowIndex)
			{
				Values = this.Values
			};
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}
	}
}
