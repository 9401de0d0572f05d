/*
 * Keeps a selectable list of the table's columns and builds a shape manager that groups rows by
 * the chosen column. The constructor subscribes to column and row changes on the table and fills
 * the list right away. Choosing a column or changing the row filter replaces the shape manager,
 * while row changes regroup the existing one. When the columns are rebuilt and the selected column
 * is gone, it is matched again by key, ignoring case. Disposing unsubscribes and drops the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.ColorManager;

namespace AGATHA_ResultViews.ShapeManager {
  public class ShapePickerVM : AGATHA_Resources.DisposableVM {

    public event EventHandler ShapeColumnChanged;

    private ColumnVM _shapeColumn;
    public ColumnVM ShapeColumn {
      get { return _shapeColumn; }
      // Setting the same column does nothing; otherwise the shape manager is rebuilt before the
      // notifications and ShapeColumnChanged fire, so listeners already see the new manager.
      set {
        if (_shapeColumn == value)
          return;

        _shapeColumn = value;
        UpdateShapeManager();
        OnPropertyChanged("ShapeColumn", "CurrentColumnName");
        ShapeColumnChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    private Predicate<RowVM> _isRowValid;
    public Predicate<RowVM> IsRowValid {
      get { return _isRowValid; }
      set {
        if (_isRowValid == value) return;

        // The predicate is captured when the group manager is created, so a new filter needs a new
        // manager.
        _isRowValid = value;
        UpdateShapeManager();
      }
    }

    protected ITableVM _table;

    private List<Tuple<string, ColumnVM>> _columns;
    public string CurrentColumnName {
      get {
        return ShapeColumn == null ? _blankColumnName : ShapeColumn.ColumnName;
      }
    }

    public List<Tuple<string, ColumnVM>> Columns {
      get { return _columns; }
      private set {
        _columns = value;
        OnPropertyChanged("Columns");
      }
    }

    private ShapeManagerVM _shapeManager;
    public ShapeManagerVM ShapeManager {
      get { return _shapeManager; }
      protected set {
        _shapeManager = value;
        OnPropertyChanged(nameof(ShapeManager));
      }
    }

    private readonly string _blankColumnName;

    public ShapePickerVM(ITableVM table, string blankColumnName = "None") {
      _blankColumnName = blankColumnName;

      _table = table;
      _table.CurrentColumnsChanged += Table_CurrentColumnsChanged;
      _table.Collection.CollectionChanged += Table_CollectionChanged;
      Table_CurrentColumnsChanged(this, EventArgs.Empty);
    }

    protected virtual void UpdateShapeManager() {
      ShapeManager = CreateShapeManager(_shapeColumn);
    }

    protected virtual ShapeManagerVM CreateShapeManager(ColumnVM column) {
      if (column == null)
        return null;

      return new ShapeManagerVM(CreateGroupManager(column));
    }
    protected NormalGroupManagerVM CreateGroupManager(ColumnVM column) {
      // The group manager gets a snapshot list of the rows, so later row changes reach it only
      // through UpdateGroups in OnCollectionChanged.
      return new NormalGroupManagerVM(column, _table.Collection.ToList(), IsRowValid, 11);
    }

    private void Table_CurrentColumnsChanged(object sender, EventArgs e) {
      if (_table == null) return;

      List<Tuple<string, ColumnVM>> columns = ListColumns();
      // A blank entry with a null column always comes first, so the selection can be cleared.
      columns.Insert(0, new Tuple<string, ColumnVM>(_blankColumnName, null));

      var lastColumn = ShapeColumn;
      ColumnVM matchingColumn = null;
      bool reselectColumnWithSameKey = false;
      if (lastColumn != null)
      {
        // If the same column object is still listed, the selection stays as it is. If only a
        // column with the same key is left, it is selected after Columns is replaced, so the new
        // list already holds it.
        if (!columns.Any((c) => c.Item2 == lastColumn)) {
          matchingColumn = columns.FirstOrDefault(
            (c) => c.Item2 != null && c.Item2.ColumnKey.Equals(lastColumn.ColumnKey, StringComparison.OrdinalIgnoreCase))?.Item2;
          if (matchingColumn == null) {
            ShapeColumn = null;
          } else {
            reselectColumnWithSameKey = true;
          }
        }
      }

      Columns = columns;

      if (reselectColumnWithSameKey) {
        ShapeColumn = matchingColumn;
      }
    }

    //Sorts the columns in essentially ascending alphabetical order
    private List<Tuple<string, ColumnVM>> ListColumns() {
      // When two columns share a name, the visible one comes first, because false sorts before
      // true.
      List<Tuple<string, ColumnVM>> result = _table.AllColumns
        .Where((c) => c.ColumnType != ColumnType.Other)
        .OrderBy((c) => c.ColumnName)
        .ThenBy((c) => !c.IsVisible)
        .Select<ColumnVM, Tuple<string, ColumnVM>>((c) => new Tuple<string, ColumnVM>(c.ColumnName, c))
        .ToList();

      // Subclasses may change the list here, before the blank entry is added.
      OnListColumns(result);

      return result;
    }

    protected virtual void OnListColumns(List<Tuple<string, ColumnVM>> columns) { }

    public void Initialize() {
      UpdateShapeManager();
    }

    private void Table_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      OnCollectionChanged();
    }

    protected void OnCollectionChanged() {
      if(_table == null || ShapeManager == null)
        return;
      ShapeManager.GroupManager.UpdateGroups(_table.Collection.ToList());
    }

    protected override void OnDispose() {
      if (_table != null) {
        _table.CurrentColumnsChanged -= Table_CurrentColumnsChanged;
        _table.Collection.CollectionChanged -= Table_CollectionChanged;
        // With the table cleared, any later column or row handler returns early.
        _table = null;
      }
      _isRowValid = null;
      base.OnDispose();
    }
  }
}
