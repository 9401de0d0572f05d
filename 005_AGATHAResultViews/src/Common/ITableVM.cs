/*
 * Narrow view of a table: its rows, all columns, change events for current columns and the row
 * collection, and get and set access to profile settings by key and optional category.
 */
using AGATHA_ResultViews.Table;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace AGATHA_ResultViews.Common
{
    public interface ITableVM
    {
        event EventHandler CurrentColumnsChanged;
        RowCollection Collection { get; }
        event NotifyCollectionChangedEventHandler CollectionCollectionChanged;
        ObservableCollection<ColumnVM> AllColumns { get; }
        string ConfigServiceGetCurrentProfileSetting(string settingKey, string category = null);
        void ConfigServiceSetCurrentProfileSetting(string settingKey, string value, string category = null);
    }
}
