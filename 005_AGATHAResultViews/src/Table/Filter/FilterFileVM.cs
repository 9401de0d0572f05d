/*
 * Adds file-backed list filtering to text column filters. In the "In List" and "Not In List"
 * modes, rows are matched against values loaded from a text file the user picks rather than
 * against the typed filter string; the other modes fall back to StringFilterVM.
 * SingleColumnFilterFileVM only accepts files whose header is exactly the column name.
 * RSIDFilterVM also trims each row value at "*|*" before comparing. SizeChange is raised after a
 * mode or file change so the bound grid can refresh.
 */
using AGATHA_Resources;
using AGATHA_Library;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.Filter
{
    /// <summary>
    /// Filter for string-based columns. 
    /// </summary>
    public class FilterFileVM : StringFilterVM
    {
        public override List<string> SupportedModes => FilterModes;

        /// <summary>
        /// These are the four text modes plus the two file-list modes. The mode setter in FilterVM
        /// rejects any mode that is not in this list.
        /// </summary>
        protected static readonly List<String> FilterModes = new List<string>(new string[] { ContainsMode, EqualsMode, NotContainMode, NotEqualMode, InListMode, NotInListMode });

        protected string _filterFilePath;
        public string FilterFilePath
        {
            get { return _filterFilePath; }
            set { SetField(ref _filterFilePath, value, "FilterFilePath"); }
        }
        public ICommand SelectFileFilterCommand { get; protected set; }
        protected readonly IAnalysisResult _analysisResult;
        protected readonly string _columnName;
        /// <summary>
        /// Only stores its inputs; the file named by filterFilePath is not opened until
        /// GetListComparer runs.
        /// </summary>
        public FilterFileVM(IAnalysisResult analysisResult, IDialogService dialogService, string columnName, string selectedMode = null, string filterString = null, string filterFilePath = null)
            : base(dialogService, selectedMode, filterString)
        {
            _analysisResult = analysisResult;
            _columnName = columnName;
            FilterFilePath = filterFilePath;

            SelectFileFilterCommand = new GenericCommand(SelectFilterFile, true);
        }

        /// <summary>
        /// Replaces the StringFilterVM behaviour without calling it, so switching to a list mode
        /// opens no edit dialog and is never reverted. Crossing between a list mode and a text mode
        /// in either direction clears FilterString, because the list modes do not read the typed
        /// text.
        /// </summary>
        protected override void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            if (!base.IsListFilter(previousSelectedMode) && base.IsListFilter(newSelectedMode))
            {
                // Need to clear the filter string before changing mode.
                FilterString = null;
            }
            else if (base.IsListFilter(previousSelectedMode) && !base.IsListFilter(newSelectedMode))
            {
                // Need to clear the filter string before changing mode.
                FilterString = null;
            }

            _selectedMode = newSelectedMode;
            SizeChange();
            OnPropertyChanged("SelectedMode");
        }

        /// <summary>
        /// Called from GetFilter for the list modes. For "In List" and "Not In List" the result
        /// depends only on FilterFilePath, and filterString is ignored.
        /// </summary>
        protected override IListComparer GetListComparer(string filterString)
        {
            if (SelectedMode != StringFilterVM.InListMode && SelectedMode != StringFilterVM.NotInListMode)
                return base.GetListComparer(filterString);

            // The list modes read only the file: a missing file gives the empty set, and an
            // existing file goes on to open FilterFilePath.
            if (!File.Exists(FilterFilePath))
            {
                FilterString = null;
                return new CaseInsensitiveSetComparer(new HashSet<string>());
            }

            // The stream is closed as soon as LoadValues returns, so the comparer is built from
            // set.Values rather than from the file. The file is opened again on every GetFilter
            // call.
            var set = new FileListFilter("Not used", "Not used", null);
            using (var fs = new FileStream(FilterFilePath, FileMode.Open, FileAccess.Read))
            {
                set.LoadValues(fs, null);
            }
            return new CaseInsensitiveSetComparer(set.Values);
        }
        public override FilterVM Clone()
        {
            var ret = new FilterFileVM(_analysisResult, _dialogService, _columnName, _selectedMode, _filterString, _filterFilePath);
            ret.SizeChange();
            return ret;
        }

        /// <summary>
        /// Opens the picker in the analysis result's FilePath. A cancelled dialog leaves
        /// FilterFilePath unchanged and raises nothing.
        /// </summary>
        protected virtual void SelectFilterFile()
        {
            string filterFilePath;
            if (_dialogService.ShowSelectFileDialog("Filter list file", new string[] { "*.txt" }, out filterFilePath, _analysisResult.FilePath))
            {
                FilterFilePath = filterFilePath;
                SizeChange();
            }
        }
    }

    /// <summary>
    /// Works like FilterFileVM, but a chosen file is accepted only if its header names this one
    /// column.
    /// </summary>
    public class SingleColumnFilterFileVM : FilterFileVM
    {
        public SingleColumnFilterFileVM(IAnalysisResult analysisResult, IDialogService dialogService, string columnName, string selectedMode = null, string filterString = null, string filterFilePath = null) :
            base(analysisResult, dialogService, columnName, selectedMode, filterString, filterFilePath)
        {
            FilterFilePath = filterFilePath;
        }
        public override FilterVM Clone()
        {
            var ret = new SingleColumnFilterFileVM(_analysisResult, _dialogService, _columnName, _selectedMode, _filterString, _filterFilePath);
            ret.SizeChange();
            return ret;
        }

        /// <summary>
        /// The header line returned by Utils.SkipHeaders is split on tabs and must give exactly one
        /// field equal to the column name, compared case-sensitively. For "affy_snp_id", a header
        /// of "affy_snp_id\tscore" gives two fields and is rejected with a warning, and the
        /// previous path stays in place.
        /// </summary>
        protected override void SelectFilterFile()
        {
            string filterFilePath;
            if (_dialogService.ShowSelectFileDialog("Filter list file", new string[] { "*.txt" }, out filterFilePath, _analysisResult.FilePath))
            {
                // Need to make sure file is single-column, just for convenience
                using (FileStream fs = new FileStream(filterFilePath, FileMode.Open, FileAccess.Read))
                using (StreamReader sr = new StreamReader(fs))
                {
                    Dictionary<string, string> fileInfo;
                    var columns = Utils.SkipHeaders(sr, out fileInfo).Split('\t');
                    if (columns.Length != 1 || columns[0] != _columnName)
                    {
                        _dialogService.ShowMessage("Selected file contains incorrect header", "Warning...", DialogButtons.Ok, false);
                        return;
                    }
                }

                FilterFilePath = filterFilePath;
                SizeChange();
            }
        }
    }
    /// <summary>
    /// Special-case filter for RSID that removes the starred part.
    /// </summary>
    public class RSIDFilterVM : SingleColumnFilterFileVM
    {
        public RSIDFilterVM(IAnalysisResult analysisResult, IDialogService dialogService, string columnName, string selectedMode = null, string filterString = null, string filterFilePath = null) : base(
            analysisResult, dialogService, columnName, selectedMode, filterString, filterFilePath)
        {
        }
        public override FilterVM Clone()
        {
            var ret = new RSIDFilterVM(_analysisResult, _dialogService, _columnName, _selectedMode, _filterString, _filterFilePath);
            ret.SizeChange();
            return ret;
        }

        /// <summary>
        /// Cuts the row value at the first "*|*" only when the marker appears after the first
        /// character. For example, "rs123*|*rs456" becomes "rs123", while "*|*rs456" (index 0) and
        /// values without the marker are kept whole. The filter string itself is not trimmed.
        /// </summary>
        protected override string processValueForComparison(string valueString)
        {
            int i = valueString.IndexOf("*|*");
            if (i > 0)
            {
                return valueString.Substring(0, i);
            }
            return valueString;
        }
    }
}
