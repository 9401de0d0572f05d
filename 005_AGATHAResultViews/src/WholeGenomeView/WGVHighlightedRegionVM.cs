/*
 * Keeps the genomic regions the user has highlighted, plus the region under the mouse, and bumps
 * RefreshFlag whenever either changes so bound views can react. Add replaces the list unless Ctrl
 * or Shift is held, in which case the region is appended.
 */
using AGATHA_Resources;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVHighlightedRegionVM : BaseVM
    {
        public int RefreshFlag
        {
            get => _refreshFlag;
            private set => SetField(ref _refreshFlag, value);
        }
        private int _refreshFlag = -1;

        private readonly List<GenomicLocation> _highlightedLocations = new List<GenomicLocation>();

        public IReadOnlyCollection<GenomicLocation> HighlightedLocations => _highlightedLocations;

        public int Count => _highlightedLocations.Count;

        public GenomicLocation MouseOverLocation
        {
            get => _mouseOverLocation;
            set
            {
                // SetField returning false means the value did not change, so no refresh is
                // signalled.
                if (!SetField(ref _mouseOverLocation, value))
                    return;

                RefreshFlag++;
            }
        }
        private GenomicLocation _mouseOverLocation;
        

        public WGVHighlightedRegionVM()
        {

        }

        public void Clear()
        {
            // An already empty list returns early, so no refresh or Count notification fires when
            // nothing changed.
            if (!_highlightedLocations.Any())
                return;

            _highlightedLocations.Clear();
            RefreshFlag++;
            OnPropertyChanged(nameof(Count));
        }

        public void Add(GenomicLocation location)
        {
            if (!ResourcesUtils.IsControlPressed && !ResourcesUtils.IsShiftPressed)
            {
                Clear();
            }

            // This check runs after the clear, so a plain add of a zero or negative length still
            // removes earlier highlights but adds nothing.
            if (location.Length <= 0)
                return;

            _highlightedLocations.Add(location);
            RefreshFlag++;
            OnPropertyChanged(nameof(Count));
        }
    }
}
