/*
 * Filters a probeset column either by text or by membership in one of the saved SNP lists held by
 * the analysis result. In the two list modes, FilterString holds a list name, which is matched
 * against SNPListCollection ignoring case; GetFilter then asks GetListComparer for that list's
 * values. Switching between text and list modes clears FilterString.
 */
using AGATHA_Library;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.Table.Filter
{
    public class ProbesetFilterVM : StringFilterVM
    {
        // Available filter options.
        private static readonly List<String> _filterModes = new List<string>(new string[]
        {
            InProbesetListMode, NotInProbesetListMode, ContainsMode, EqualsMode, NotContainMode, NotEqualMode
        });

        /// <summary>
        /// Analysis result that holds the data for the saved lists.
        /// </summary>
        private readonly IAnalysisResult _analysisResult;

        /// <summary>
        /// Recomputed from the list manager on every read, so a list added or removed shows up on
        /// the next access. A set holding "Recommended.ps" is passed along with the request.
        /// </summary>
        public List<string> SNPListCollection
        {
            get
            {
                return _analysisResult.SNPListManager.GetAllSNPListNames(new HashSet<string>() { "Recommended.ps" });
            }
        }

        public ProbesetFilterVM(IAnalysisResult analysisResult, IDialogService dialogService, string selectedMode = null,
            string filterString = null) : base(dialogService, selectedMode, filterString)
        {
            _analysisResult = analysisResult;
            if (!string.IsNullOrEmpty(this._filterString))
            {
                // The mode checked here is the one already defaulted by the base constructor.
                if (_selectedMode.Equals(InProbesetListMode, StringComparison.OrdinalIgnoreCase) || _selectedMode.Equals(NotInProbesetListMode, StringComparison.OrdinalIgnoreCase))
                {
                    // Replaces the given name with the collection's spelling, so "mylist" becomes
                    // "MyList". If no saved list matches, the filter string becomes null.
                    this._filterString = SNPListCollection.FirstOrDefault(s => s.Equals(this._filterString, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Overrides StringFilterVM without calling it, so choosing a list mode shows no edit
        /// dialog and is never reverted.
        /// </summary>
        protected override void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            if (!IsListFilter(previousSelectedMode) && IsListFilter(newSelectedMode))
            {
                // Need to clear the filter string before changing mode.
                FilterString = null;
            }
            else if (IsListFilter(previousSelectedMode) && !IsListFilter(newSelectedMode))
            {
                // Need to clear the filter string before changing mode.
                FilterString = null;
            }
            _selectedMode = newSelectedMode;
            OnPropertyChanged("SelectedMode");
        }

        public override List<string> SupportedModes
        {
            get { return _filterModes; }
        }

        /// <summary>
        /// A blank name, or a name the manager does not know, clears FilterString and yields an
        /// empty set. Otherwise the named list's values are used, obtained through
        /// GetOrCreateSnpList.
        /// </summary>
        protected override IListComparer GetListComparer(string filterString)
        {
            if (string.IsNullOrWhiteSpace(filterString) || !_analysisResult.SNPListManager.SnpListExists(filterString))
            {
                FilterString = null;
                return new CaseInsensitiveSetComparer(new HashSet<string>());
            }

            return new CaseInsensitiveSetComparer(_analysisResult.SNPListManager.GetOrCreateSnpList(filterString).Values);
        }

        public override FilterVM Clone()
        {
            return new ProbesetFilterVM(_analysisResult, _dialogService, _selectedMode, _filterString);
        }

        /// <summary>
        /// In the list modes, a non-empty name is valid only if it matches a saved list ignoring
        /// case; HasError is not consulted on that path. An empty name falls through to
        /// StringFilterVM.IsValid, which rejects it here, because only Equals, Not Equal, In List
        /// and Not In List accept empty text.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!string.IsNullOrEmpty(_filterString))
                {
                    if (_selectedMode.Equals(InProbesetListMode, StringComparison.OrdinalIgnoreCase) || _selectedMode.Equals(NotInProbesetListMode, StringComparison.OrdinalIgnoreCase))
                    {
                        return SNPListCollection.FirstOrDefault(s => s.Equals(_filterString, StringComparison.OrdinalIgnoreCase)) != null;
                    }
                }

                return base.IsValid;
            }
        }
    }
}
