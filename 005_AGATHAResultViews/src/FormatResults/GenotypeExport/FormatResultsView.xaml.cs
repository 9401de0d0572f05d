/*
 * Checks the genotype export settings held by the bound view model before an export goes ahead,
 * acting as the dialog's IValidateDialog. Validate runs its checks in a fixed order (file format,
 * annotation, pedigree for the Plink formats, output folder, output name, existing output files,
 * then the probe set list) and stops at the first failure, returning false with a message in
 * error. Folder and name failures also set HasErrorFolder or HasErrorFile on the view model so the
 * matching fields can be flagged. Two of the checks ask the user through the dialog service, and
 * declining turns into a validation failure.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    /// <summary>
    /// Interaction logic for FormatResultsView.xaml
    /// </summary>
    public partial class FormatResultsView : UserControl, IValidateDialog
    {

        /// <summary>
        /// Title used on both confirmation message boxes this view shows.
        /// </summary>
        public const string MessageTitle = "Export Genotyping Data";
        #region Private Fields
        private readonly IDialogService _dialogService;
        private readonly IDirectoryService _directoryService;
        private readonly IFileService _fileService;
        #endregion
        #region Constructor
        public FormatResultsView(IDialogService dialogService, IDirectoryService directoryService, IFileService fileService)
        {
            Ensure.NotNull(dialogService, nameof(dialogService));
            _dialogService = dialogService;
            Ensure.NotNull(directoryService, nameof(directoryService));
            _directoryService = directoryService;
            Ensure.NotNull(fileService, nameof(fileService));
            _fileService = fileService;
            InitializeComponent();


        }
        #endregion

        #region Internal properties

        /// <summary>
        /// The view model is the control's DataContext; if DataContext is null or of another type
        /// this returns null, and Validate then accepts without checking anything.
        /// </summary>
        internal IFormatResultsVM VM
        {
            get { return DataContext as IFormatResultsVM; }
            set { DataContext = value; }
        }

        #endregion


        public bool Validate(out string error)
        {
            error = null;
            // With no view model bound there is nothing to check, so the dialog is treated as
            // valid.
            if (VM == null)
                return true;

            // Rejects any format value outside the four supported ones before any format-specific
            // checks run.
            if (!VM.CurrentFileFormat.IsValid())
            {
                error = "Unexpected export file format.";
                return false;
            }


            // Validate Annotation
            if (VM.IsUseAnnotation && VM.AnnotationSelector != null &&
                !VM.AnnotationSelector.Validate(out error))
            {
                // The annotation selector fills error itself, and its message is returned
                // unchanged; annotation is only checked when IsUseAnnotation is set and a selector
                // exists.
                return false;
            }

            // Validate Pedigree
            if (VM.CurrentFileFormat.IsPlink())
            {
                // For the Plink formats, leaving out pedigree is allowed only after the user
                // answers Yes; the Plink_T wording also warns that the TFAM file will not be
                // written.
                if (!VM.IsIncludePedigree)
                {
                    string msgDlg = VM.CurrentFileFormat == FileFormat.Plink ? "Warning: You have selected to not include pedigree information in your PLINK export. No pedigree information, including phenotype, sex, parent_ids, or family_id will be included. Using these results with PLINK will require additional command-line arguments to tell PLINK to ignore these expected columns:  --no-fid, --no-parents, --no-sex, --allow-no-sex, and --no-pheno flags.\n\nFor more information on the required pedigree information, please consult the PLINK website: http://pngu.mgh.harvard.edu/~purcell/plink/data.shtml#ped\n\nDo you want to continue?"
                        : "Warning: You have selected to not include pedigree information in your PLINK export. No pedigree information, including phenotype, sex, parent_ids, or family_id will be included. Using these results with PLINK will require additional command-line arguments to tell PLINK to ignore these expected columns:  --no-fid, --no-parents, --no-sex, --allow-no-sex, and --no-pheno flags.\n\nFor more information on the required pedigree information, please consult the PLINK website: http://pngu.mgh.harvard.edu/~purcell/plink/data.shtml#ped\n\nWarning: TFAM file will not be created.\n\nDo you want to continue with the generation of the .MAP and .TPED files?";
                    // Answering No aborts with an error instead of continuing without pedigree.
                    if (!_dialogService.ShowMessage(msgDlg, MessageTitle, DialogButtons.YesNo))
                    {
                        error = "Warning: Export aborted by user. Pedigree Information File was not present.";
                        return false;
                    }
                }
                // When pedigree is included, a pedigree error reported by the view model blocks
                // the export.
                if (VM.IsIncludePedigree &&
                    VM.HasErrorPedigree)
                {
                    error = "Pedigree information was not found. Please import sample information and try again.";
                    return false;
                }
            }
            // Validate export folder
            if (string.IsNullOrWhiteSpace(VM.OutputFolder))
            {
                // Folder checks run in the order blank, non-English characters, invalid path
                // characters, then existence, and each failure flags HasErrorFolder.
                error = "Please specify the output path.";
                VM.HasErrorFolder = true;
                return false;
            }
            if (!ResourcesUtils.IsEnglish(VM.OutputFolder)) // not us characters
            {
                error = "Output folder cannot contain non-US English characters.";
                VM.HasErrorFolder = true;
                return false;
            }
            // Check for illegal characters
            if (VM.OutputFolder.IndexOfAny(Path.GetInvalidPathChars()) > -1)
            {
                error = "Invalid character(s) in path.\n" + VM.OutputFolder;
                VM.HasErrorFolder = true;
                return false;
            }
            // Existence is checked through the directory service, and the folder is not created
            // here.
            if (!_directoryService.Exists(VM.OutputFolder))
            {
                error = "Output directory does not exist.\n'" + VM.OutputFolder + "'";
                VM.HasErrorFolder = true;
                return false;
            }

            // Validate export file

            if (string.IsNullOrWhiteSpace(VM.OutputName))
            {
                // Name checks follow the same pattern as the folder checks but flag HasErrorFile
                // instead.
                error = "Output name cannot be blank.";
                VM.HasErrorFile = true;
                return false;
            }
            if (!ResourcesUtils.IsEnglish(VM.OutputName))
            {
                error = "Output name cannot contain non-US English characters.";
                VM.HasErrorFile = true;
                return false;
            }

            // Rejects names such as ".run" or "run." as well as a lone dot.
            if ((VM.OutputName.StartsWith(".") || VM.OutputName.EndsWith(".") || VM.OutputName.Equals(".", StringComparison.OrdinalIgnoreCase)))
            {
                error = "The output name can not start with, end with, or only contain a dot character.";
                VM.HasErrorFile = true;
                return false;
            }

            // ResourcesUtils reports the offending character through illegalChar, which is shown
            // in the message together with the name.
            if (!ResourcesUtils.CheckForIllegalCharacter(VM.OutputName, out var illegalChar))
            {
                error = string.Format("The character '{0}' is not allowed for output name.\n{1}",
                    illegalChar, VM.OutputName);
                VM.HasErrorFile = true;
                return false;
            }
            // output name checks out... Check if output exists...
            try
            {
                // Looks for any file named OutputName followed by a dot and any extension; a name
                // of "run1" gives the pattern "run1.*", which matches run1.txt or run1.suitcase.
                var files = _directoryService.GetFiles(VM.OutputFolder, PathChangeExtension(VM.OutputName, ".*"));
                if (files.Length > 0)
                {
                    string outputFile = Path.Combine(VM.OutputFolder, VM.OutputName);
                    outputFile = PathChangeExtension(outputFile, ".*");
                    var batchFileName = PathChangeExtension(VM.OutputName, ".suitcase"); 
                    // The batch file warning is added only when one of the found files ends with
                    // OutputName plus ".suitcase".
                    var msgDlg = "Output file already exists.\n"
                        + outputFile + "\n\n"
                        + (files.Any(file => file.EndsWith(batchFileName))
                            ? "Warning:\nThis may also include one of the Batch files. Suggest changing the indicated fields.\n\n"
                            : string.Empty) +
                        "Ok to proceed and overwrite.\n\nCancel to go back and change.";
                    // OK keeps going and the existing files will be overwritten; Cancel fails
                    // validation and flags both the name and the folder.
                    if (!_dialogService.ShowMessage(msgDlg, MessageTitle, DialogButtons.OKCancel))
                    {
                        error = "Change indicated fields";
                        VM.HasErrorFile = true;
                        VM.HasErrorFolder = true;
                        return false;
                    }
                }
                error = null;
            }
            catch (Exception ex)
            {
                // An exception while listing the folder becomes the validation message and flags
                // the folder field.
                error = ex.Message;
                VM.HasErrorFolder = true;
                return false;
            }
            // Validate snp list file
            if (!string.IsNullOrEmpty(VM.SnpListFile) &&
                !string.Equals(VM.SnpListFile, VM.SelectedSnpListFile, StringComparison.InvariantCultureIgnoreCase) &&
                !_fileService.Exists(VM.SnpListFile))
            {
                // The probe set list file is checked for existence only when it is set and
                // differs, ignoring case, from SelectedSnpListFile, so an unchanged selection is
                // not checked again.
                error = "ProbeSet List file does not exist.\n" + VM.SnpListFile;
                VM.HasErrorSnpList = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends the suffix to the whole string without removing anything, so "run1" with ".*"
        /// gives "run1.*".
        /// </summary>
        private static string PathChangeExtension(string original, string @extension)
        {
            return original + @extension;
        }
    }
}
