/*
 * Builds the list of genomic annotation database files a user can pick for the whole genome view,
 * and tracks the chosen one. The constructor adds the batch's own file first, then the library
 * folder's *.db files that ReadDescription accepts and IsForBatchGenome matches, and selects the
 * first entry. Setting CurrentAnnotationFile notifies the four version properties and sets or
 * clears the genome mismatch error, which Validate reports. Browse reads a file the user picks,
 * adds it and selects it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using AGATHA_Resources;
using AGATHA_ResultViews.Utility;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;
using DataAccess.SQLite;
using DataAccess.Services;

namespace AGATHA_ResultViews.Table.JalbeLixGenomicAnnotation
{
    /// <summary>
    /// Choice of the JalbeLix genomic annotation file for the whole genome view. It offers the
    /// batch's file and the genomic annotation files (*.db with an "info" table and a cytoband
    /// table) of the library folder that are for the batch's genome version; Browse adds any other.
    /// </summary>
    public class JalbeLixGenomicAnnotationSelectionVM : BaseVM, IJalbeLixGenomicAnnotationSelectionVM
    {
        private readonly IAnalysisResult _analysisResult;
        private readonly IDialogService _dialogService;
        private NAGAFileDescription _currentAnnotationFile;
        private bool _displayError;
        private string _errorMessage;

        public JalbeLixGenomicAnnotationSelectionVM(IAnalysisResult analysisResult, IConfigurationService configurationService,
            ILibraryService libraryService, IDialogService dialogService, IDirectoryService directoryService)
        {
            _analysisResult = analysisResult;
            _dialogService = dialogService;
            AnnotationFiles = new ObservableCollection<NAGAFileDescription>();
            BrowseCommand = new GenericCommand(Browse, true);

            // The batch file is not checked against the batch genome, and because it is added
            // first it becomes the default selection whenever it reads as valid.
            AddFile(analysisResult?.NAGAFileName);

            // A missing configuration or directory service, an empty path or an absent folder
            // skips the library scan.
            var libraryPath = configurationService?.LibraryPath;
            if (!string.IsNullOrEmpty(libraryPath) && directoryService != null && directoryService.Exists(libraryPath))
            {
                // Files are listed in name order ignoring case, so a.db, B.db, c.db keep that
                // order.
                foreach (var file in directoryService.GetFiles(libraryPath, "*.db").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    var description = ReadDescription(file);
                    if (description != null && IsForBatchGenome(description))
                    {
                        AddFile(description);
                    }
                }
            }

            // When no file qualified, the selection stays null and Validate asks the user to
            // choose one.
            CurrentAnnotationFile = AnnotationFiles.FirstOrDefault();
        }

        public ObservableCollection<NAGAFileDescription> AnnotationFiles { get; }

        public NAGAFileDescription CurrentAnnotationFile
        {
            get => _currentAnnotationFile;
            set
            {
                // A false result means the same file was set again, so the notifications and error
                // state are left as they are.
                if (!SetField(ref _currentAnnotationFile, value))
                {
                    return;
                }

                OnPropertyChanged(nameof(GenomeVersion), nameof(GenomeSpecies), nameof(NcbiVersion), nameof(JalbeLixVersion));
                // a file of another genome is offered only after Browse, and is flagged here
                if (value != null && !IsForBatchGenome(value))
                {
                    // This branch is reached only when the batch has a genome version, because
                    // IsForBatchGenome accepts any file otherwise; so _analysisResult is not null
                    // here.
                    ErrorMessage = $"The genomic annotation file is for the genome \"{value.GenomeVersion}\", not for \"{_analysisResult.GenomeVersion}\".";
                    DisplayError = true;
                }
                else
                {
                    ErrorMessage = null;
                    DisplayError = false;
                }
            }
        }

        public string GenomeVersion => CurrentAnnotationFile?.GenomeVersion;

        public string GenomeSpecies => CurrentAnnotationFile?.GenomeSpecies;

        public string NcbiVersion => CurrentAnnotationFile?.NcbiVersion;

        public string JalbeLixVersion => CurrentAnnotationFile?.JalbeLixVersion;

        public bool DisplayError
        {
            get => _displayError;
            private set => SetField(ref _displayError, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetField(ref _errorMessage, value);
        }

        public ICommand BrowseCommand { get; }

        public bool Validate(out string error)
        {
            if (CurrentAnnotationFile == null)
            {
                error = "Please select a JalbeLix genomic annotation file.";
                return false;
            }

            // A genome mismatch blocks validation with the same message the selection produced.
            if (DisplayError)
            {
                error = ErrorMessage;
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// The description of a genomic annotation file, or null when the file is not one (missing,
        /// not an SQLite database, or without the info or cytoband table).
        /// </summary>
        public static NAGAFileDescription ReadDescription(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return null;
            }

            try
            {
                // The table names are checked before the info table is read, so a database without
                // both tables returns null early.
                var tables = new NAGAFileReader(filePath).GetAllTableNames();
                if (!tables.Contains(WGVConstants.NAGA.INFORMATION_TABLE_NAME) || !tables.Contains(WGVConstants.NAGA.Cytoband))
                {
                    return null;
                }

                // The using block disposes the reader even when GetValue throws; the exception
                // then reaches the catch below.
                using (var reader = new InformationTableReader())
                {
                    reader.Initialize(filePath, WGVConstants.NAGA.INFORMATION_TABLE_NAME);
                    return new NAGAFileDescription(filePath,
                        reader.GetValue(WGVConstants.NAGA.GenomeVersionKey),
                        reader.GetValue(WGVConstants.NAGA.GenomeSpeciesKey),
                        reader.GetValue(WGVConstants.NAGA.NcbiVersionKey),
                        reader.GetValue(WGVConstants.NAGA.JalbeLixVersionKey));
                }
            }
            catch (Exception)
            {
                // Any failure while opening or reading, such as a file that is not SQLite, makes
                // the file count as not an annotation file.
                return null;
            }
        }

        /// <summary>
        /// A batch without a genome version takes a file of any genome.
        /// </summary>
        private bool IsForBatchGenome(NAGAFileDescription description)
        {
            var batchGenome = _analysisResult?.GenomeVersion;
            // For example, a batch genome GRCh38 matches a file whose version is grch38, and an
            // empty or null batch genome matches every file.
            return string.IsNullOrEmpty(batchGenome) || string.Equals(batchGenome, description.GenomeVersion, StringComparison.OrdinalIgnoreCase);
        }

        private void AddFile(string filePath)
        {
            AddFile(ReadDescription(filePath));
        }

        private void AddFile(NAGAFileDescription description)
        {
            // Duplicates are found by path ignoring case, so a library file that is also the batch
            // file appears once.
            if (description != null && !AnnotationFiles.Any(f => string.Equals(f.FilePath, description.FilePath, StringComparison.OrdinalIgnoreCase)))
            {
                AnnotationFiles.Add(description);
            }
        }

        private void Browse()
        {
            // Cancelling, or getting back an empty name, leaves the list and the selection
            // unchanged.
            if (!_dialogService.ShowSelectFileDialog("Select JalbeLix Genomic Annotation File", new[] { "*.db" }, out var fileName) || string.IsNullOrEmpty(fileName))
            {
                return;
            }

            var description = ReadDescription(fileName);
            if (description == null)
            {
                _dialogService.ShowMessage($"\"{fileName}\" is not a JalbeLix genomic annotation file.", "Select JalbeLix Genomic Annotation File");
                return;
            }

            // Unlike the library scan, a file of another genome is added here; selecting it sets
            // the mismatch error in the setter.
            AddFile(description);
            // First finds the entry even when AddFile skipped it as already listed, because both
            // compare paths ignoring case.
            CurrentAnnotationFile = AnnotationFiles.First(f => string.Equals(f.FilePath, fileName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
