/*
 * Shows a list of strings as rows in a ListView that the user can reorder by drag and drop. The
 * constructor wraps each string in an Item, adds it to an observable collection and binds that
 * collection as the DataContext. Drag-and-drop setup waits for the Loaded event, which attaches a
 * ListViewDragDropManager to listView and wires the drag, drop and resize handlers. The resize
 * handler keeps the first column as wide as the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using AGATHA_Resources;
using System.Collections;

namespace AGATHA_AnalysisSetup
{
    /// <summary>
    /// Interaction logic for ListOrderConfigControl.xaml
    /// </summary>
    public partial class ListOrderConfigControl : UserControl
    {
        /// <summary>
        /// Created in OnLoadedEvent, so it is null until the control has loaded.
        /// </summary>
        ListViewDragDropManager<ListOrderConfigControl.Item> dragMgr;
        private void OnLoadedEvent(object sender, RoutedEventArgs e)
        {
            dragMgr = new ListViewDragDropManager<ListOrderConfigControl.Item>(listView);
            dragMgr.DragAdornerOpacity = 0.5;
            listView.DragEnter += OnListViewDragEnter;
            listView.Drop += OnListViewDrop;
            listView.SizeChanged += OnListView_SizeChanged;
            // Called once directly so the column is sized before any resize happens; the null
            // event args are never read by the handler.
            OnListView_SizeChanged(listView, null);
        }

        private void OnListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridView gv = lv.View as GridView;
            // A 300-wide list gives a 290-wide first column.
            double rowwidth = lv.ActualWidth - 10;
            gv.Columns[0].Width = rowwidth;
        }

        public ObservableCollection<Item> OrderItList
        {
            get;
            set;
        }

        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
                return;
        }

        public ListOrderConfigControl(IEnumerable<string> items)
        {
            InitializeComponent();
            // Drag setup is deferred to Loaded, after InitializeComponent has created listView.
            Loaded += OnLoadedEvent;

            OrderItList = new ObservableCollection<Item>();
            foreach (string str in items)
            {
                // Only leading spaces are removed, so " b " becomes "b ".
                OrderItList.Add(new Item(str.TrimStart(' ')));
            }

            // The collection itself is the DataContext, so the item order the user leaves is
            // readable through OrderItList.
            this.DataContext = OrderItList;

        }

        public class Item
        {
            public Item(string name)
            {
                Name = name;
            }

            public string Name
            {
                get;
                set;
            }
        }
    }

}
