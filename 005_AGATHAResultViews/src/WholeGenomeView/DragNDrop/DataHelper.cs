using AGATHA_ResultViews;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AGATHA_ResultViews.WholeGenomeView.DragNDrop
{
	/// <summary>
	/// Data Helper class for drag and drop.
	/// </summary>
	public static class DataHelper
	{
		/// <summary>
		/// Check if item exists in the items control.
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="item"></param>
		/// <returns></returns>
		public static bool DoesItemExist(ItemsControl itemsControl, object item)
		{
			if (itemsControl.Items.Count <= 0) return false;
			else
				return itemsControl.Items.Contains(item);
		}

		/// <summary>
		/// Adds the item into the items control.
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="item"></param>
		/// <param name="insertIndex"></param>
		public static void AddItem(ItemsControl itemsControl, object item, int insertIndex)
		{
			if (itemsControl == null || itemsControl.ItemsSource == null) return;

			// Only an ObservableCollection<WGVDataTypeVM> source is changed; any other source is
			// left as is.
			var ItemSourceList = itemsControl.ItemsSource as ObservableCollection<WGVDataTypeVM>;
			ItemSourceList?.Insert(insertIndex, item as WGVDataTypeVM);
		}

		/// <summary>
		/// Removes the specified item from itemsControl
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="itemToRemove"></param>
		public static void RemoveItem(ItemsControl itemsControl, object itemToRemove)
		{
			if (itemToRemove == null) return;
			// The index comes from Items but is applied to ItemsSource, so both must keep the same
			// order.
			int iRemoveIndex = (itemsControl.Items).IndexOf(itemToRemove);
			if (iRemoveIndex != -1) RemoveItem(itemsControl, iRemoveIndex);
		}

		/// <summary>
		/// Syncronize the Display Indexes of DataType in Track
		/// </summary>
		/// <param name="itemsControl"></param>
		public static void SyncIndices(ItemsControl itemsControl)
		{
			if (itemsControl.ItemsSource is ObservableCollection<WGVDataTypeVM> dataTypeSource)
			{
				for (int it = 0; it < dataTypeSource.Count; it++)
				{
					// After a reorder, each DisplayIndex is reset to the item's position in the
					// source.
					dataTypeSource[it].DisplayIndex = it;
				}
			}
		}

		/// <summary>
		/// Removes an item at index i from itemsControl.
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="iRemoveIndex"></param>
		private static void RemoveItem(ItemsControl itemsControl, int iRemoveIndex)
		{
			if (iRemoveIndex == -1 || iRemoveIndex >= itemsControl.Items.Count) return;
			if (itemsControl.ItemsSource != null)
			{
				var ItemSourceList = itemsControl.ItemsSource as ObservableCollection<WGVDataTypeVM>;
				ItemSourceList?.RemoveAt(iRemoveIndex);
			}
		}


		/// <summary>
		/// Gets the data object from items control at the specified position
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		public static object GetDataObjectFromItemsControl(ItemsControl itemsControl, Point p)
		{
			UIElement element = itemsControl.InputHitTest(p) as UIElement;
			DependencyObject depObj = element;
			// Walks up from the hit element until a generated item container is found. Reaching
			// the ItemsControl itself means the point is not over an item.
			while (depObj != null)
			{
				if (depObj == itemsControl)
					return null;

				object item = itemsControl.ItemContainerGenerator.ItemFromContainer(depObj);
				if (item != DependencyProperty.UnsetValue)
					return item;
				// Parents that are not UIElements end the walk.
				depObj = VisualTreeHelper.GetParent(depObj) as UIElement;
			}
			return null;
		}

		/// <summary>
		/// Finds the item container of the items control for the specific point
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		public static UIElement GetItemContainerFromPoint(ItemsControl itemsControl, Point p)
		{
			UIElement element = itemsControl.InputHitTest(p) as UIElement;
			DependencyObject dependencyObject = element;
			while (dependencyObject != null)
			{
				if (dependencyObject == itemsControl)
					return null;

				if (itemsControl.ItemContainerGenerator.ItemFromContainer(dependencyObject) != DependencyProperty.UnsetValue)
					return dependencyObject as UIElement;
				dependencyObject = VisualTreeHelper.GetParent(dependencyObject) as UIElement;
			}
			return null;
		}

		/// <summary>
		/// Check if the current pointer position is in the top half the ItemsControl Item
		/// Used to determine if the item should be inserted before or after the cursor position.
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		public static bool IsPointInTopHalf(ItemsControl itemsControl, DragEventArgs e)
		{
			UIElement ItemSource = GetItemContainerFromPoint(itemsControl, e.GetPosition(itemsControl));
			if (ItemSource == null) return false;
			Point pt = e.GetPosition(ItemSource);

			if (IsItemControlOrientationHorizontal(itemsControl))
			{
				return pt.Y < ((FrameworkElement)ItemSource).ActualHeight / 2.0;
			}
			else
			{
				return pt.X < ((FrameworkElement)ItemSource).ActualWidth / 2.0;
			}
		}

		/// <summary>
		/// Does this itemscontrol lay items horizontally?
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <returns></returns>
		public static bool IsItemControlOrientationHorizontal(ItemsControl itemsControl)
		{
			// Only a TabControl counts as non-horizontal.
			if (itemsControl is TabControl)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Check if the mouse pointer is at the top of the ItemControl
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <param name="pt"></param>
		/// <returns></returns>
		public static bool? IsMousePointerAtTop(ItemsControl itemsControl, Point pt)
		{
			// Bands 25 pixels high at the top and bottom, with exclusive edges. Null means the
			// pointer is in neither band.
			if (pt.Y > 0.0 && pt.Y < 25.0)
				return true;
			if (pt.Y > itemsControl.ActualHeight - 25.0 && pt.Y < itemsControl.ActualHeight)
				return false;
			return null;
		}

		/// <summary>
		/// Find ScrollViewer from ItemsControl
		/// </summary>
		/// <param name="itemsControl"></param>
		/// <returns></returns>
		public static ScrollViewer FindScrollViewer(ItemsControl itemsControl)
		{
			UIElement element = itemsControl;
			while (element != null)
			{
				// Follows only the first child at each level until a ScrollViewer is reached.
				if (VisualTreeHelper.GetChildrenCount(element) == 0)
					element = null;
				else
				{
					element = VisualTreeHelper.GetChild(element, 0) as UIElement;

					if (element is ScrollViewer)
						return element as ScrollViewer;
				}
			}
			return null;
		}

		/// <summary>
		/// Perform slowing calculation for scrolling.
		/// </summary>
		/// <param name="verticaloffset"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public static double ScrollOffsetUp(double verticaloffset, double offset)
		{
			// Clamped at zero: offset 10 minus 15 gives 0.
			if (verticaloffset - offset < 0) return 0;
			else
				return verticaloffset - offset;
		}
	}
}
