/*
 * Drives the SNP summary table on top of TableVM, reading rows from the analysis result's SNP
 * summary reader and using "probeset_id" as the ID column key. During initialization it may add a
 * SNPChangedColumnVM and restore annotation columns from a saved tab-separated setting. The
 * annotation columns are then loaded on a background task. Two row actions add or remove the
 * selected rows' IDs in a chosen probeset list and refilter when the ID column filters on that
 * list. The default view fixes visibility, widths and order for a set of known column keys.
 */
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using AGATHA_Library.DataAccess.SQLite;
using AGATHA_Resources;
using AGATHA_ResultViews.Graphs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace AGATHA_ResultViews.Table
{
    public class SNPSummaryTableVM : TableVM
    {
        /// <summary>
        /// Only used to find the array type package folder when a saved annotation file is no
        /// longer at its stored path.
        /// </summary>
        private readonly ILibraryService _libraryService;

        /// <summary>
        /// Raised inside the Task.Run lambda after annotation columns are added, so handlers run on
        /// a thread-pool thread.
        /// </summary>
        public event EventHandler AnnotationChanged;

        public SNPSummaryTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService) :
            base(analysisResult, dialogService, configurationService)
        {
            _libraryService = libraryService;
        }

        /// <summary>
        /// Every path calls base.OnInitialize exactly once, after any extra columns are added.
        /// LoadAnnotationColumns is async void, so it returns at its first await, and the base call
        /// can run before annotation columns arrive.
        /// </summary>
        protected override void OnInitialize(bool showInitializeProgress)
        {
            if (_analysisResult.CurrentSNPDataReader != null)
            {
                AllColumns.Add(new SNPChangedColumnVM(DialogService, _analysisResult, FullCollection));
            }

            // load saved annotations
            string lastAnnotation = _analysisResult.GetSetting("Viewer.SNPSummaryTable.Annotation");

            // The saved value is a file path followed by column names, tab-separated. For example,
            // "C:\a\ann.csv\tGene\tChr" gives the file "C:\a\ann.csv" and the columns Gene and
            // Chr.
            if (string.IsNullOrWhiteSpace(lastAnnotation))
            {
                base.OnInitialize(showInitializeProgress);
                return;
            }

            string[] pieces = lastAnnotation.Split('\t');

            // With no column names after the path, there is nothing to restore.
            if (pieces.Length <= 1 || string.IsNullOrWhiteSpace(pieces[0]))
            {
                base.OnInitialize(showInitializeProgress);
                return;
            }

            string annotationFile = pieces[0];

            List <string> columnsToSelect = new List<string>();

            // Blank pieces are skipped, such as the empty piece after a trailing tab. If every
            // name is blank, the list stays empty and loading only removes the annotation columns.
            for (int i = 1; i < pieces.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(pieces[i]))
                {
                    columnsToSelect.Add(pieces[i]);
                }
            }

            // If the stored path is gone, the same file name is tried in the package folder, so
            // "D:\old\x.csv" becomes "<package folder>\x.csv".
            try
            {
                // check to make sure the file is still valid
                if (!File.Exists(annotationFile))
                {
                    // annotation file could be saved relative to the concordance folder but is not found; check to make sure we can't find it there
                    annotationFile = Path.Combine(_libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName),
                                                  Path.GetFileName(annotationFile));

                    // The exception thrown here is caught below, so initialization continues
                    // without annotations.
                    if (!File.Exists(annotationFile))
                    {
                        // the annotation file could not be found
                        throw new FileNotFoundException(String.Format("\"{0}\" cannot be found.", Path.GetFileName(annotationFile)), annotationFile);
                    }
                }

                LoadAnnotationColumns(annotationFile, columnsToSelect.ToArray());
            }
            catch (Exception)
            {
                // do nothing; silently fail and keep on moving
            }

            base.OnInitialize(showInitializeProgress);
        }

        /// <summary>
        /// Swaps the dialog message for the duration and restores it at the end. It first removes
        /// all existing annotation columns, so an empty columnsToSelect just clears them. Any
        /// exception inside the background load is swallowed.
        /// </summary>
        public async void LoadAnnotationColumns(string annotationFilePath, string[] columnsToSelect)
        {
            // store the original message
            var originalMessage = DialogService.Message;
            DialogService.Message = "Loading Annotations";

            RemoveColumns(AllColumns.Where(c => c.IsAnnotation).ToArray());

            if (columnsToSelect.Length > 0)
            {
                // The using block encloses the await, so the reader stays open until the
                // background task finishes and is disposed afterwards.
                using (var reader = new AnnotationTableReader(annotationFilePath, columnsToSelect))
                {
                    reader.Initialize();

                    DialogService.BeginProcess(true);

                    try
                    {
                        // load annotations in a background task
                        await Task.Run(() =>
                        {
                            // The information table is passed to AddOrReplaceColumns as the column
                            // attributes for the added annotation columns.
                            Dictionary<string, string> infoTable = reader.ReadInformationTable();

                            // make sure a column is added with the propert settings
                            AddOrReplaceColumns(reader, true, StringComparison.OrdinalIgnoreCase,
                                                insertIntoTableView: true, columnAttributes: infoTable);

                            AnnotationChanged?.Invoke(this, EventArgs.Empty);
                        });
                    }
                    catch (Exception)
                    {
                        // annotations that cannot be read are skipped, as on initialization
                    }
                }
            }

            DialogService.EndProcess(true);

            // restore the original message
            DialogService.Message = originalMessage;
        }

        /// <summary>
        /// The display name and the key are both "probeset_id".
        /// </summary>
        protected override string IDColumnName
        {
            get { return IDColumnKey; }
        }

        protected override string IDColumnKey
        {
            get { return "probeset_id"; }
        }

        protected override ITableReader GetTableReader()
        {
            return _analysisResult.GetSNPSummaryTableReader();
        }

        /// <summary>
        /// The saved annotation setting reuses this prefix with ".Annotation" appended.
        /// </summary>
        protected override string TableKey
        {
            get { return "Viewer.SNPSummaryTable"; }
        }

        /// <summary>
        /// Base actions are dropped by exact, case-sensitive match on ActionString. Two probeset
        /// list actions are then appended after the remaining base actions.
        /// </summary>
        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            // skip the user color actions
            foreach (TableRowAction rowAction in base.GetRowActions())
            {
                if (!rowAction.ActionString.Equals("Set User Color") && !rowAction.ActionString.Equals("Remove User Color"))
                {
                    yield return rowAction;
                }
            }

            yield return new TableRowAction("Add Selected ProbeSet(s) to ProbeSet List", null);
            yield return new TableRowAction("Remove Selected ProbeSet(s) from ProbeSet List", null);
        }

        /// <summary>
        /// Both list actions work on every selected row, not just the row passed in. Unhandled
        /// actions go to the base with a null sub-action instead of subAction.
        /// </summary>
        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row == null || action == null || Collection == null)
            {
                return;
            }

            string snpListName = string.Empty;
            List<string> snpsToChange = null;

            switch (action.ActionString)
            {
                case "Add Selected ProbeSet(s) to ProbeSet List":
                    snpsToChange = Collection.SelectedRows.Select(r => r.ID).ToList();

                    // With no rows selected, nothing happens and no dialog opens.
                    if (snpsToChange.Count <= 0)
                        break;

                    // A height of 110 is used here in place of ChooseSNPList's default of 175.
                    if (!ChooseSNPList(false, out snpListName, "Choose ProbeSet List", 110))
                        break;

                    // The name is also checked after GetFileName, because something like "folder\"
                    // has no file-name part left.
                    if (string.IsNullOrEmpty(snpListName) || string.IsNullOrEmpty(Path.GetFileName(snpListName)))
                    {
                        DialogService.ShowMessage("ProbeSet List name cannot be empty", "Add Selected ProbeSet to ProbeSet List", DialogButtons.OK);

                        return;
                    }

                    // Keeps only the file name, roots it under "snpLists" and turns separators
                    // into forward slashes. On Windows, "C:\x\my.txt" becomes "snpLists/my.txt".
                    snpListName = Path.Combine("snpLists", Path.GetFileName(snpListName)).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                    _analysisResult.SNPListManager.AddToSnpList(snpListName, snpsToChange);
                    // Stored so the next ChooseSNPList call can preselect this list.
                    _analysisResult.SetSetting("Viewer.LastUsedSNPList", snpListName);

                    // A refilter is only needed when the ID column actively filters on the list
                    // that just changed.
                    if (IsSNPListInUse(snpListName))
                    {
                        UpdateFilterAndSort();
                    }
                    break;
                // Unlike the add path, the chosen name is used as returned, with no empty-name
                // check or path rewriting.
                case "Remove Selected ProbeSet(s) from ProbeSet List":
                    snpsToChange = Collection.SelectedRows.Select(r => r.ID).ToList();

                    if (snpsToChange.Count == 0)
                        break;

                    if (!ChooseSNPList(false, out snpListName, "Choose ProbeSet List", 110))
                        break;

                    _analysisResult.SNPListManager.RemoveFromSnpList(snpListName, snpsToChange);
                    _analysisResult.SetSetting("Viewer.LastUsedSNPList", snpListName);

                    if (IsSNPListInUse(snpListName))
                    {
                        UpdateFilterAndSort();
                    }
                    break;
                default:
                    base.ExecuteTableRowAction(row, action, null);
                    break;
            }
        }

        /// <summary>
        /// Looks only at the first ID column. It matches a valid ProbesetFilterVM whose
        /// FilterString equals the name ignoring case, so "SNPLISTS/a.txt" matches
        /// "snpLists/a.txt".
        /// </summary>
        public bool IsSNPListInUse(string snpListName)
        {
            var IdColumn = AllColumns.FirstOrDefault(c => c.ColumnType == ColumnType.ID);

            return IdColumn != null && IdColumn.Filters.Any(f => f is ProbesetFilterVM && f.IsValid
                                                             && !string.IsNullOrEmpty(f.FilterString)
                                                             && f.FilterString.Equals(snpListName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true only when the dialog is confirmed with a non-empty name. In every other
        /// case the out value is null.
        /// </summary>
        internal bool ChooseSNPList(bool isEditable, out string snpListName, string title = "Choose ProbeSet List", int height = 175)
        {
            AGATHA_Library.SNPListManager.CheckSnpListFolder(_analysisResult.FilePath);

            // Counts files of any name at the top level of the "snpLists" folder under the
            // analysis directory.
            if (Directory.GetFiles(Path.Combine(_analysisResult.DirectoryPath, "snpLists")).Length == 0)
            {
                DialogService.ShowMessage("No ProbeSet Lists were detected. Before you can add or remove a ProbeSet, you must first create a ProbeSet List.", "Choose ProbeSet List", DialogButtons.OK);

                snpListName = null;

                return false;
            }

            // let the user select from the available options
            var dialog = new ChooseSNPListDialog(isEditable,
                                                   _analysisResult.GetSetting("Viewer.LastUsedSNPList"),
                                                   _analysisResult.SNPListManager.GetAllSNPListNames(null));

            // The dialog is 275 wide and as tall as the height argument.
            if (DialogService.ShowDialog(title, dialog, DialogButtons.OKCancel, 275, height, true, true, false))
            {
                snpListName = dialog.SNPListName;

                if (!string.IsNullOrEmpty(snpListName))
                {
                    return true;
                }
                else
                {
                    DialogService.ShowMessage("ProbeSet List must be selected.", "Select ProbeSet List", DialogButtons.OK);

                    snpListName = null;
                }
            }
            else
            {
                snpListName = null;
            }

            return false;
        }

        /// <summary>
        /// Yields a single view. Each column starts hidden at its default width, with no sort and
        /// Or filter mode. The listed keys are then made visible and three count columns are
        /// narrowed.
        /// </summary>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            TableViewSettingVM defaultView = new TableViewSettingVM("Default View", true);
            List<ColumnSetting> columnSettings = new List<ColumnSetting>();

            foreach (ColumnVM c in AllColumns)
            {
                var isVisible = false;
                var columnWidth = c.DefaultWidth;

                // based on the column key, determine the default visibility
                switch (c.ColumnKey)
                {
                    case "probeset_id":
                    case "affy_snp_id":
                    case "ConversionType":
                    case "BestandRecommended":
                    case "CR":
                    case "MinorAlleleFrequency":
                    case "H.W.p-Value":
                    case "FLD":
                    case "HomFLD":
                    case "HetSO":
                    case "HomRO":
                    case "nMionorAllele":
                    case "Nclus":
                    case "n_AA":
                    case "n_AB":
                    case "n_BB":
                    case "n_A":
                    case "n_B":
                    case "n_CN0":
                    case "n_NC":
                    case "hemizygous":
                    case "HomHet":
                    case "ChangedCall":
                    case "BestProbeset":
                    case "gender_metrics":
                        isVisible = true;
                        break;
                    default:
                        break;
                }

                // Sets n_A, n_B and n_CN0 to 40 wide, overriding their default width.
                switch (c.ColumnKey)
                {
                    case "n_A":
                    case "n_B":
                    case "n_CN0":
                        columnWidth = 40;
                        break;
                    default:
                        break;
                }

                // The order index passed here is overwritten later by GetDefaultOrder.
                columnSettings.Add(new ColumnSetting(c.ColumnKey, c.ColumnOrderIndex, columnWidth, isVisible, ColumnSortDirection.None, ColumnFilterMode.Or));
            }

            defaultView.ColumnSettings.AddRange(GetDefaultOrder(columnSettings));

            // return the default setting
            yield return defaultView;
        }

        /// <summary>
        /// Sets each column's order index to its position in the preferred list. Keys not listed
        /// get the list count, 23, so "CR" gets 4 while "ChangedCall" and "gender_metrics" get 23.
        /// OrderBy is stable, so unlisted columns keep their incoming relative order after all the
        /// listed ones.
        /// </summary>
        private static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns)
        {
            // create a preferred column order
            List<string> eisColumnOrder = new List<string>()
            {
                "probeset_id", "affy_snp_id", "ConversionType", "BestandRecommended", "CR", "MinorAlleleFrequency", "H.W.p-Value", "FLD", "HomFLD", "HetSO", "HomRO", "nMionorAllele",
                "Nclus", "n_AA", "n_AB", "n_BB", "n_A", "n_B", "n_CN0", "n_NC", "hemizygous", "HomHet", "BestProbeset"
            };

            // go through the columns and use the map to give it the proper index
            ColumnSetting[] columnArray = columns as ColumnSetting[] ?? columns.ToArray();
            foreach (ColumnSetting column in columnArray)
            {
                int indexOfString = eisColumnOrder.IndexOf(column.ColumnKey);

                // if the column key wasn't listed in our column order, just give it the next index value
                if (indexOfString < 0)
                {
                    // Gives every unlisted key the same index, one past the last listed position.
                    indexOfString = eisColumnOrder.Count;
                }

                column.ColumnOrderIndex = indexOfString;
            }

            // return the columns with the updated order index
            return columnArray.OrderBy(c => c.ColumnOrderIndex);
        }
    }
}
