using AGATHA_ResultViews.Utility;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.JalbeLixGenomicAnnotation
{
    /// <summary>
    /// View model for choosing a JalbeLix genomic annotation file.
    /// </summary>
    public interface IJalbeLixGenomicAnnotationSelectionVM
    {
        ObservableCollection<NAGAFileDescription> AnnotationFiles { get; }
        NAGAFileDescription CurrentAnnotationFile { get; set; }
        /// <summary>
        /// GenomeVersion, GenomeSpecies, NcbiVersion and JalbeLixVersion come from
        /// CurrentAnnotationFile.
        /// </summary>
        string GenomeVersion { get; }
        string GenomeSpecies { get; }
        string NcbiVersion { get; }        
        string JalbeLixVersion { get; }
        /// <summary>
        /// When DisplayError is true, ErrorMessage holds the text to show.
        /// </summary>
        bool DisplayError { get; }
        string ErrorMessage { get; }

        /// <summary>
        /// Returns false with the reason in error.
        /// </summary>
        bool Validate(out string error);

        ICommand BrowseCommand { get; }
    }
}
