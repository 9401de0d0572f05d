/*
 * Holds the choices of the step-2 reference dialog, prefilled from the current batch: the parent
 * of the batch folder, the batch name plus "_step2", and a model name built from the array name
 * and the current time. Validate tests the fields in a fixed order and reports only the first
 * problem. CreateStep2Input then reads the batch's sample list and builds the workflow input from
 * every CEL file and from the chosen ones. TakePassedRows and TakeSelectedRows are two faces of
 * one flag, and ChosenRows follows that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AGATHA_Resources;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SampleTable;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.Dialogs.CreateCNReference
{
    /// <summary>
    /// The "Create and Test CN Reference" dialog (best-practices step 2): the name and folder of
    /// the step-2 batch, the name of the CN model it creates, and which samples of the sample table
    /// make the reference (those that passed QC, or those selected).
    /// </summary>
    public class CreateCNReferenceVM : BaseVM, ICreateCNReferenceVM
    {
        /// <summary>
        /// CreateStep2Input appends this extension to CNOutputName unless the name already ends
        /// with it, compared case-insensitively.
        /// </summary>
        private const string ModelExtension = ".cn_models";

        private readonly IDialogService _dialogService;
        private readonly ILibraryService _libraryService;
        private readonly ITableVM _sampleTable;
        private readonly IAnalysisResult _analysisResult;
        private string _outputName;
        private string _outputFolder;
        private string _cnOutputName;
        private bool _takePassedRows = true;

        public CreateCNReferenceVM(IDialogService dialogService, ILibraryService libraryService, ITableVM sampleTable, IAnalysisResult analysisResult)
        {
            _dialogService = dialogService;
            _libraryService = libraryService;
            _sampleTable = sampleTable;
            _analysisResult = analysisResult;

            // Trimming trailing separators first makes GetDirectoryName return the parent of the
            // batch folder, not the folder itself: "C:\Data\Batch1\" gives "C:\Data".
            _outputFolder = Path.GetDirectoryName(analysisResult.DirectoryPath.TrimEnd('\\', '/'));
            _outputName = analysisResult.BatchName + "_step2";
            // Falls back to ArrayTypeName when ArrayDisplayName is null, and stamps the name to
            // the minute in yyyyMMdd_HHmm form.
            _cnOutputName = (analysisResult.ArrayDisplayName ?? analysisResult.ArrayTypeName) + "." + DateTime.Now.ToString("yyyyMMdd_HHmm") + ModelExtension;
        }

        public string OutputName
        {
            get { return _outputName; }
            set { SetField(ref _outputName, value); }
        }

        public string OutputFolder
        {
            get { return _outputFolder; }
            set { SetField(ref _outputFolder, value); }
        }

        public string CNOutputName
        {
            get { return _cnOutputName; }
            set { SetField(ref _cnOutputName, value); }
        }

        public bool TakePassedRows
        {
            get { return _takePassedRows; }
            set
            {
                // TakeSelectedRows is derived from the same field, so its change is raised too;
                // otherwise a control bound to it would show a stale value.
                SetField(ref _takePassedRows, value);
                OnPropertyChanged(nameof(TakeSelectedRows));
            }
        }

        public bool TakeSelectedRows
        {
            get { return !_takePassedRows; }
            // Choosing selected rows is stored as not taking passed rows.
            set { TakePassedRows = !value; }
        }

        /// <summary>
        /// The rows that make the reference: the rows that passed QC, or the selected rows.
        /// </summary>
        private IEnumerable<RowVM> ChosenRows
        {
            get
            {
                if (TakeSelectedRows)
                    return _sampleTable.Collection.SelectedRows;
                // With no FailedCollection, no row counts as failed, and every row of the full
                // collection is chosen.
                var failed = new HashSet<RowVM>(_sampleTable.FailedCollection ?? new List<RowVM>());
                return _sampleTable.FullCollection.Where(row => !failed.Contains(row));
            }
        }

        /// <summary>
        /// Returns true only when every check passes; error then stays null.
        /// </summary>
        public bool Validate(out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(OutputName))
                error = "Batch name cannot be blank.";
            else if (!ResourcesUtils.IsEnglish(OutputName) || !ResourcesUtils.CheckForIllegalCharacter(OutputName, out _))
                error = "Batch name contains characters that are not allowed.\n" + OutputName;
            else if (string.IsNullOrWhiteSpace(OutputFolder) || !Directory.Exists(OutputFolder))
                error = "Output directory does not exist.\n'" + OutputFolder + "'";
            else if (Directory.Exists(Path.Combine(OutputFolder, OutputName)))
                error = "A batch named " + OutputName + " already exists in the output folder.";
            else if (string.IsNullOrWhiteSpace(CNOutputName) || !ResourcesUtils.CheckForIllegalCharacter(CNOutputName, out _))
                error = "Please enter a valid CN reference name.";
            else if (!ChosenRows.Any())
                error = TakeSelectedRows ? "Select at least one sample." : "No sample passed QC.";
            return error == null;
        }

        /// <summary>
        /// The CEL files of all samples of the batch: step 2 analyzes them all.
        /// </summary>
        public IEnumerable<string> GetFullCelFileList(IEnumerable<SampleInfo> sampleInfos)
        {
            return sampleInfos.Select(info => info.FilePath);
        }

        /// <summary>
        /// The CEL file names of the samples that make the reference.
        /// </summary>
        public IEnumerable<string> GetCelFiles(IEnumerable<SampleInfo> sampleInfos)
        {
            // IDs are matched ignoring case, and against both the file name and the full path, so
            // a row ID in either form finds its sample.
            var chosen = new HashSet<string>(ChosenRows.Select(row => row.ID), StringComparer.OrdinalIgnoreCase);
            // Yields file names, whereas GetFullCelFileList yields full paths.
            return sampleInfos.Where(info => chosen.Contains(info.FileName) || chosen.Contains(info.FilePath)).Select(info => info.FileName);
        }

        /// <summary>
        /// What the step-2 workflow is created from, read with the batch's sample list.
        /// </summary>
        internal ReferenceCreationStep2Input CreateStep2Input()
        {
            List<SampleInfo> sampleInfos = ReadSampleInfo();
            // For example "ref" becomes "ref.cn_models", while "ref.CN_MODELS" is kept as it is.
            string modelName = CNOutputName.EndsWith(ModelExtension, StringComparison.OrdinalIgnoreCase) ? CNOutputName : CNOutputName + ModelExtension;
            return new ReferenceCreationStep2Input
            {
                BatchName = OutputName,
                OutputPath = OutputFolder,
                FullCelFileList = GetFullCelFileList(sampleInfos).ToList(),
                CelFiles = GetCelFiles(sampleInfos).ToList(),
                ModelName = modelName,
                ArrayTypePackageName = _analysisResult.ArrayTypePackageName
            };
        }

        private List<SampleInfo> ReadSampleInfo()
        {
            // The binary sample list is used when the batch contains it; otherwise the text one is
            // read, with the flag telling ReadFrom which format to parse.
            bool binary = _analysisResult.PartExists(@"AxiomAnalysisSuiteData\sample_info.bin");
            using (Stream stream = _analysisResult.GetStreamByName(binary ? @"AxiomAnalysisSuiteData\sample_info.bin" : @"AxiomAnalysisSuiteData\sample_info.txt"))
            {
                // The stream is disposed once ReadFrom has returned the list.
                return SampleInfo.ReadFrom(stream, binary);
            }
        }

        public FrameworkElement CreateView()
        {
            return new CreateCNReferenceView { DataContext = this };
        }
    }
}
