using AGATHA_ResultViews.Table.WholeGenomeView;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AGATHA_ResultViews.WholeGenomeView {
    /// <summary>
    /// Settings dialog model for the whole genome view tab, with each data type grouped by kind.
    /// </summary>
    public interface IWGVTabConfigVM {

        ObservableCollection<WGVDataTypeVM> AnnotationDataTypeCollection { get; }
        
        /// <summary>
        /// Each collection has a Visibility so that an empty group can be hidden.
        /// </summary>
        Visibility AnnotationDataTypeCollectionVisibility { get; }
        
        /// <summary>
        /// value bound to the radio button for coloring by samples.
        /// </summary>
        bool ColorBySamples { get; set; }
        
        /// <summary>
        /// value bound to the radio button for coloring by data type.
        /// </summary>
        bool ColorByDataTypes { get; set; }
        
        /// <summary>
        /// value bound to check box determining if data is colored by samples or datetype
        /// </summary>
        WGVColorMode ColorMode { get; set; }

        ICommand DefaultCommand { get; }

        ObservableCollection<WGVDataTypeVM> HistogramDataTypeCollection { get; }
        
        Visibility HistogramDataTypeCollectionVisibility { get; }
        
        
        /// <summary>
        /// Moves the selected data type within its collection, which changes the track order.
        /// </summary>
        ICommand MoveDownCommand { get; }

        ICommand MoveUpCommand { get; }
        
        ObservableCollection<WGVDataTypeVM> RegionFileDataTypeCollection { get; }
        
        
        Visibility RegionFileDataTypeCollectionVisibility { get; }

        
        ObservableCollection<WGVDataTypeVM> SampleDataTypeCollection { get; }
        
        
        Visibility SampleDataTypeCollectionVisibility { get; }
        
        bool ShowChromosomesBackgroundColor { get; set; }
        
        bool ShowCytobands { get; set; }
        
        /// <summary>
        /// SortByDataTypes and SortBySamples are the two radio buttons backing SortMode.
        /// </summary>
        bool SortByDataTypes { get; set; }
        
        /// <summary>
        /// value bound to the check box determining if the data types are sorted by samples/data type
        /// </summary>
        bool SortBySamples { get; set; }
        
        /// <summary>
        /// value bound to the sorted order from the radio button for samples/datatypes
        /// </summary>
        WGVSortMode SortMode { get; set; }

        /// <summary>
        /// Writes the settings into the given tab, so call Validate first.
        /// </summary>
        void ApplySettings(Table.WholeGenomeView.IWholeGenomeViewTabVM tab);
        /// <summary>
        /// Returns false with a message in error when the settings cannot be applied.
        /// </summary>
        bool Validate(out string error);
    }
}
