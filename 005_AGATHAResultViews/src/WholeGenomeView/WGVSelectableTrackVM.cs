/*
 * Base view models for tracks whose items can be clicked or whose ranges can be dragged. The
 * generic class keeps the dragged range in MouseOverLocation and a list of item bounding boxes for
 * hit-testing. It passes selections to callbacks given at construction and caches tooltip rows for
 * the last item asked about. Subclasses fill ItemLocations and provide the tooltip rows and the
 * selection test.
 */
using AGATHA_Resources;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public abstract class WGVSelectableTrackVM<T> : WGVSelectableTrackVM where T : class
    {
        private GenomicLocation _mouseOverLocation = default(GenomicLocation);
        public GenomicLocation MouseOverLocation
        {
            get => _mouseOverLocation;
            set
            {
                // RefreshFlag is incremented only when the range actually changes.
                if (!SetField(ref _mouseOverLocation, value)) return;
                RefreshFlag++;
            }
        }

        /// <summary>
        /// Item boxes in pixel coordinates, filled by subclasses and searched by
        /// GetSelectedItemInfo.
        /// </summary>
        protected List<SelectableItemInfo<T>> ItemLocations { get; } = new List<SelectableItemInfo<T>>();

        public Action<object, GenomicLocation>? OnTrackRegionSelected { get; }
        public Action<object, T>? OnTrackItemSelected { get; }

        /// <summary>
        /// Lock object offered to subclasses; it is not used in this class.
        /// </summary>
        protected object SyncObject { get; } = new object();

        private T? _lastToolTipItem;
        private IList<Tuple<string, string>>? _lastToolTipInfos;

        protected WGVSelectableTrackVM(string name, WGVSampleVM sample, WGVDataTypeVM? trackDataType,
            ViewProperty<WGVColorMode>? colorMode, ViewProperty<WGVSortMode>? sortMode,
            Action<object, GenomicLocation>? onTrackRegionSelected,
            Action<object, T>? onTrackItemSelected) : base(name, sample, trackDataType, colorMode, sortMode)
        {
            OnTrackRegionSelected = onTrackRegionSelected;
            OnTrackItemSelected = onTrackItemSelected;
        }

        /// <summary>
        /// With no callback supplied, selecting a region or an item does nothing.
        /// </summary>
        public void SelectRegion(GenomicLocation region) => OnTrackRegionSelected?.Invoke(this, region);
        public void SelectItem(T item) => OnTrackItemSelected?.Invoke(this, item);

        public SelectableItemInfo<T>? GetSelectedItemInfo(int ptX, int ptY)
        {
            // Returns null when no item box contains the point. Both box edges are inclusive.
            if (ItemLocations == null || !ItemLocations.Any()) return null;

            // Assuming ItemLocations is sorted by x coordinate
            for (int i = ItemLocations.Count - 1; i >= 0; i--)
            {
                // The search runs from the last box to the first, so where boxes overlap the one
                // added last wins.
                var itemInfo = ItemLocations[i];
                if (ptX >= itemInfo.X1 && ptX <= itemInfo.X2 && ptY >= itemInfo.Y1 && ptY <= itemInfo.Y2)
                {
                    return itemInfo;
                }
            }

            return null;
        }

        public abstract bool IsItemSelected(T item);

        /// <summary>
        /// Rows are cached by reference identity of the item, so a repeated hover skips
        /// OnGetToolTipInfos. Each call returns a new list, so a caller can change what it receives
        /// without affecting the cache.
        /// </summary>
        public virtual IList<Tuple<string, string>>? GetToolTipInfos(T item)
        {
            if (item == null) return null;

            if (ReferenceEquals(_lastToolTipItem, item))
                return _lastToolTipInfos!.ToList(); // Return a copy to avoid number of references issues. This object is small anyway.

            _lastToolTipInfos = OnGetToolTipInfos(item);
            _lastToolTipItem = item;
            return _lastToolTipInfos!.ToList(); // Return a copy to avoid number of references issues. This object is small anyway.
        }

        protected abstract List<Tuple<string, string>>? OnGetToolTipInfos(T item);

        /// <summary>
        /// Forces the next GetToolTipInfos call to rebuild its rows.
        /// </summary>
        public virtual void ClearLastToolTipInfo()
        {
            _lastToolTipItem = default;
            _lastToolTipInfos = null;
        }
    }

    /// <summary>
    /// Non-generic base that lets callers clear or locate a selection without knowing the item
    /// type.
    /// </summary>
    public abstract class WGVSelectableTrackVM : WGVTrackVM
    {
        protected WGVSelectableTrackVM(string name, WGVSampleVM sample, WGVDataTypeVM? trackDataType, ViewProperty<WGVColorMode>? colorMode, ViewProperty<WGVSortMode>? sortMode)
            : base(name, sample, trackDataType, colorMode, sortMode) { }

        public abstract void ClearSelection();
        public abstract GenomicLocation? GetSelectedItemsLocation();
    }
}
