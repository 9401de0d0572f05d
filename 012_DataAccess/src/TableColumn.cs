/*
 * Describes one typed column of a table: its name, display name, position and element type T.
 */
using System;
using DataAccess.Interfaces;

namespace DataAccess
{
  public struct TableColumn<T> : ITableColumn
  {
    /// <summary>
    /// Spaces are removed from the name, so "Plate Barcode" becomes Name "PlateBarcode", while
    /// DisplayName keeps the text as given.
    /// </summary>
    public TableColumn(string name, int columnIndex)
    {
      Name = name.Replace(" ", string.Empty);
      DisplayName = name;
      ColumnIndex = columnIndex;
    }

    public TableColumn(string name, string displayName, int columnIndex)
    {
      Name = name;
      DisplayName = displayName;
      ColumnIndex = columnIndex;
    }

    public string Name { get; }

    public string DisplayName { get; }

    public Type Type
    {
      get { return typeof (T); }
    }

    public int ColumnIndex { get; }
  }
}
