/*
 * Concrete column filters for the result table. There is a text filter whose GetFilter also
 * handles list modes, a numeric filter for float, double, int and long columns, and two
 * text-filter variants whose list modes draw on named lists from the analysis result's
 * SNPListManager or on a sample list file. Each filter keeps a mode and a filter string and
 * validates the string as it is set. GetFilter turns the mode and string into a Predicate<RowVM>
 * that reads the column value through a typed retriever taken from the ColumnVM. The mode and text
 * are read once when the predicate is built, so later edits need a new GetFilter call. List
 * membership is delegated to an IListComparer from the virtual GetListComparer, and moving between
 * list and plain modes either clears the filter string or prompts for one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AGATHA_Library;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table
{
    public class StringFilterVM : FilterVM
    {
        /// <summary>
        /// These are the plain text modes. GetFilter also has cases for list modes, which only the
        /// subclasses offer through their own SupportedModes.
        /// </summary>
        private static readonly List<string> StringFilterModes = new List<string>()
        {
            "Contains",
            "Equals",
            "Not Contain",
            "Not Equal"
        };
        /// <summary>
        /// Characters rejected by the FilterString setter; text holding either one sets HasError.
        /// </summary>
        private static readonly char[] IllegalCharacters = new char[] { '"', '\\' };


        protected readonly IDialogService _dialogService;

        /// <summary>
        /// Protected so a subclass constructor can adjust the stored text without going through the
        /// validating setter.
        /// </summary>
        protected string _filterString;

        public ICommand EditListCommand { get; private set; }

        /// <summary>
        /// SupportedModes is virtual, so a blank selectedMode takes the first entry of the
        /// subclass's list, e.g. "In ProbeSet List" for ProbesetFilterVM. A given mode is stored
        /// straight into the field, bypassing both the setter's SupportedModes check and the
        /// mode-change hook.
        /// </summary>
        public StringFilterVM(IDialogService dialogService, string selectedMode = null, string filterString = null)
        {
            if(string.IsNullOrWhiteSpace(selectedMode))
            {
                _selectedMode = SupportedModes.FirstOrDefault();
            }
            else
            {
                _selectedMode = selectedMode;
            }
            // Stored directly, so the illegal-character check in the setter does not run at
            // construction.
            _filterString = filterString;

            _dialogService = dialogService;

            EditListCommand = new GenericCommand(EditList);
        }

        /// <summary>
        /// Shows the list editor seeded with initialFilterstring. A null dialog service counts as a
        /// cancel through the ?? false. On OK the view's returned string goes through the
        /// FilterString setter and is checked for illegal characters, and true tells
        /// OnSelectedModeChanged to keep the list mode.
        /// </summary>
        private bool OnEditList(string initialFilterstring)
        {
            var view = new FilterListView(initialFilterstring);
            var r = _dialogService?.ShowDialog("Edit List", view, DialogButtons.OKCancel, 400, 500, false, true, false) ?? false;
            if (r)
            {
                FilterString = view.GetZip64BaseFilterString();
                return true;
            }
            return false;
        }

        private void EditList()
        {
            // The result is ignored here: a cancel simply leaves FilterString unchanged.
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
                // The text is stored and announced before it is validated, so invalid input still
                // reaches the UI together with its error.
                _filterString = value;
                OnPropertyChanged();
                // Reset first, so removing the last illegal character clears the error and its
                // message. Only the first illegal character found is reported: text holding both a
                // quote and a backslash reports the quote, because '"' is checked first.
                HasError = false;
                if (!string.IsNullOrWhiteSpace(_filterString))
                {
                    foreach(var ic in IllegalCharacters)
                    {
                        if(_filterString.Contains(ic))
                        {
                            HasError = true;
                            ErrorMessage = string.Format("{0} is not allowed", ic);
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Every comparer takes (filterString, valueString) so that any of them fits the
        /// Func&lt;string, string, bool&gt; chosen in GetFilter. IsEmpty and NotEmpty ignore the
        /// filter text and back the blank Equals and Not Equal cases.
        /// </summary>
        private bool IsEmpty(string filterString, string valueString)
        {
            return string.IsNullOrEmpty(valueString);
        }

        private bool NotEmpty(string filterString, string valueString)
        {
            return !string.IsNullOrEmpty(valueString);
        }

        private bool Equal(string filterString, string valueString)
        {
            // Case-insensitive ordinal match; a null cell value never matches.
            if(valueString == null)
            {
                return false;
            }
            return filterString.Equals(valueString, StringComparison.OrdinalIgnoreCase);
        }

        private bool Contain(string filterString, string valueString)
        {
            if (valueString == null)
            {
                return false;
            }
            // With an empty filterString, IndexOf returns 0, so every non-null value counts as
            // containing it.
            return valueString.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private bool NotContain(string filterString, string valueString)
        {
            // A null or empty cell counts as not containing the text, so blank cells pass Not
            // Contain.
            if (string.IsNullOrEmpty(valueString))
            {
                return true;
            }
            return valueString.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) < 0;
        }

        private bool NotEqual(string filterString, string valueString)
        {
            // A null cell value returns false, so such rows fail Not Equal. Only non-null values
            // that differ ignoring case pass.
            if (valueString == null)
            {
                return false;
            }
            return !filterString.Equals(valueString, StringComparison.OrdinalIgnoreCase);
        }        

        /// <summary>
        /// Works in two steps: the mode picks a comparer, then the column type picks how the cell
        /// text is read. FilterString is copied to a local once, so the returned predicate keeps
        /// the text it was built with even if the property changes later.
        /// </summary>
        public override Predicate<RowVM> GetFilter(ColumnVM cvm)
        {
            Func<string, string, bool> comparer;
            var filterString = FilterString;
            var isEmptyFilter = false;
            switch (SelectedMode)
            {
                case "Equals":
                    // Blank Equals means "match empty cells". For example, filter "  " against
                    // value "" uses IsEmpty and gives true, and a row with no readable value also
                    // passes through isEmptyFilter.
                    if(string.IsNullOrWhiteSpace(filterString))
                    {
                        comparer = IsEmpty;
                        isEmptyFilter = true;
                    }
                    else
                    {
                        comparer = Equal;
                    }
                    break;
                case "Not Equal":
                    // Blank Not Equal keeps only cells that have text. Rows whose value cannot be
                    // read fail, because isEmptyFilter stays false.
                    if (string.IsNullOrWhiteSpace(filterString))
                    {
                        comparer = NotEmpty;
                    }
                    else
                    {
                        comparer = NotEqual;
                    }
                    break;
                case "Contains":
                    comparer = Contain;
                    break;
                case "Not Contain":
                    comparer = NotContain;
                    break;
                case "In SNP List":
                case "In ProbeSet List":
                case "In List":
                    // All list modes share one comparer built from the filter text by the
                    // overridable GetListComparer. A subclass may clear FilterString inside that
                    // call, but the local copy used below keeps the original text.
                    var listComparer = GetListComparer(filterString);
                    comparer = listComparer.InList;
                    break;
                case "Not In SNP List":
                case "Not In ProbeSet List":
                case "Not In List":
                    listComparer = GetListComparer(filterString);
                    comparer = listComparer.NotInList;
                    break;
                default:
                    // Any other mode, including one stored unchecked by the constructor, throws
                    // here instead of yielding a predicate.
                    throw new Exception("Unsupported String Filter Mode: " + SelectedMode);
            }
            switch (cvm.ValueType)
            {
                case SupportedColumnValueType.String:
                // Bool columns are read through their string form, so the same text modes apply to
                // them.
                case SupportedColumnValueType.Bool:
                    var stringRetriever = cvm.GetStringValueRetriever();
                    return (row) =>
                    {
                        string val;
                        // A row without a readable value passes only for blank Equals.
                        if(!stringRetriever.TryGetValue(row, out val))
                        {
                            return isEmptyFilter;
                        }
                        return comparer(filterString, val);
                    };
                default:
                    throw new NotSupportedException(string.Format("The value type \"{0}\" is not supported for string filter.", cvm.ValueType));
            }
        }

        /// <summary>
        /// Entering a list mode from a plain mode opens the list editor with no initial list.
        /// Leaving a list mode clears the filter string, which also clears any error. Every path
        /// ends in the base call below, so the new mode is stored and announced even when a revert
        /// has been queued.
        /// </summary>
        protected override void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            if(!IsListFilter(previousSelectedMode) && IsListFilter(newSelectedMode))
            {
                // regular filter mode -> filter list mode
                if(!OnEditList(null)) // let user edit the list ...
                {
                    // reset the selection if user didn't edit the list
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(
                            () =>
                            {
                                // Runs only after base.OnSelectedModeChanged has stored the new
                                // mode. Assigning the old mode inline would be overwritten by that
                                // base call, which is why the revert is queued at Background
                                // priority.
                                _selectedMode = previousSelectedMode;
                                OnPropertyChanged(nameof(SelectedMode));
                            }
                        ), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
            else if (IsListFilter(previousSelectedMode) && !IsListFilter(newSelectedMode))
            {
                // reset the filter string
                FilterString = string.Empty;
            }
            base.OnSelectedModeChanged(previousSelectedMode, newSelectedMode);
        }

        /// <summary>
        /// Decides when a mode change crosses between plain and list modes. The comparison is exact
        /// and case-sensitive.
        /// </summary>
        protected bool IsListFilter(string selectedMode)
        {
            return
                selectedMode == "In List" ||
                selectedMode == "Not In List" ||
                selectedMode == "In ProbeSet List" ||
                selectedMode == "Not In ProbeSet List";
        }

        public override FilterVM Clone()
        {
            // Copies the mode and text through the constructor, so no dialog or mode-change hook
            // runs for the copy.
            return new StringFilterVM(_dialogService, _selectedMode, _filterString);
        }

        public override bool IsValid
        {
            get
            {
                if(HasError)
                {
                    return false;
                }
                // Blank text is accepted only for modes where GetFilter gives blank a meaning.
                // Equals with "" is valid and matches empty cells, while Contains with "" is not.
                // IsNullOrEmpty is used here, so whitespace-only text counts as filled in.
                if(string.IsNullOrEmpty(FilterString))
                {
                    if (
                        SelectedMode == "Equals" ||
                        SelectedMode == "Not Equal" ||
                        SelectedMode == "In List" ||
                        SelectedMode == "Not In List")
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }
        
        /// <summary>
        /// Hook for the list modes. This version builds a ListComparer from the filter text itself;
        /// the subclasses replace it with lists taken from elsewhere.
        /// </summary>
        protected virtual IListComparer GetListComparer(string filterString)
        {
            return new ListComparer(filterString);
        }
    }

    public class NumberFilterVM : FilterVM
    {
        /// <summary>
        /// The mode symbols must match the GetFilter switches character for character, including
        /// the ≤ and ≥ signs.
        /// </summary>
        private static List<string> NumberFilterModes = new List<string>()
        {
            "<",
            ">",
            "≤",
            "≥",
            "="
        };

        private string _filterString;

        public SupportedColumnValueType ValueType { get; private set; }
        /// <summary>
        /// Starts in "&lt;" mode with no filter text. ValueType only steers validation in the
        /// FilterString setter; GetFilter follows the type of the column it is given.
        /// </summary>
        public NumberFilterVM(SupportedColumnValueType valueType)
        {
            _selectedMode = "<";
            ValueType = valueType;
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
                OnPropertyChanged();
                
                // Int and Long text must parse as a long with the default integer style, so "42"
                // and "-7" pass but "4.2" and "1,000" set the error. Blank text clears the error.
                if(ValueType == SupportedColumnValueType.Long || ValueType == SupportedColumnValueType.Int)
                {
                    long val;
                    if (!string.IsNullOrWhiteSpace(_filterString) && !long.TryParse(_filterString, out val))
                    {
                        HasError = true;
                        ErrorMessage = string.Format("Invalid Integer", _filterString);
                    }
                    else
                    {
                        HasError = false;
                    }
                    // Returning here skips the floating-point check below.
                    return;
                }

                float fVal;
                // Other types accept signs, a decimal point, thousands separators and an exponent.
                // The null provider means the current culture is used, so "-2.5e1" reads as -25 in
                // a culture that uses '.' as the decimal point.
                var numberStyle = (System.Globalization.NumberStyles.AllowLeadingWhite |
                                    System.Globalization.NumberStyles.AllowTrailingWhite |
                                    System.Globalization.NumberStyles.AllowLeadingSign |
                                    System.Globalization.NumberStyles.AllowTrailingSign |
                                    System.Globalization.NumberStyles.AllowDecimalPoint |
                                    System.Globalization.NumberStyles.AllowThousands |
                                    System.Globalization.NumberStyles.AllowExponent);
                if (!string.IsNullOrWhiteSpace(_filterString) && !float.TryParse(_filterString, numberStyle, null, out fVal))
                {
                    HasError = true;
                    ErrorMessage = string.Format("Invalid Number", _filterString);
                }
                else
                {
                    HasError = false;
                }
            }
        }

        public override bool IsValid
        {
            get
            {
                // Unlike the text filter, no mode accepts blank text, which matches GetFilter
                // throwing on blank text.
                return !HasError && !string.IsNullOrEmpty(FilterString);
            }
        }

        public override List<string> SupportedModes
        {
            get
            {
                return NumberFilterModes;
            }
        }

        /// <summary>
        /// The overloads differ only in type; the Func type declared in each GetFilter branch
        /// selects the matching set. Arguments are (filterValue, value) and the cell value is
        /// tested against the filter, so LessThan(10, 3) is true because 3 &lt; 10.
        /// </summary>
        private bool LessThan(int filterValue, int value)
        {
            return value < filterValue;
        }

        private bool GreaterThan(int filterValue, int value)
        {
            return value > filterValue;
        }

        private bool LessThanOrEqual(int filterValue, int value)
        {
            return value <= filterValue;
        }

        private bool GreaterThanOrEqual(int filterValue, int value)
        {
            return value >= filterValue;
        }

        private bool LessThan(float filterValue, float value)
        {
            return value < filterValue;
        }

        private bool GreaterThan(float filterValue, float value)
        {
            return value > filterValue;
        }

        private bool LessThanOrEqual(float filterValue, float value)
        {
            return value <= filterValue;
        }

        private bool GreaterThanOrEqual(float filterValue, float value)
        {
            return value >= filterValue;
        }

        /// <summary>
        /// Exact comparison with no tolerance.
        /// </summary>
        private bool Equal(float filterValue, float value)
        {
            return value == filterValue;
        }

        private bool LessThan(double filterValue, double value)
        {
            return value < filterValue;
        }

        private bool GreaterThan(double filterValue, double value)
        {
            return value > filterValue;
        }

        private bool LessThanOrEqual(double filterValue, double value)
        {
            return value <= filterValue;
        }

        private bool GreaterThanOrEqual(double filterValue, double value)
        {
            return value >= filterValue;
        }

        private bool Equal(double filterValue, double value)
        {
            return value == filterValue;
        }

        private bool LessThan(long filterValue, long value)
        {
            return value < filterValue;
        }

        private bool GreaterThan(long filterValue, long value)
        {
            return value > filterValue;
        }

        private bool LessThanOrEqual(long filterValue, long value)
        {
            return value <= filterValue;
        }

        private bool GreaterThanOrEqual(long filterValue, long value)
        {
            return value >= filterValue;
        }

        private bool Equal(long filterValue, long value)
        {
            return value == filterValue;
        }

        /// <summary>
        /// Parses the filter text once into the column's numeric type, picks a comparer for the
        /// mode, and returns a predicate that reads each row through the matching typed retriever.
        /// Blank text throws, and IsValid is false in that case. Text that does not parse throws
        /// from Parse.
        /// </summary>
        public override Predicate<RowVM> GetFilter(ColumnVM cvm)
        {
            if (string.IsNullOrEmpty(FilterString))
            {
                throw new ArgumentException("FilterString cannot be null or empty", "FilterString");
            }
            if (cvm.ValueType == SupportedColumnValueType.Float)
            {
                Func<float, float, bool> comparer;
                var numberStyle = (System.Globalization.NumberStyles.AllowLeadingWhite |
                                    System.Globalization.NumberStyles.AllowTrailingWhite |
                                    System.Globalization.NumberStyles.AllowLeadingSign |
                                    System.Globalization.NumberStyles.AllowTrailingSign |
                                    System.Globalization.NumberStyles.AllowDecimalPoint |
                                    System.Globalization.NumberStyles.AllowThousands |
                                    System.Globalization.NumberStyles.AllowExponent);
                // Uses the same number styles as the setter's floating-point check.
                var filterValue = float.Parse(FilterString, numberStyle);
                switch (SelectedMode)
                {
                    case "<":
                        comparer = LessThan;
                        break;
                    case ">":
                        comparer = GreaterThan;
                        break;
                    case "≤":
                        comparer = LessThanOrEqual;
                        break;
                    case "≥":
                        comparer = GreaterThanOrEqual;
                        break;
                    case "=":
                        comparer = Equal;
                        break;
                    default:
                        throw new Exception("Unsupported Number Filter Mode: " + SelectedMode);
                }
                var floatRetriever = cvm.GetFloatValueRetriever();
                // A row whose value cannot be read fails, because the comparer is not reached. For
                // example, "≥" with 2.5 keeps 2.5 and 3 and drops 2 and unreadable rows.
                return (r) =>
                {
                    float val;
                    return floatRetriever.TryGetValue(r, out val) && comparer(filterValue, val);
                };
                
            }
            else if (cvm.ValueType == SupportedColumnValueType.Double)
            {
                Func<double, double, bool> comparer;
                var numberStyle = (System.Globalization.NumberStyles.AllowLeadingWhite |
                                    System.Globalization.NumberStyles.AllowTrailingWhite |
                                    System.Globalization.NumberStyles.AllowLeadingSign |
                                    System.Globalization.NumberStyles.AllowTrailingSign |
                                    System.Globalization.NumberStyles.AllowDecimalPoint |
                                    System.Globalization.NumberStyles.AllowThousands |
                                    System.Globalization.NumberStyles.AllowExponent);
                var filterValue = double.Parse(FilterString, numberStyle);
                switch (SelectedMode)
                {
                    case "<":
                        comparer = LessThan;
                        break;
                    case ">":
                        comparer = GreaterThan;
                        break;
                    case "≤":
                        comparer = LessThanOrEqual;
                        break;
                    case "≥":
                        comparer = GreaterThanOrEqual;
                        break;
                    case "=":
                        comparer = Equal;
                        break;
                    default:
                        throw new Exception("Unsupported Number Filter Mode: " + SelectedMode);
                }
                var doubleRetriever = cvm.GetDoubleValueRetriever();
                return (r) =>
                {
                    double val;
                    return doubleRetriever.TryGetValue(r, out val) && comparer(filterValue, val);
                };
            }
            else if (cvm.ValueType == SupportedColumnValueType.Int || cvm.ValueType == SupportedColumnValueType.Long)
            {
                Func<long, long, bool> comparer;
                // Default integer style, so text such as "1,000" or "2.0" throws a FormatException
                // here.
                var filterValue = long.Parse(FilterString);
                switch (SelectedMode)
                {
                    case "<":
                        comparer = LessThan;
                        break;
                    case ">":
                        comparer = GreaterThan;
                        break;
                    case "≤":
                        comparer = LessThanOrEqual;
                        break;
                    case "≥":
                        comparer = GreaterThanOrEqual;
                        break;
                    case "=":
                        comparer = Equal;
                        break;
                    default:
                        throw new Exception("Unsupported Number Filter Mode: " + SelectedMode);
                }
                var longRetriever = cvm.GetLongValueRetriever();
                return (r) =>
                {
                    long val;
                    return longRetriever.TryGetValue(r, out val) && comparer(filterValue, val);
                };
            }
            else
            {
                throw new NotSupportedException(string.Format("The value type \"{0}\" is not supported for number filter", cvm.ValueType));
            }
        }

        public override FilterVM Clone()
        {
            // Object initializer assignments run in the order written. SelectedMode goes through
            // the setter's SupportedModes check, and FilterString runs last, so its validation
            // decides the copy's final HasError.
            return new NumberFilterVM(ValueType)
            {
                HasError = HasError,
                SelectedMode = SelectedMode,
                FilterString = FilterString
            };
        }
    }

    public class ProbesetFilterVM : StringFilterVM
    {
        private readonly IAnalysisResult _analysisResult;

        /// <summary>
        /// The list modes come first, so a blank selectedMode defaults to "In ProbeSet List"
        /// through the base constructor.
        /// </summary>
        private static readonly List<string> _filterModes = new List<string>()
        {
            "In ProbeSet List",
            "Not In ProbeSet List",
            "Contains",
            "Equals",
            "Not Contain",
            "Not Equal",
        };

        /// <summary>
        /// Evaluated on every read, so each access asks the SNPListManager for its list names
        /// again.
        /// </summary>
        public List<string> SNPListCollection => _analysisResult.SNPListManager.GetAllSNPListNames(new HashSet<string>() { "Recommended.ps" });

        public ProbesetFilterVM(IAnalysisResult analysisResult, IDialogService dialogService, string selectedMode = null, string filterString = null) : 
            base(dialogService, selectedMode, filterString)
        {
            _analysisResult = analysisResult;
            if (!string.IsNullOrEmpty(_filterString))
            {
                // The mode checked here is the one already defaulted by the base constructor.
                if (_selectedMode.Equals("In ProbeSet List", StringComparison.OrdinalIgnoreCase) ||
                    _selectedMode.Equals("Not In ProbeSet List", StringComparison.OrdinalIgnoreCase))
                {
                    // Replaces the given text with the matching name from SNPListCollection,
                    // compared ignoring case. With no match, FirstOrDefault leaves _filterString
                    // null.
                    _filterString = SNPListCollection.FirstOrDefault(s => s.Equals(_filterString, StringComparison.OrdinalIgnoreCase));
                }
            }
        }

        /// <summary>
        /// Replaces the base hook without calling it, so no list editor opens. Any move between
        /// list and plain modes clears the filter text, and this method stores and announces the
        /// new mode itself.
        /// </summary>
        protected override void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            if(!IsListFilter(previousSelectedMode) && IsListFilter(newSelectedMode))
            {
                FilterString = null;
            }
            else if(IsListFilter(previousSelectedMode) && !IsListFilter(newSelectedMode))
            {
                FilterString = null;
            }
            _selectedMode = newSelectedMode;
            OnPropertyChanged(nameof(SelectedMode));
        }

        public override List<string> SupportedModes
        {
            get { return _filterModes; }
        }

        protected override IListComparer GetListComparer(string filterString)
        {
            // Blank text, or a name the manager does not know, clears FilterString and yields a
            // comparer over an empty set. Otherwise the named list's Values back the comparer.
            if (string.IsNullOrWhiteSpace(filterString) || !_analysisResult.SNPListManager.SnpListExists(filterString))
            {
                FilterString = null;
                return new ProbesetListComparer(new HashSet<string>());
            }
            return new ProbesetListComparer(_analysisResult.SNPListManager.GetOrCreateSnpList(filterString).Values);
        }

        public override FilterVM Clone()
        {
            // Passes the stored fields through the constructor, which maps a list name against
            // SNPListCollection again.
            return new ProbesetFilterVM(_analysisResult, _dialogService, _selectedMode, _filterString);
        }
    }

    public class SamplesFilterVM : StringFilterVM
    {
        private readonly IAnalysisResult _analysisResult;
        /// <summary>
        /// Path of the list file read by GetListComparer. It is kept apart from FilterString and is
        /// not taken by the constructor.
        /// </summary>
        private string _filterFilePath;

        private static readonly List<string> FilterModes = new List<string>()
        {
            "Contains",
            "Equals",
            "Not Contain",
            "Not Equal",
            "In List",
            "Not In List"
        };

        public override List<string> SupportedModes
        {
            get { return FilterModes; }
        }

        public string FilterFilePath
        {
            get
            {
                return _filterFilePath;
            }
            set
            {
                SetField(ref _filterFilePath, value);
            }
        }

        public ICommand SelectFileFilterCommand { get; private set; }

        public SamplesFilterVM(IAnalysisResult analysisResult, IDialogService dialogService, string selectedMode = null, string filterString = null) :
            base(dialogService, selectedMode, filterString)
        {
            _analysisResult = analysisResult;
            SelectFileFilterCommand = new GenericCommand(SelectFilterFile);
        }

        /// <summary>
        /// Same mode handling as ProbesetFilterVM, plus SizeChange, which raises OnAddFilePath
        /// before the mode change is announced.
        /// </summary>
        protected override void OnSelectedModeChanged(string previousSelectedMode, string newSelectedMode)
        {
            if (!IsListFilter(previousSelectedMode) && IsListFilter(newSelectedMode))
            {
                FilterString = null;
            }
            else if (IsListFilter(previousSelectedMode) && !IsListFilter(newSelectedMode))
            {
                FilterString = null;
            }
            _selectedMode = newSelectedMode;
            SizeChange();
            OnPropertyChanged(nameof(SelectedMode));
        }

        protected override IListComparer GetListComparer(string filterString)
        {
            // Falls back to an empty list whenever the file is absent; otherwise the file at
            // FilterFilePath is opened.
            if (!File.Exists(FilterFilePath))
            {
                FilterString = null;
                return new ProbesetListComparer(new HashSet<string>());
            }

            // The file is opened read-only and closed by the using block once its values are
            // loaded. The file's contents, not filterString, define the list.
            var filter = new FileListFilter("Samples Filename", "SampleID", null);
            using (var fs = new FileStream(FilterFilePath, FileMode.Open, FileAccess.Read))
            {
                filter.LoadValues(fs, null);
            }
            return new ProbesetListComparer(filter.Values);
        }

        public override FilterVM Clone()
        {
            var filter = new SamplesFilterVM(_analysisResult, _dialogService, _selectedMode, _filterString);
            // The path is copied after construction because the constructor does not take it.
            filter.FilterFilePath = _filterFilePath;
            filter.SizeChange();

            return filter;
        }

        private  void SelectFilterFile()
        {
            string filterFile;
            // Only a confirmed selection updates FilterFilePath and raises SizeChange. The dialog
            // gets "*.txt" as its pattern along with the analysis result's FilePath.
            if(_dialogService.ShowSelectFileDialog("Filter list file", new string[] { "*.txt" }, out filterFile, _analysisResult.FilePath))
            {
                FilterFilePath = filterFile;
                SizeChange();
            }
        }
    }
}
