/*
 * Lets the user pick an annotation database and the columns to show from it, and reports why a
 * file cannot be used. Setting CurrentAnnotationFile, whether from the constructor, Browse or a
 * binding, reloads the column lists and genome information through LoadAnnotationFile and raises
 * change notifications for all of them. The constructor must choose the file before it checks the
 * table's annotation columns, because SetSelectedColumns only marks columns that are already
 * loaded. Collection holds the selectable columns, and SNPIdentifiers holds the same columns plus
 * the probeset ID, as separate view model objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using DataAccess.SQLite;

namespace AGATHA_ResultViews.Table.Annotation
{
    /// <summary>
    /// Chooses an annotation database for the batch's array type and the annotation columns to
    /// show from it. The files offered are the batch's current annotation file and the newest one
    /// of the library; Browse adds any other. The columns already shown as annotations in the table
    /// start checked.
    /// </summary>
    public class AnnotationSelectionVM : BaseVM, IAnnotationSelectionVM
    {
        /// <summary>
        /// This column is listed as a SNP identifier but never as a selectable column, and it is
        /// the default identifier choice.
        /// </summary>
        private const string ProbesetIdColumn = "Probe_Set_ID";

        private readonly ILibraryService _libraryService;
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;

        private string _currentAnnotationFile;
        private bool _displayError;
        private string _errorMessage;
        private bool _displaySNPIdentifier;
        private bool _displayAnnotationColumns = true;
        private string _selectedSNPIdentifier = ProbesetIdColumn;
        private bool _showAsEnabled = true;
        private bool _snpIdentifierEnabled = true;

        public AnnotationSelectionVM(ILibraryService libraryService, IAnalysisResult analysisResult, ITableVM table, IDialogService dialogService, IConfigurationService configurationService = null)
        {
            _libraryService = libraryService;
            _analysisResult = analysisResult;
            _dialogService = dialogService;

            AnnotationFiles = new ObservableCollection<string>();
            Collection = new List<AnnotationColumnVM>();
            SNPIdentifiers = new List<AnnotationColumnVM>();
            BrowseCommand = new GenericCommand(Browse, true);

            // The batch's file is offered only if it still exists on disk. The library file is
            // added only when it differs from the batch's file ignoring case, so the same file is
            // never listed twice.
            var batchFile = analysisResult.AnnotationFileName;
            if (!string.IsNullOrEmpty(batchFile) && File.Exists(batchFile))
            {
                AnnotationFiles.Add(batchFile);
            }
            var libraryFile = libraryService?.GetAnnotationFile(analysisResult);
            if (!string.IsNullOrEmpty(libraryFile) && !AnnotationFiles.Contains(libraryFile, StringComparer.OrdinalIgnoreCase))
            {
                AnnotationFiles.Add(libraryFile);
            }

            // With no file offered, FirstOrDefault returns null, which equals the initial field,
            // so no load runs and the lists stay empty.
            CurrentAnnotationFile = AnnotationFiles.FirstOrDefault();

            if (table != null)
            {
                // Runs after the file is loaded, so the table's current annotation columns start
                // checked; a table column that is not in the file is ignored.
                SetSelectedColumns(table.AllColumns.Where(c => c.IsAnnotation).Select(c => c.ColumnKey).ToArray());
            }
        }

        public ObservableCollection<string> AnnotationFiles { get; }

        public ICommand BrowseCommand { get; }

        public List<AnnotationColumnVM> Collection { get; private set; }

        public List<AnnotationColumnVM> SNPIdentifiers { get; private set; }

        /// <summary>
        /// Choosing a file reads its columns, its array type and its genome information.
        /// </summary>
        public string CurrentAnnotationFile
        {
            get { return _currentAnnotationFile; }
            set
            {
                // The comparison is exact, so selecting the current file again neither reloads it
                // nor resets the checks.
                if (_currentAnnotationFile == value) return;
                _currentAnnotationFile = value;
                LoadAnnotationFile(value);
                OnPropertyChanged(nameof(CurrentAnnotationFile), nameof(Collection), nameof(SNPIdentifiers), nameof(AllChecked),
                    nameof(GenomeVersion), nameof(GenomeSpecies), nameof(NcbiVersion), nameof(JalbeLixVersion));
            }
        }

        public bool AllChecked
        {
            // False when there are no columns, so an empty or failed file never shows the box as
            // checked.
            get { return Collection.Count > 0 && Collection.All(c => c.IsChecked); }
            set
            {
                // Checks or clears every column, then raises AllChecked once for the whole change.
                foreach (var column in Collection)
                {
                    column.IsChecked = value;
                }
                OnPropertyChanged(nameof(AllChecked));
            }
        }

        public bool DisplayError
        {
            get { return _displayError; }
            private set { SetField(ref _displayError, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set { SetField(ref _errorMessage, value); }
        }

        public bool DisplaySNPIdentifier
        {
            get { return _displaySNPIdentifier; }
            set { SetField(ref _displaySNPIdentifier, value); }
        }

        public bool DisplayAnnotationColumns
        {
            get { return _displayAnnotationColumns; }
            set { SetField(ref _displayAnnotationColumns, value); }
        }

        public string SelectedSNPIdentifier
        {
            get { return _selectedSNPIdentifier; }
            set { SetField(ref _selectedSNPIdentifier, value); }
        }

        public bool ShowAsEnabled
        {
            get { return _showAsEnabled; }
            set { SetField(ref _showAsEnabled, value); }
        }

        public bool SNPIdentifierEnabled
        {
            get { return _snpIdentifierEnabled; }
            set { SetField(ref _snpIdentifierEnabled, value); }
        }

        public string GenomeVersion { get; private set; }

        public string GenomeSpecies { get; private set; }

        public string NcbiVersion { get; private set; }

        public string JalbeLixVersion { get; private set; }

        public IEnumerable<string> GetCheckedColumns()
        {
            return Collection.Where(c => c.IsChecked).Select(c => c.Name).ToList();
        }

        /// <summary>
        /// Checks exactly the named columns (names compare ignoring case).
        /// </summary>
        public void SetSelectedColumns(string[] selectedCols)
        {
            var selected = new HashSet<string>(selectedCols ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (var column in Collection)
            {
                // Columns that are not named are cleared, and a null array clears all of them. For
                // example, {"gene_symbol"} checks a column named Gene_Symbol and unchecks every
                // other column.
                column.IsChecked = selected.Contains(column.Name);
            }
            OnPropertyChanged(nameof(AllChecked));
        }

        public bool Validate(out string error)
        {
            if (string.IsNullOrEmpty(CurrentAnnotationFile))
            {
                error = "Please select an annotation file.";
                return false;
            }
            // A file that could not be used has no columns; a warning about skipped columns does
            // not stop the choice.
            if (DisplayError && SNPIdentifiers.Count == 0)
            {
                error = ErrorMessage;
                return false;
            }
            error = null;
            return true;
        }

        /// <summary>
        /// Raises only AllChecked, without reloading anything, so the all-columns box can follow a
        /// change to a single column.
        /// </summary>
        internal void RaiseIsCheckedPropertyChanged()
        {
            OnPropertyChanged(nameof(AllChecked));
        }

        private void Browse()
        {
            // A cancelled dialog or an empty name leaves the current choice unchanged.
            if (!_dialogService.ShowSelectFileDialog("Select Annotation File", new[] { "*.db" }, out var fileName) || string.IsNullOrEmpty(fileName))
            {
                return;
            }
            if (!AnnotationFiles.Contains(fileName, StringComparer.OrdinalIgnoreCase))
            {
                AnnotationFiles.Add(fileName);
            }
            // Selects the stored entry rather than the returned name, so a name that differs only
            // in case matches the current file exactly in the setter and does not trigger a
            // reload.
            CurrentAnnotationFile = AnnotationFiles.First(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A file of another array type, or one that cannot be read, leaves no columns and shows
        /// the reason.
        /// </summary>
        private void LoadAnnotationFile(string annotationFilePath)
        {
            // Everything is reset first, so a file that fails, or an empty path, leaves no
            // columns, genome values or message from the previous file.
            Collection = new List<AnnotationColumnVM>();
            SNPIdentifiers = new List<AnnotationColumnVM>();
            GenomeVersion = GenomeSpecies = NcbiVersion = JalbeLixVersion = null;
            DisplayError = false;
            ErrorMessage = null;
            if (string.IsNullOrEmpty(annotationFilePath))
            {
                return;
            }

            try
            {
                AnnotationTableReader.GetAnnotationInfo(annotationFilePath, out var arrayType, out var columns, out var message);
                // The array type check comes after the columns are read, so the thrown message can
                // name the file's array type. The exception lands in the catch below, which clears
                // the lists and shows the message.
                if (_libraryService != null && !_libraryService.CheckAnnotationFile(annotationFilePath, _analysisResult))
                {
                    throw new Exception(string.Format("The annotation file is for the array type \"{0}\", not for \"{1}\".", arrayType, _analysisResult.ArrayTypeName));
                }

                foreach (var column in columns)
                {
                    SNPIdentifiers.Add(new AnnotationColumnVM(column.Key, column.Value, this));
                    // The probeset ID column is matched ignoring case. Each list gets its own
                    // objects, so checking a column in Collection does not change its entry in
                    // SNPIdentifiers.
                    if (!column.Key.Equals(ProbesetIdColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        Collection.Add(new AnnotationColumnVM(column.Key, column.Value, this));
                    }
                }

                // The reader comes from the container and is disposed after the four genome values
                // are read by key from the file's Information table.
                using (var informationReader = Bootstrapper.Resolve<IInformationTableReader>())
                {
                    informationReader.Initialize(annotationFilePath, "Information");
                    GenomeVersion = informationReader.GetValue("genome-version");
                    GenomeSpecies = informationReader.GetValue("genome-species");
                    NcbiVersion = informationReader.GetValue("genome-version-ncbi");
                    JalbeLixVersion = informationReader.GetValue("jalbelix-annotation-jalbelix-build");
                }

                // A message from reading the columns is shown as a warning but the columns are
                // kept, so Validate still accepts the file.
                if (!string.IsNullOrEmpty(message))
                {
                    ErrorMessage = message;
                    DisplayError = true;
                }
            }
            catch (Exception ex)
            {
                // The lists are replaced because columns added before the failure would otherwise
                // remain. An empty SNPIdentifiers list is how Validate tells this failure apart
                // from a warning.
                Collection = new List<AnnotationColumnVM>();
                SNPIdentifiers = new List<AnnotationColumnVM>();
                ErrorMessage = ex.Message;
                DisplayError = true;
            }
        }
    }
}
