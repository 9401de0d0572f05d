/*
 * Filters numeric columns by comparing each row's value with one typed number using <, >, ≤, ≥ or
 * =. The FilterString setter only checks that the text parses (as Int64 for Int and Long, as
 * Single otherwise) and sets HasError. GetFilter later parses the text again for the column's
 * actual type, picks a comparison method for the selected mode, and wraps it with the column's
 * value retriever in a row predicate. IsValid is the check to make before GetFilter, which throws
 * on an empty filter string.
 */
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AGATHA_ResultViews.Table.Filter
{
    /// <summary>
    /// Filter for Number columns. 
    /// </summary>
    public class NumberFilterVM : FilterVM
    {
        /// <summary>
        /// The mode setter in FilterVM rejects any mode not in this list of the five symbols
        /// declared below.
        /// </summary>
        private static readonly List<String> NumberFilterModes = new List<string>(new string[] { LessMode, GreaterMode, LessOrEqualMode, GreaterOrEqualMode, EqualMode });

        public const string LessMode = "<";
        public const string GreaterMode = ">";
        public const string LessOrEqualMode = "≤";
        public const string GreaterOrEqualMode = "≥";
        public const string EqualMode = "=";

        /// <summary>
        /// The value type that the number filter is being created for.
        /// </summary>
        public SupportedColumnValueType ValueType { get; private set; }

        private string _filterString;

        /// <summary>
        /// New filters start in "&lt;" mode with no text, so IsValid stays false until a number is
        /// typed. ValueType only chooses the validation parser; GetFilter uses the ColumnVM's own
        /// type.
        /// </summary>
        public NumberFilterVM(SupportedColumnValueType valueType)
        {
            _selectedMode = LessMode;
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
                // The text is stored and announced before validation, so an invalid entry stays in
                // place with HasError set rather than being rejected.
                _filterString = value;
                OnPropertyChanged("FilterString");

                // Int and Long share Int64 validation, so any value in the long range passes for
                // an Int column too.
                if (ValueType == SupportedColumnValueType.Long || ValueType == SupportedColumnValueType.Int)
                {
                    long longValue;

                    // Empty or whitespace text counts as no error; it is IsValid that rejects an
                    // empty string. Int64.TryParse uses the default integer style, so "12" passes
                    // while "1.5" and "1,000" fail.
                    if (!String.IsNullOrWhiteSpace(_filterString) && !Int64.TryParse(_filterString, out longValue))
                    {
                        HasError = true;
                        ErrorMessage = string.Format("Invalid Integer", _filterString);
                    }
                    else
                    {
                        HasError = false;
                    }
                }
                else
                {
                    Single floatValue;
                    // Allows a sign, decimal point, thousands separators and an exponent in the
                    // current culture. Under en-US, for example, "-1.5e3" and "1,500" both pass.
                    const NumberStyles _numberStyles = NumberStyles.AllowLeadingWhite |
                                                           NumberStyles.AllowTrailingWhite |
                                                           NumberStyles.AllowLeadingSign |
                                                           NumberStyles.AllowTrailingSign |
                                                           NumberStyles.AllowDecimalPoint |
                                                           NumberStyles.AllowThousands |
                                                           NumberStyles.AllowExponent;

                    if (!String.IsNullOrWhiteSpace(_filterString) && !Single.TryParse(_filterString, _numberStyles, null, out floatValue))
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
        }

        public override bool IsValid
        {
            get
            {
                // Valid only when the last FilterString passed validation and is non-empty;
                // GetFilter throws on empty text.
                return !HasError && !string.IsNullOrEmpty(FilterString);
            }
        }

        public override List<String> SupportedModes
        {
            get
            {
                return NumberFilterModes;
            }
        }

        /// <summary>
        /// Each comparison takes the filter value first and the row value second, and tests the row
        /// value against it. So "&lt;" with a filter of 5 keeps a row holding 3, because 3 &lt; 5.
        /// The overload used is fixed by the Func type of each comparer in GetFilter.
        /// </summary>
        private Boolean LessThan(int filterValue, int value)
        {
            return value < filterValue;
        }

        private Boolean GreaterThan(int filterValue, int value)
        {
            return value > filterValue;
        }

        private Boolean LessThanOrEqual(int filterValue, int value)
        {
            return value <= filterValue;
        }

        private Boolean GreaterThanOrEqual(int filterValue, int value)
        {
            return value >= filterValue;
        }

        private Boolean LessThan(Single filterValue, Single value)
        {
            return value < filterValue;
        }

        private Boolean GreaterThan(Single filterValue, Single value)
        {
            return value > filterValue;
        }

        private Boolean LessThanOrEqual(Single filterValue, Single value)
        {
            return value <= filterValue;
        }

        private Boolean GreaterThanOrEqual(Single filterValue, Single value)
        {
            return value >= filterValue;
        }

        /// <summary>
        /// Uses exact equality with no tolerance, so a stored 0.1000001 does not match a filter of
        /// 0.1.
        /// </summary>
        private Boolean Equal(Single filterValue, Single value)
        {
            return value == filterValue;
        }

        private Boolean LessThan(Double filterValue, Double value)
        {
            return value < filterValue;
        }

        private Boolean GreaterThan(Double filterValue, Double value)
        {
            return value > filterValue;
        }

        private Boolean LessThanOrEqual(Double filterValue, Double value)
        {
            return value <= filterValue;
        }

        private Boolean GreaterThanOrEqual(Double filterValue, Double value)
        {
            return value >= filterValue;
        }

        private Boolean Equal(Double filterValue, Double value)
        {
            return value == filterValue;
        }

        private Boolean LessThan(Int64 filterValue, Int64 value)
        {
            return value < filterValue;
        }

        private Boolean GreaterThan(Int64 filterValue, Int64 value)
        {
            return value > filterValue;
        }

        private Boolean LessThanOrEqual(Int64 filterValue, Int64 value)
        {
            return value <= filterValue;
        }

        private Boolean GreaterThanOrEqual(Int64 filterValue, Int64 value)
        {
            return value >= filterValue;
        }

        private Boolean Equal(Int64 filterValue, Int64 value)
        {
            return value == filterValue;
        }

        /// <summary>
        /// Parses FilterString once, outside the predicate, and captures the value, comparer and
        /// retriever. Later edits to the filter therefore do not change a predicate that is already
        /// built.
        /// </summary>
        public override Predicate<RowVM> GetFilter(ColumnVM cvm)
        {
            Predicate<RowVM> filter;
            if (String.IsNullOrEmpty(this.FilterString))
            {
                throw new ArgumentException("FilterString cannot be null or empty", "FilterString");
            }

            // Switches on the passed column's type rather than ValueType. For a Double column, the
            // text was validated with Single.TryParse but is parsed here with Double.Parse.
            switch (cvm.ValueType)
            {
                case SupportedColumnValueType.Float:
                    {
                        Func<Single, Single, Boolean> comparer;

                        const NumberStyles _numberStyles = NumberStyles.AllowLeadingWhite |
                                                               NumberStyles.AllowTrailingWhite |
                                                               NumberStyles.AllowLeadingSign |
                                                               NumberStyles.AllowTrailingSign |
                                                               NumberStyles.AllowDecimalPoint |
                                                               NumberStyles.AllowThousands |
                                                               NumberStyles.AllowExponent;
                        // Uses the same styles and culture as the setter's check, so any text that
                        // passed validation parses here; a parse failure at this point is thrown,
                        // not reported through HasError.
                        Single filterValue = Single.Parse(this.FilterString, _numberStyles);
                        // The mode switch is repeated in each branch because each branch needs
                        // comparers of its own Func type. An unknown mode throws only after the
                        // filter value has been parsed.
                        switch (SelectedMode)
                        {
                            case LessMode:
                                comparer = LessThan;
                                break;
                            case GreaterMode:
                                comparer = GreaterThan;
                                break;
                            case LessOrEqualMode:
                                comparer = LessThanOrEqual;
                                break;
                            case GreaterOrEqualMode:
                                comparer = GreaterThanOrEqual;
                                break;
                            case EqualMode:
                                comparer = Equal;
                                break;
                            default:
                                throw new Exception("Unsupported Number Filter Mode: " + this.SelectedMode);
                        }

                        IValueRetriever<Single> floatRetriever = cvm.GetFloatValueRetriever();
                        filter = delegate (RowVM r)
                        {
                            Single value;

                            // When the retriever cannot read a value, the predicate returns false
                            // before the comparer runs, so a cell without a value is excluded in
                            // every mode.
                            return floatRetriever.TryGetValue(r, out value) ? comparer(filterValue, value) : false;
                        };
                        break;
                    }

                case SupportedColumnValueType.Double:
                    {
                        Func<Double, Double, Boolean> comparer;

                        const NumberStyles _numberStyles = NumberStyles.AllowLeadingWhite |
                                                               NumberStyles.AllowTrailingWhite |
                                                               NumberStyles.AllowLeadingSign |
                                                               NumberStyles.AllowTrailingSign |
                                                               NumberStyles.AllowDecimalPoint |
                                                               NumberStyles.AllowThousands |
                                                               NumberStyles.AllowExponent;
                        // Parsed as a Double with the same styles, so the typed value keeps full
                        // double precision for this column type.
                        Double filterValue = Double.Parse(FilterString, _numberStyles);
                        switch (SelectedMode)
                        {
                            case LessMode:
                                comparer = LessThan;
                                break;
                            case GreaterMode:
                                comparer = GreaterThan;
                                break;
                            case LessOrEqualMode:
                                comparer = LessThanOrEqual;
                                break;
                            case GreaterOrEqualMode:
                                comparer = GreaterThanOrEqual;
                                break;
                            case EqualMode:
                                comparer = Equal;
                                break;
                            default:
                                throw new Exception("Unsupported Number Filter Mode: " + SelectedMode);
                        }

                        IValueRetriever<Double> doubleRetriever = cvm.GetDoubleValueRetriever();
                        filter = delegate (RowVM r)
                        {
                            Double value;

                            return doubleRetriever.TryGetValue(r, out value) ? comparer(filterValue, value) : false;
                        };
                        break;
                    }

                // Int and Long columns share one path: both are read and compared as Int64.
                case SupportedColumnValueType.Int:
                case SupportedColumnValueType.Long:
                    {
                        Func<Int64, Int64, Boolean> comparer;

                        // Uses the default integer style, as the setter does, so "1.0" throws
                        // FormatException here.
                        Int64 filterValue = Int64.Parse(FilterString);
                        switch (SelectedMode)
                        {
                            case LessMode:
                                comparer = LessThan;
                                break;
                            case GreaterMode:
                                comparer = GreaterThan;
                                break;
                            case LessOrEqualMode:
                                comparer = LessThanOrEqual;
                                break;
                            case GreaterOrEqualMode:
                                comparer = GreaterThanOrEqual;
                                break;
                            case EqualMode:
                                comparer = Equal;
                                break;
                            default:
                                throw new Exception("Unsupported Number Filter Mode: " + SelectedMode);
                        }

                        IValueRetriever<Int64> longRetriever = cvm.GetLongValueRetriever();
                        filter = delegate (RowVM r)
                        {
                            Int64 value;

                            return longRetriever.TryGetValue(r, out value) ? comparer(filterValue, value) : false;
                        };
                        break;
                    }

                default:
                    // Only Float, Double, Int and Long are handled; any other column type throws
                    // here, even one that CreateNewFilter treated as numeric.
                    throw new NotSupportedException(string.Format("The value type \"{0}\" is not supported for number filter", cvm.ValueType));
            }

            return filter;
        }

        /// <summary>
        /// Initializer order matters. SelectedMode goes through the validating setter, and
        /// FilterString is assigned last, so its setter recomputes HasError from the copied text
        /// and replaces the copied flag.
        /// </summary>
        public override FilterVM Clone()
        {
            return new NumberFilterVM(ValueType)
            {
                HasError = HasError,
                SelectedMode = SelectedMode,
                FilterString = FilterString
            };
        }
    }
}
