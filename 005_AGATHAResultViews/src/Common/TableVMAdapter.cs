/*
 * Presents a TableVM through the ITableVM interface by forwarding every member to the wrapped
 * table. Event subscriptions go straight to the table's row collection and its column-change
 * event, so the adapter keeps no state beyond the table reference. Profile settings are read and
 * written through the table's config service. A handler removed through the adapter is detached
 * from whatever Collection the table returns at that moment.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common {
    public class TableVMAdapter : ITableVM {
        public event NotifyCollectionChangedEventHandler CollectionCollectionChanged {
            add => this.Table.Collection.CollectionChanged += value;
            remove => this.Table.Collection.CollectionChanged -= value;
        }
        public event System.EventHandler CurrentColumnsChanged {
            add => this.Table.CurrentColumnsChanged += value;
            remove => this.Table.CurrentColumnsChanged -= value;
        }

        public RowCollection Collection => Table.Collection;
        public ObservableCollection<ColumnVM> AllColumns => Table.AllColumns;
        public TableVM Table { get; }
        public TableVMAdapter(TableVM table) {
            this.Table = table;
        }

        public string ConfigServiceGetCurrentProfileSetting(string settingKey, string category = null) {
            return Table.ConfigService.GetCurrentProfileSetting(settingKey, category);
        }
        public void ConfigServiceSetCurrentProfileSetting(string settingKey, string value, string category = null) {
            Table.ConfigService.SetCurrentProfileSetting(settingKey, value, category);
        }
    }
}
