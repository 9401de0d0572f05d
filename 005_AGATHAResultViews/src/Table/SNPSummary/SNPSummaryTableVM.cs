/*
 * Builds the view model for the SNP summary table on top of the shared table base. At
 * initialization it adds optional columns and restores annotation columns named in a tab-separated
 * setting, and it loads those columns on a worker thread. It defines the default view: which
 * columns are visible, their widths and their order, part of which follows the
 * HideSNPQCClassification configuration flag. The same flag turns off saved table settings. Row
 * actions add or remove the selected probeset IDs in list files under the result's snpLists
 * folder, then refresh the ID-column filter or the MyRecommended column when the changed list is
 * in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.SNPListDialog;

namespace AGATHA_ResultViews.Table.SNPSummary
{
    /// <summary>
    /// Table view model for SNP summary rows; the probeset_id column serves as both the ID column
    /// name and key.
    /// </summary>
    public class SNPSummaryTableVM : TableVM, ISNPSummaryTableVM
    {
        private readonly ILibraryService _libraryService;
        private readonly IDirectoryService _directoryService;
        /// <summary>
        /// Read once at construction and true only when the cached value is exactly the string
        /// "True", so "true" or a missing value leaves classification columns visible.
        /// </summary>
        private readonly bool _hideSNPQCClassification;

        /// <summary>
        /// libraryService and directoryService are checked for null here; configurationService is
        /// passed to the base and then read directly.
        /// </summary>
        public SNPSummaryTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService, IDirectoryService directoryService, IFileService fileService)
            : base(analysisResult, dialogService, configurationService, fileService)
        {
            Ensure.NotNull(libraryService, nameof(libraryService));
            Ensure.NotNull(directoryService, nameof(directoryService));
            _libraryService = libraryService;
            _directoryService = directoryService;
            _hideSNPQCClassification = configurationService.GetCachedValue("HideSNPQCClassification") == "True";
        }

        protected override void OnInitialize(bool showInitializeProgress)
        {
            // The changed-call column is added only when a SNP data reader exists, and before any
            // path below reaches base initialization.
            if (AnalysisResult.CurrentSNPDataReader != null)
            {
                AllColumns.Add(new SNPChangedColumnVM(DialogService, AnalysisResult, FullCollection));
            }

            // Try to initialize the default annotations (saved in settings if user has saved annotation file)
            var annotationSettingString = AnalysisResult.GetSetting("Viewer.SNPSummaryTable.Annotation", null);
            // The setting holds the annotation file path followed by the column names to select,
            // all tab-separated; for example "a.csv\tCol1\tCol2" gives path a.csv and columns Col1
            // and Col2.
            if (string.IsNullOrWhiteSpace(annotationSettingString))
            {
                base.OnInitialize(showInitializeProgress);
                return;
            }
            var tokens = annotationSettingString.Split(new []{ '\t' });
            // A lone path with no column names (one token) or a blank path skips annotation
            // loading entirely.
            if (tokens.Length <= 1 || string.IsNullOrWhiteSpace(tokens[0]))
            {
                base.OnInitialize(showInitializeProgress);
                return;
            }
            var annotationFilePath = tokens[0];
            var annotationsToSelect = new List<string>();
            // Blank names, such as those left by doubled or trailing tabs, are dropped.
            for (var index = 1; index < tokens.Length; index++)
            {
                if (!string.IsNullOrWhiteSpace(tokens[index]))
                {
                    annotationsToSelect.Add(tokens[index]);
                }
            }
            try
            {
                // If the stored path no longer exists, a file with the same name is looked for in
                // the folder of the result's array type package.
                if (!FileService.Exists(annotationFilePath))
                {
                    // In case the Array Type file has been moved (say to another computer), see if it's packaged with this array type
                    annotationFilePath = Path.Combine(_libraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName), Path.GetFileName(annotationFilePath));
                    if (!FileService.Exists(annotationFilePath))
                    {
                        // Thrown only to reach the catch below, which discards it, so
                        // initialization goes on without annotations.
                        throw new FileNotFoundException($"\"{Path.GetFileName(annotationFilePath)}\" cannot be found.", annotationFilePath);
                    }
                }
                // LoadAnnotationColumns is async void, so this call returns at its first await;
                // only exceptions raised before that point reach this catch, and the columns may
                // be added after base initialization has run.
                LoadAnnotationColumns(annotationFilePath, annotationsToSelect.ToArray());
            }
            catch (Exception)
            {
                // If there's any issue finding the stored defaults, ignore it
            }
            // Reached on every path that gets past the early returns, whether or not the stored
            // annotations could be found.
            base.OnInitialize(showInitializeProgress);
        }

        /// <summary>
        /// Replaces all annotation columns with the requested columns from the given file. Existing
        /// annotation columns are removed first, so an empty selection simply clears them. The
        /// dialog message is set for the load and restored to its value on entry when the method
        /// finishes.
        /// </summary>
        public async void LoadAnnotationColumns(string annotationFilePath, string[] columnsToSelect)
        {
            var originalMessage = DialogService.Message;
            DialogService.Message = "Loading Annotations";
            RemoveColumns(AllColumns.Where(c => c.IsAnnotation).ToArray());

            // With no columns selected, only the removal above takes effect; the process is ended
            // and the message restored before returning.
            if (columnsToSelect.Length <= 0)
            {
                DialogService.EndProcess(true);
                DialogService.Message = originalMessage;
                return;
            }

            DialogService.BeginProcess(true);
            try
            {
            // Reader setup, column replacement and the information lookup all run off the UI
            // thread; column names are matched case-insensitively when adding or replacing.
            await Task.Run(() =>
                {
                    var annotationReader = Bootstrapper.Resolve<IAnnotationTableReader>();
                    annotationReader.Initialize(annotationFilePath, columnsToSelect);
                    AddOrReplaceColumns(annotationReader, true, StringComparison.OrdinalIgnoreCase);

                    // Get and store annotation file information
                    using (var informationReader = Bootstrapper.Resolve<IInformationTableReader>())
                    {
                        // Reads the table named Information from the same annotation file; the
                        // four keys below are stored on the analysis result together with the file
                        // path.
                        informationReader.Initialize(annotationFilePath, "Information");
                        var annotationFileInfo = new Dictionary<string, string>
                        {
                            ["genome-version"] = informationReader.GetValue("genome-version"),
                            ["genome-species"] = informationReader.GetValue("genome-species"),
                            ["genome-version-ncbi"] = informationReader.GetValue("genome-version-ncbi"),
                            ["jalbelix-annotation-jalbelix-build"] = informationReader.GetValue("jalbelix-annotation-jalbelix-build")
                        };
                        AnalysisResult.SetAnnotationInformation(annotationFilePath, annotationFileInfo);
                    }
                });
            }
            catch (Exception)
            {
                // If the annotation file cannot be read, continue without annotations
            }
            // Reached whether loading succeeded or failed, because exceptions from the background
            // work are swallowed above.
            DialogService.EndProcess(true); //run on GUI Thread
            DialogService.Message = originalMessage;
        }

        protected override string IDColumnName => IDColumnKey;

        /// <summary>
        /// Both the ID column name and key resolve to this value.
        /// </summary>
        protected override string IDColumnKey => "probeset_id";

        protected override ITableReader GetTableReader()
        {
            return AnalysisResult.GetSNPSummaryTableReader();
        }

        /// <summary>
        /// Prefix of this table's settings keys; the annotation setting read at initialization uses
        /// it too.
        /// </summary>
        protected override string TableKey => "Viewer.SNPSummaryTable";

        /// <summary>
        /// Yields a single view named "Default View". Every column in AllColumns gets one setting:
        /// hidden unless its key is listed below, with no sort and the Or filter mode.
        /// </summary>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            var defaultViewSettings = new TableViewSettingVM("Default View", true);
            var columnSettings = new List<ColumnSetting>();
            foreach (var columnVM in AllColumns)
            {
                var visible = false;
                switch (columnVM.ColumnKey) //just hard code
                {
                    case "probeset_id":
                    case "affy_snp_id":

                    case "H.W.p-Value":
                    case "ChangedCall":
                    case "sex_metrics":

                    case "CR":
                    case "MinorAlleleFrequency":
                    case "FLD":
                    case "n_A":
                    case "n_B":
                    case "HomFLD":
                    case "HomHet":
                    case "HetSO":
                    case "HomRO":
                    case "Nclus":
                    case "n_CN0":
                    case "nMinorAllele":
                    case "BestProbeset":
                    case "n_AA":
                    case "n_AB":
                    case "n_BB":
                    case "n_NC":
                    case "hemizygous":

                    case "gender_metrics":
                        visible = true;
                        break;
                    // These two classification columns are visible only when the configuration
                    // does not hide them.
                    case "ConversionType":
                    case "BestandRecommended":
                        visible = !_hideSNPQCClassification;
                        break;
                    default:
                        break;
                }

                var width = columnVM.DefaultWidth;
                // n_A, n_B and n_CN0 get a fixed width of 40; every other column keeps its default
                // width.
                switch (columnVM.ColumnKey)
                {
                    case "n_A":
                    case "n_B":
                    case "n_CN0":
                        width = 40;
                        break;
                }
                columnSettings.Add(new ColumnSetting(columnVM.ColumnKey, columnVM.ColumnOrderIndex, width, visible, ColumnSortDirection.None, ColumnFilterMode.Or));
            }

            // Order indexes are overwritten with the default order before the settings are added,
            // sorted by that order.
            defaultViewSettings.ColumnSettings.AddRange(GetDefaultOrder(columnSettings, _hideSNPQCClassification));
            yield return defaultViewSettings;
        }

        /// <summary>
        /// Returns false whenever classification is hidden.
        /// </summary>
        protected override bool UseSavedTableSettings()
        {
            return !_hideSNPQCClassification;
        }

        /// <summary>
        /// Gives each column its position in the key list; keys not in the list all get the list
        /// count, which places them after the listed ones. Both lists hold 23 keys, so probeset_id
        /// gets 0, while ChangedCall, although visible by default, is unlisted and gets 23. OrderBy
        /// is stable, so unlisted columns keep their input order. The order index is set on the
        /// ColumnSetting objects themselves.
        /// </summary>
        private static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns, bool hideSNPQCClassification)
        {
            var order = hideSNPQCClassification ? GetDefaultOrderKeysWhenHidingSNPQC() : GetDefaultOrderKeys();

            var columniArray = columns as ColumnSetting[] ?? columns.ToArray();
            foreach (var column in columniArray)
            {
                var index = order.IndexOf(column.ColumnKey);
                if (index < 0)
                {
                    index = order.Count;
                }
                column.ColumnOrderIndex = index;
            }
            return columniArray.OrderBy(c => c.ColumnOrderIndex);
        }

        /// <summary>
        /// Order used when classification is shown; BestProbeset comes last.
        /// </summary>
        private static List<string> GetDefaultOrderKeys()
        {
            var order = new List<string>
            {
                "probeset_id",
                "affy_snp_id",
                "ConversionType",
                "BestandRecommended",
                "CR",
                "MinorAlleleFrequency",
                "H.W.p-Value",
                "FLD",
                "HomFLD",
                "HetSO",
                "HomRO",
                "nMinorAllele",

                "Nclus",
                "n_AA",
                "n_AB",
                "n_BB",
                "n_A",
                "n_B",
                "n_CN0",
                "n_NC",
                "hemizygous",
                "HomHet",
                "BestProbeset"
            };
            return order;
        }

        /// <summary>
        /// Same keys as the other list, except that BestProbeset moves up to sit right after CR.
        /// </summary>
        private static List<string> GetDefaultOrderKeysWhenHidingSNPQC()
        {
            var order = new List<string>
            {
                "probeset_id",
                "affy_snp_id",
                "ConversionType",
                "BestandRecommended",
                "CR",
                "BestProbeset",
                "MinorAlleleFrequency",
                "H.W.p-Value",
                "FLD",
                "HomFLD",
                "HetSO",
                "HomRO",
                "nMinorAllele",

                "Nclus",
                "n_AA",
                "n_AB",
                "n_BB",
                "n_A",
                "n_B",
                "n_CN0",
                "n_NC",
                "hemizygous",
                "HomHet"
            };
            return order;
        }

        /// <summary>
        /// Passes on the base row actions except the two user-colour ones, then appends the three
        /// probeset list actions, each created with null as its second argument.
        /// </summary>
        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            foreach (var action in base.GetRowActions())
            {
                if(action.ActionString.Equals("Set User Color") ||
                    action.ActionString.Equals("Remove User Color")) // remove base set user color stuff
                {
                    continue;
                }
                yield return action;
            }
            yield return new TableRowAction("Add Selected ProbeSet(s) to ProbeSet List", null);
            yield return new TableRowAction("Add Selected ProbeSet(s) to Custom MyRecommended List", null);
            yield return new TableRowAction("Remove Selected ProbeSet(s) from ProbeSet List", null);

        }

        /// <summary>
        /// Each list action collects the IDs of all selected rows, not only the clicked row;
        /// nothing changes if no row is selected or the dialog is not confirmed.
        /// </summary>
        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row == null || action == null || Collection == null)
            {
                return;
            }
            var snpListName = string.Empty;
            List<string> snpSelection = null;
            switch (action.ActionString)
            {
                case "Add Selected ProbeSet(s) to Custom MyRecommended List":
                    {
                        snpSelection = Collection.SelectedRows.Select(r => r.ID).ToList();
                        if (snpSelection.Count > 0 && GetMyRecommendedSNPList(out snpListName)) //Ok was clicked
                        {
                            DialogService.BeginProcess(false);
                            // Turned into a relative name under snpLists with forward slashes; a
                            // full path ending in MyRecommended.ps becomes
                            // snpLists/MyRecommended.ps on Windows.
                            snpListName = Path.Combine("snpLists", Path.GetFileName(snpListName)).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            AnalysisResult.SNPListManager.AddToSnpList(snpListName, snpSelection);
                            AnalysisResult.SetSetting("Viewer.LastUsedSNPList", snpListName);
                            if (IsSNPListInUseAsFilter(snpListName))
                            {
                                UpdateFilterAndSort();
                            }
                            // Here the MyRecommended column is refreshed without first checking
                            // that it is shown, unlike the other add action.
                            UpdateMyRecommededSNPList();
                            DialogService.EndProcess(false);
                        }
                    }
                    break;
                case "Add Selected ProbeSet(s) to ProbeSet List":
                    {
                        snpSelection = Collection.SelectedRows.Select(r => r.ID).ToList();
                        if (snpSelection.Count > 0 && ChooseSNPList(false, out snpListName, "Choose ProbeSet List", 110)) //Ok was clicked
                        {
                            // ChooseSNPList already rejects empty names; this check also rejects a
                            // name whose file-name part is empty, such as one ending in a
                            // separator.
                            if (string.IsNullOrEmpty(snpListName) || string.IsNullOrEmpty(Path.GetFileName(snpListName)))
                            {
                                DialogService.ShowMessage("ProbeSet List name cannot be empty", "Add Selected ProbeSet to ProbeSet List", DialogButtons.Ok);
                                return;
                            } 
                            snpListName = Path.Combine("snpLists", Path.GetFileName(snpListName)).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            // The list is updated and remembered as the last used list before any
                            // refresh.
                            AnalysisResult.SNPListManager.AddToSnpList(snpListName, snpSelection);
                            AnalysisResult.SetSetting("Viewer.LastUsedSNPList", snpListName);
                            if (IsSNPListInUseAsFilter(snpListName))
                            {
                                UpdateFilterAndSort();
                            }
                            // The column is rebuilt only when this is the MyRecommended list and
                            // its column is already present.
                            if (IsSNPListDisplayedInTable(snpListName))
                            {
                                UpdateMyRecommededSNPList();
                            }
                        }
                    }
                    break;
                case "Remove Selected ProbeSet(s) from ProbeSet List":
                    {
                        snpSelection = Collection.SelectedRows.Select(r => r.ID).ToList();
                        if (snpSelection.Count > 0 && ChooseSNPList(false, out snpListName, "Choose ProbeSet List", 110)) //Ok was clicked
                        {
                            // The refresh rules match the add action: the filter is recomputed if
                            // this list filters the ID column, and the MyRecommended column is
                            // rebuilt only if it is that list and is shown.
                            AnalysisResult.SNPListManager.RemoveFromSnpList(snpListName, snpSelection);
                            AnalysisResult.SetSetting("Viewer.LastUsedSNPList", snpListName);
                            if (IsSNPListInUseAsFilter(snpListName))
                            {
                                UpdateFilterAndSort();
                            }
                            if (IsSNPListDisplayedInTable(snpListName))
                            {
                                UpdateMyRecommededSNPList();
                            }
                        }
                    }
                    break;

                default:
                    // Actions not handled here go to the base, and the sub-action is dropped.
                    base.ExecuteTableRowAction(row, action, null);
                    break;
            }
        }

        /// <summary>
        /// Re-reads MyRecommended.ps from the analysis result and rebuilds the MyRecommended column
        /// from it, matching rows by probeset_id.
        /// </summary>
        private void UpdateMyRecommededSNPList()
        {
            var snpListReader = Bootstrapper.Resolve<IIsInListTextTableReader>();
            snpListReader.Initialize(AnalysisResult.GetStreamByName("snpLists\\MyRecommended.ps", FileMode.Open, FileAccess.Read), "probeset_id", "MyRecommended");
            AddOrReplaceColumns(snpListReader, true, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSNPListDisplayedInTable(string snpListName)
        {
            // On Windows the backslash becomes a forward slash, so the name matches those produced
            // by the add actions; the comparison ignores case.
            var myRecommendedSNPListName = "snpLists\\MyRecommended.ps".Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (snpListName.Equals(myRecommendedSNPListName, StringComparison.OrdinalIgnoreCase))
            {
                return AllColumns.FirstOrDefault(c => c.ColumnKey == "MyRecommended") != null;
            }
            return false;
        }

        public bool IsSNPListInUseAsFilter(string snpListName)
        {
            // True only when the ID column has a valid probeset filter whose filter string equals
            // the list name, ignoring case.
            var idColumn = AllColumns.FirstOrDefault(c => c.ColumnType == ColumnType.ID);
            return idColumn != null && idColumn.Filters.Any(f => f is ProbesetFilterVM && f.IsValid && !string.IsNullOrEmpty(f.FilterString) && f.FilterString.Equals(snpListName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Opens the dialog to allow the user to choose a SNP List.
        /// </summary>
        /// <param name="snpListName">Variable that will hold the value that the user selected from the list of available SNP Lists.</param>
        /// <param name="isEditable">True: user will be allowed to create new lists. False: user will be restricted to the available SNP Lists.</param>
        /// <param name="title">Title for the dialog.</param>
        /// <param name="height">Height of the dialog box.</param>
        /// <returns>True if the user hit Ok, false otherwise.</returns>
        public bool ChooseSNPList(bool isEditable, out string snpListName, string title = "Choose ProbeSet List", int height = 175)
        {
            // Any file in the snpLists folder counts as a list; an empty folder ends with a
            // message and false.
            SNPListManager.CheckSnpListFolder(AnalysisResult.FilePath);
            if (_directoryService.GetFiles(Path.Combine(AnalysisResult.DirectoryPath, "snpLists")).Length == 0)
            {
                // No SNP Lists are available
                DialogService.ShowMessage("No ProbeSet Lists were detected. Before you can add or remove a ProbeSet, you must first create a ProbeSet List.", "Choose ProbeSet List", DialogButtons.Ok);
                snpListName = null;
                return false;
            }
            // The dialog preselects the last used list from settings and offers every list name
            // known to the list manager.
            var dialog = new ChooseSNPListDialog(isEditable, AnalysisResult.GetSetting("Viewer.LastUsedSNPList"), AnalysisResult.SNPListManager.GetAllSNPListNames(null));
            if (DialogService.ShowDialog(title, dialog, DialogButtons.OkCancel, initialWidth: 275, initialHeight: height))
            {
                snpListName = dialog.SNPListName;

                // Validate input
                if (string.IsNullOrEmpty(snpListName))
                {
                    // Confirming with no name selected is handled like a cancel, after the user is
                    // told.
                    DialogService.ShowMessage("ProbeSet List must be selected.", "Select ProbeSet List", DialogButtons.Ok);
                    snpListName = null;
                    return false;
                }

                return true;
            }
            snpListName = null;
            return false;
        }

        /// <summary>
        /// Returns the full path of MyRecommended.ps in the result's snpLists folder. On first use
        /// the file is created by copying SNPolisher/Recommended.ps; if that source is missing too,
        /// a message is shown and false is returned with an empty name.
        /// </summary>
        public bool GetMyRecommendedSNPList(out string snpListName)
        {
            snpListName = "";

            SNPListManager.CheckSnpListFolder(AnalysisResult.FilePath);

            // The callers keep only the file-name part of this path.
            var probesetListName = Path.Combine(AnalysisResult.DirectoryPath, "snpLists\\MyRecommended.ps");
            if (!FileService.Exists(probesetListName))
            {
                var recommendedDirectoryName = Path.Combine("SNPolisher", "Recommended.ps");

                var recommendedFilePath = Path.Combine(AnalysisResult.DirectoryPath, recommendedDirectoryName);
                if (!FileService.Exists(recommendedFilePath))
                {
                    DialogService.ShowMessage($"The {recommendedDirectoryName} does not exist.  Unable to proceed.");
                    return false;
                }

                FileService.Copy(recommendedFilePath, probesetListName);
            }
            snpListName = probesetListName;

            return true;
        }

    }
}
