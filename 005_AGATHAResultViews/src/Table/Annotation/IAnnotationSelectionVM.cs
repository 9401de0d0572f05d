/*
 * Declares the view model for choosing an annotation file and which of its columns to show. It
 * holds the known files, a browse command and the current file, checkable annotation columns with
 * an all-checked toggle, and SNP identifier choices. It also exposes flags for display and
 * enabling, the genome and version details, and error text. GetCheckedColumns reads the column
 * choice as strings and SetSelectedColumns writes it. Validate returns a bool and passes its
 * message out through error.
 */
using AGATHA_ResultViews.Table.Column;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.Annotation
{
    public interface IAnnotationSelectionVM
    {
        bool AllChecked { get; set; }

        ObservableCollection<string> AnnotationFiles { get; }

        ICommand BrowseCommand { get; }

        List<AnnotationColumnVM> Collection { get; }

        string CurrentAnnotationFile { get; set; }

        bool DisplayError { get; }

        bool DisplaySNPIdentifier { get; set; }
        bool DisplayAnnotationColumns { get; set; }

        string ErrorMessage { get; }

        /// <summary>
        /// GenomeVersion, GenomeSpecies, NcbiVersion and JalbeLixVersion come from the current
        /// annotation file.
        /// </summary>
        string GenomeVersion { get; }        

        string GenomeSpecies { get; }

        string NcbiVersion { get; }

        string JalbeLixVersion { get; }

        string SelectedSNPIdentifier { get; set; }

        bool ShowAsEnabled { get; set; }

        bool SNPIdentifierEnabled { get; set; }

        List<AnnotationColumnVM> SNPIdentifiers { get; }

        IEnumerable<string> GetCheckedColumns();

        void SetSelectedColumns(string[] selectedCols);

        bool Validate(out string error);
    }
}
