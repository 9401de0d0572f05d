using System;
using AGATHA_ResultViews.WholeGenomeView.Lib.Other;

namespace AGATHA_ResultViews.WholeGenomeView.Lib
{
    /// <summary>
    /// Where the whole genome view looks, on its x-axis, and the locations to go back (undo) and
    /// forward (redo) to. A location is kept inside FullLocation and is never shorter than
    /// MinLocationLength; going to a new location clears the redo history.
    /// </summary>
    public class WGVLocationNavigator
    {
        // the 50 most recent locations are kept once 100 are stored
        private readonly AutoResizeStack<GenomicLocation> _undoLocations = new AutoResizeStack<GenomicLocation>(50, 100);
        private readonly AutoResizeStack<GenomicLocation> _redoLocations = new AutoResizeStack<GenomicLocation>(50, 100);

        public GenomicLocation FullLocation { get; set; }

        public GenomicLocation CurrentLocation { get; private set; }

        public long MinLocationLength { get; set; } = 100;

        public bool CanUndo => _undoLocations.Count > 0;

        public bool CanRedo => _redoLocations.Count > 0;

        /// <summary>
        /// Goes to the location, made to fit (see Fit). With updateUndoLocation the location left
        /// is stored for undo. Returns false when the view stays where it is.
        /// </summary>
        public bool MoveTo(GenomicLocation location, bool updateUndoLocation)
        {
            var newLocation = Fit(location);
            if (newLocation == CurrentLocation)
            {
                return false;
            }

            if (updateUndoLocation)
            {
                AddToUndo(CurrentLocation);
            }

            CurrentLocation = newLocation;
            return true;
        }

        /// <summary>
        /// Stores a location to go back to, e.g. where a pan started.
        /// </summary>
        public void AddToUndo(GenomicLocation location)
        {
            _undoLocations.Push(location);
            _redoLocations.Clear();
        }

        public bool Undo()
        {
            if (!CanUndo)
            {
                return false;
            }

            _redoLocations.Push(CurrentLocation);
            CurrentLocation = Fit(_undoLocations.Pop());
            return true;
        }

        public bool Redo()
        {
            if (!CanRedo)
            {
                return false;
            }

            _undoLocations.Push(CurrentLocation);
            CurrentLocation = Fit(_redoLocations.Pop());
            return true;
        }

        public void Clear()
        {
            _undoLocations.Clear();
            _redoLocations.Clear();
        }

        /// <summary>
        /// A location widened by a tenth of its length on each side (at least one position), so that
        /// a found item is not drawn at the very edges.
        /// </summary>
        public static GenomicLocation AddPadding(GenomicLocation location)
        {
            var padding = Math.Max(1, location.Length / 10);
            return new GenomicLocation(location.Start - padding, location.Stop + padding);
        }

        /// <summary>
        /// A location shorter than MinLocationLength is widened around its middle; one that reaches
        /// out of FullLocation is moved back inside with its length kept, or becomes FullLocation
        /// when it is longer.
        /// </summary>
        private GenomicLocation Fit(GenomicLocation location)
        {
            var full = FullLocation;
            var start = location.Start;
            var stop = location.Stop;
            if (stop < start)
            {
                (start, stop) = (stop, start);
            }

            var minLength = Math.Min(MinLocationLength, full.Length);
            if (stop - start < minLength)
            {
                var middle = start + (stop - start) / 2;
                start = middle - minLength / 2;
                stop = start + minLength;
            }

            if (stop - start >= full.Length)
            {
                return full;
            }

            if (start < full.Start)
            {
                stop += full.Start - start;
                start = full.Start;
            }
            else if (stop > full.Stop)
            {
                start -= stop - full.Stop;
                stop = full.Stop;
            }

            return new GenomicLocation(start, stop);
        }
    }
}
