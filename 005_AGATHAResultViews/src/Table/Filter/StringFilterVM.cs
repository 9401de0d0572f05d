using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table.Filter
{
    /// <summary>
    /// Filter for string-based columns. 
    /// </summary>
    public class StringFilterVM : FilterVM
    {
        /// <summary>
        /// Only the four plain comparisons are offered here; the list modes are declared for
        /// subclasses, which return their own SupportedModes.
        /// </summary>
        private static readonly List<String> StringFilterModes = new List<string>(new string[] { ContainsMode, EqualsMode, NotContainMode, NotEqualMode });

        /// <summary>
        /// The case-insensitive String contain comparison used for String-based columns.
        /// </summary>
        public const string ContainsMode = "Contains";

        /// <summary>
        /// The case-insensitive String equals comparison used for String-based columns. 
        /// </summary>
        public const string EqualsMode = "Equals";

        /// <summary>
        /// The case-insensitive String not contain comparison used for String-based columns.
        /// </summary>
        public const string NotContainMode = "Not Contain";

        /// <summary>
        /// The case-insensitive String not equal comparison used for String-based columns. 
        /// </summary>
        public const string NotEqualMode = "Not Equal";

        /// <summary>
        /// The case-insensitive String in SNP List comparison used for String-based column. 
        /// </summary>
        public const string InSnpListMode = "In SNP List";

        /// <summary>
        /// The case-insensitive String in Probeset List comparison used for String-based column. 
        /// </summary>
        public const string InProbesetListMode = "In ProbeSet List";

        /// <summary>
        /// The case-insensitive String in zip64 list comparison used for String-based column. 
        /// </summary>
        public const string InListMode = "In List";

        /// <summary>
        /// The case-insensitive String not in SNP List comparison used for String-based column. 
        /// </summary>
        public const string NotInSnpListMode = "Not In SNP List";

        /// <summary>
        /// The case-insensitive String not in probeset List comparison used for String-based column. 
        /// </summary>
        public const string NotInProbesetListMode = "Not In ProbeSet List";

        /// <summary>
        /// The case-insensitive String not in zip64 list comparison used for String-based column. 
        /// </summary>
        public const string NotInListMode = "Not In List";

        /// <summary>
        /// List of chars that default filter mode will not allow as input.
        /// </summary>
        private static readonly char[] IllegalCharacters = new char[] { '"', '\\' };

        protected readonly IDialogService _dialogService;
        protected string _filterString;

        public ICommand EditListCommand { get; private set; }

        public StringFilterVM(IDialogService dialogService, string selectedMode = null, string filterString = null)
        {
            // A null or blank mode falls back to the first supported mode; the virtual
            // SupportedModes runs here, before subclass constructors have set their own fields.
            if (String.IsNullOrWhiteSpace(selectedMode))
            {
                _selectedMode = SupportedModes.FirstOrDefault();
            }
            else
                _selectedMode = selectedMode;

            _filterString = filterString;

            _dialogService = dialogService;

            EditListCommand = new GenericCommand(this.EditList, true);
        }

        /// <summary>
        /// If the user selects "In List" as the mode, this dialog will pop up allowing them
        /// to add files to compare this column to.
        /// </summary>
        /// <returns></returns>
        private bool OnEditList(string initialFilterstring)
        {
            FilterListView list = new FilterListView(initialFilterstring);
            // A missing dialog service counts as cancel, so the filter string stays as it was and
            // false is returned.
            if (_dialogService?.ShowDialog("Edit List", list, DialogButtons.OkCancel, 400d, 500d, false, true, false) == true)
            {
                FilterString = list.GetZip64BaseFilterString();
                return true;
            }
            return false;
        }

        private void EditList()
        {
            OnEditList(FilterString);
        }

        public override List<string> SupportedModes
        {
            get
            {
                return StringFilterModes;
            }
        }

        public override string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value;
                OnPropertyChanged("FilterString");
                // The error is reset before the check, so each new value is judged alone; null or
                // blank input is never an error.
                HasError = false;

                if (!String.IsNullOrWhiteSpace(_filterString))
                {
                    foreach (Char c in IllegalCharacters)
                    {
                        // Only the first illegal character found is reported, in IllegalCharacters
                        // order, so input holding both marks reports the double quote.
                        if (_filterString.Contains(c))
                        {
                            HasError = true;
                            ErrorMessage = string.Format("{0} is not allowed", c.ToString());
                            break;
                        }
                    }
                }
            }
        }

        private Boolean IsEmpty(String filterString, String valueString)
        {
            return String.IsNullOrEmpty(valueString);
        }

        private Boolean NotEmpty(String filterString, String valueString)
        {
            return !String.IsNullOrEmpty(valueString);
        }

        private Boolean Equal(String filterString, String valueString)
        {
            if (valueString == null)
            {
                return false;
            }
            // OrdinalIgnoreCase compares code units without culture rules, so "ABC" equals "abc"
            // whatever the user's locale.
            return filterString.Equals(valueString, StringComparison.OrdinalIgnoreCase);
        }

        private Boolean Contain(String filterString, String valueString)
        {
            if (valueString == null)
            {
                return false;
            }
            // An empty filter string is found at index 0 of any value, so Contains with no text
            // matches every row that has a value.
            return valueString.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private Boolean NotContain(String filterString, String valueString)
        {
            // Null and empty values always pass Not Contain, so blank cells stay visible under it.
            if (String.IsNullOrEmpty(valueString))
            {
                return true;
            }
            return valueString.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) < 0;
        }

        private Boolean NotEqual(String filterString, String valueString)
        {
            // Unlike Not Contain, a null value fails Not Equal, while an empty string passes
            // unless the filter itself matches it.
            if (valueString == null)
            {
                return false;
            }
            return !filterString.Equals(valueString, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hook for subclasses to normalise a cell value before comparing; the base passes it
        /// through unchanged.
        /// </summary>
        protected virtual String processValueForComparison(String valueString)
        {
            return valueString;
        }

        public override Predicate<RowVM> GetFilter(ColumnVM cvm)
        {
            Func<String, String, Boolean> comparer;
            IValueRetriever<String> stringRetriever;

            String filterString = FilterString;
            Boolean isEmptyFilter = false;

            switch (SelectedMode)
            {
                case EqualsMode:
                    // Blank filter text in Equals mode means "is empty"; rows whose value cannot
                    // be read then also match, through isEmptyFilter.
                    if (String.IsNullOrWhiteSpace(filterString))
                    {
                        comparer = IsEmpty;
                        isEmptyFilter = true;
                    }
                    else
                    {
                        comparer = Equal;
                    }
                    break;
                case NotEqualMode:
                    // Blank filter text in Not Equal means "is not empty"; unreadable rows still
                    // fail because isEmptyFilter stays false.
                    if (String.IsNullOrWhiteSpace(filterString))
                    {
                        comparer = NotEmpty;
                    }
                    else
                    {
                        comparer = NotEqual;
                    }
                    break;
                case ContainsMode:
                    comparer = Contain;
                    break;
                case NotContainMode:
                    comparer = NotContain;
                    break;
                case InSnpListMode:
                case InProbesetListMode:
                case InListMode:
                    // The list comparer is built once here, when the predicate is made, not per
                    // row; list changes need a new GetFilter call.
                    comparer = GetListComparer(filterString).InList;
                    break;
                case NotInListMode:
                case NotInSnpListMode:
                case NotInProbesetListMode:
                    comparer = GetListComparer(filterString).NotInList;
                    break;
                default:
                    throw new Exception("Unsupported String Filter Mode: " + SelectedMode);
            }

            switch (cvm.ValueType)
            {
                case SupportedColumnValueType.String:
                case SupportedColumnValueType.Bool:
                    {
                        stringRetriever = cvm.GetStringValueRetriever();
                        // The comparer and filter string are captured when the predicate is built,
                        // so later edits to FilterString do not affect it.
                        return delegate (RowVM row)
                        {
                            String s;
                            if (stringRetriever.TryGetValue(row, out s))
                            {
                                String s_processed = processValueForComparison(s);
                                return comparer(filterString, s_processed);
                            }
                            else
                            {
                                // A row with no readable value matches only in the "is empty"
                                // case.
                                return isEmptyFilter;
                            }
                        };
                    }
                default:
                    throw new NotSupportedException(string.Format("The value type \"{0}\" is not supported for string filter.", cvm.ValueType));
            }
        }
        protected override void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            // Entering a list mode opens the list editor at once; on cancel the mode is put back
            // later on the dispatcher, after the base call below has stored the new mode.
            if (!IsListFilter(previousSelectedMode) && IsListFilter(newSelectedMode))
            {
                if (!OnEditList(null))
                {

                    // Background priority lets the pending binding updates finish before the
                    // revert is raised, so the controls show the old mode again.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action
                    (
                        delegate ()
                        {
                            // Need to revert. BUT, the textbox may not have propagated the change yet. Need to fire off going back before
                            // the ComboBox / textbox have the chance to juggle.
                            _selectedMode = previousSelectedMode;
                            OnPropertyChanged("SelectedMode");
                        }
                    ), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            else if (IsListFilter(previousSelectedMode) && !IsListFilter(newSelectedMode))
            {
                // Need to clear the filter string before changing mode. If code reaches this block, the filter string has not
                // yet been applied. Clear it, then apply the filter, which will not take notice of the filter string to check.
                FilterString = String.Empty;
            }

            base.OnSelectedModeChanged(previousSelectedMode, newSelectedMode);
        }
        protected Boolean IsListFilter(string selectedMode)
        {
            // The SNP list modes are not counted here, so switching to or from them opens no
            // editor and clears nothing.
            return selectedMode == InListMode || selectedMode == NotInListMode || selectedMode == InProbesetListMode || selectedMode == NotInProbesetListMode;
        }
        public override FilterVM Clone()
        {
            // Only mode and text are copied; HasError is recomputed by neither the constructor nor
            // the setter, so the copy starts without an error.
            return new StringFilterVM(_dialogService, _selectedMode, _filterString);
        }

        public override bool IsValid
        {
            get
            {
                if (HasError)
                    return false;

                // A blank filter is valid only where blank has a meaning: Equals as "is empty",
                // Not Equal as "is not empty", and the plain list modes as an empty list.
                if (String.IsNullOrEmpty(FilterString))
                {
                    // Allow an "IS EMPTY", "IS NOT EMPTY" or empty "LIST" specification to be valid.
                    if (SelectedMode == EqualsMode || SelectedMode == NotEqualMode || SelectedMode == InListMode || SelectedMode == NotInListMode)
                        return true;

                    return false;
                }

                return true;
            }
        }
        // Method to return some type of pluggable list checker.

        protected virtual IListComparer GetListComparer(string filterString)
        {
            // Subclasses override this to draw list members from saved lists or files instead of
            // parsing the filter string.
            return new ListComparer(filterString);
        }
    }
}
