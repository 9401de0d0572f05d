using AGATHA_Resources;
using AGATHA_ResultViews.WholeGenomeView;
using AGATHA_ResultViews.WholeGenomeView.Cytoband;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.WholeGenomeView {
    /// <summary>
    /// View model for the whole genome view tab, with tracks, location history and zoom commands.
    /// </summary>
    public interface IWholeGenomeViewTabVM {
        
        /// <summary>
        /// list of all tracks that we are currently displaying.
        /// </summary>
        List<WGVTrackVM> AllTracks { get; }

        /// <summary>
        /// Bound to the redo button, which stays enabled only while a location is queued.
        /// </summary>
        bool CanRedoLocation { get; }

        bool CanUndoLocation { get; }

        /// <summary>
        /// Raw chromosome data, while Chromosomes holds the view models placed on the x-axis.
        /// </summary>
        IChromosomeCollection ChromosomesModel { get; set; }

        IWGVChromosomeCollection Chromosomes { get; }

        ICommand ClearContextMenuTrackSelectionCommand { get; }

        ICommand ClearHighlightedRegionCommand { get; }

        WGVTrackVM ContextMenuTrack { get; set; }

        /// <summary>
        /// Location shown now, in whole genome x-axis coordinates.
        /// </summary>
        GenomicLocation CurrentLocation { get; }

        
        /// <summary>
        /// the tracks that are displayed in the panel below the frozen track panel.
        /// For example: samples, repro-seq tiles, copy number
        /// </summary>
        List<WGVTrackVM> CurrentTracks { get; }
        
        /// <summary>
        /// track that displays cytoband information.
        /// </summary>
        WGVCytobandTrackVM CytobandTrack { get; }
        
        /// <summary>
        /// All data types that appear in the left column under the Track heading. 
        /// 
        /// For example: Samples, Probeset, Repro-Seq, Annotation, Segments
        /// </summary>
        List<WGVDataTypeVM> DataTypes { get; }
        
        /// <summary>
        /// Splits the frozen track panel from the scrolling panel.
        /// </summary>
        GridLength FrozenPanelHeight { get; set; }
        
        /// <summary>
        /// tracks that are displayed in the panel above the current track panel.  Vertical scrolling is controlled
        /// by the IsFrozen flag on the ITrackVM
        /// </summary>
        List<WGVTrackVM> FrozenTracks { get; }
        
        /// <summary>
        /// Matched to the chromosomes and byte range that exists in this view.
        /// This corresponds to all probe position on the x-axis.
        /// </summary>
        GenomicLocation FullLocation { get; set; }
        
        bool HasFrozenTrack { get; }
        
        WGVHighlightedRegionVM HighlightedRegion { get; }
        
        ICommand HighlightSelectedRegionCommand { get; }
        
        /// <summary>
        /// True while locations are being synced, so updates can skip repeat work.
        /// </summary>
        bool IsSyncing { get; set; }
        
        /// <summary>
        /// Caps how many sample tracks are drawn at once.
        /// </summary>
        int MaxNumberOfDisplaySamples { get; set; }
        
        /// <summary>
        /// Smallest span a zoom may reach, in x-axis position units.
        /// </summary>
        long MinLocationLength { get; set; }
        
        /// <summary>
        /// Source of the cytobands and pseudoautosomal regions shown in the view.
        /// </summary>
        INAGAFileReader NAGAFileReader { get; set; }
        
        bool PanningEnabled { get; set; }
        
        
        ICommand RedoLocationCommand { get; }

        
        bool ShowChromosomesBackgroundColor { get; set; }
        
        bool ShowCytobands { get; set; }
        
        /// <summary>
        /// used to specifically support the radio button selection at the top of the WGV panel.
        /// </summary>
        ViewProperty<WGVColorMode> ColorModeProperty { get; }
        
        /// <summary>
        /// used to specifically support the radio button selection at the top of the WGV panel.
        /// </summary>
        ViewProperty<WGVSortMode> SortModeProperty { get; }

        WGVSuggestionTextBoxVM SuggestionTextBox { get; }

        ICommand UndoLocationCommand { get; }
        
        /// <summary>
        /// Panning and zoom rect are separate mouse modes shown by separate flags.
        /// </summary>
        bool ZoomRectEnabled { get; set; }
        
        ICommand ZoomToHighlightedRegionCommand { get; }

        ICommand ZoomToSelectedRegionCommand { get; }

        /// <summary>
        /// Pushes a location onto the undo history.
        /// </summary>
        void AddToUndoLocation(GenomicLocation location);

        /// <summary>
        /// Empties both histories, for example when a new data set is loaded.
        /// </summary>
        void ClearRedoUndoLocations();

        /// <summary>
        /// Move the screen to look at a new location.  This will result in all data tracks redrawing data.
        /// </summary>
        /// <param name="translatedWGVLocation"></param>
        /// <param name="addPadding"></param>
        void GoToLocation(GenomicLocation translatedWGVLocation, bool addPadding);

        /// <summary>
        /// Builds the track lists from the data types.
        /// </summary>
        void LoadTracks();
        void RedoLocation();
        void UndoLocation();

        /// <summary>
        /// updateUndoLocation records the old location for undo, and changeSearchTextBox rewrites
        /// the search text to match.
        /// </summary>
        void UpdateCurrentLocation(GenomicLocation newLocation, bool updateUndoLocation, bool changeSearchTextBox);

        /// <summary>
        /// Writes CurrentLocation back into the search box as coordinates.
        /// </summary>
        void UpdateSearchTextBoxWithCurrentCoordinates();
    }
}
