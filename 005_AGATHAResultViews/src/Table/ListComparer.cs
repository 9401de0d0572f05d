using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Resources;
using DataAccess;
using Prism.Mvvm;

namespace AGATHA_ResultViews.Table
{
    /// <summary>
    /// Compares a value in a string against a whether it can be found in a
    /// list of comma-delimited strings.
    /// </summary>
    public class ListComparer : IListComparer
    {
        private readonly HashSet<string> _values;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="encodedBased64FilterString"></param>
        public ListComparer(string encodedBased64FilterString)
        {
            _values = Utils.DecodeHashSet(encodedBased64FilterString, true);
        }

        /// <summary>
        /// Returns true if one of the semi-colon separated
        /// values in <paramref name="value"/> is in the pool of values.
        /// </summary>
        /// <param name="filterString"></param>
        /// <param name="value"></param>
        public bool InList(string filterString, string value)
        {
            // Null or empty never matches, so NotInList returns true for it.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Upper-cases the value before lookup; the set is decoded with the flag true, on the
            // assumption that it also holds upper-case entries.
            value = value.ToUpper();
            if (value.Any(c => c == ';'))
            {
                // Trims each part, so "A ; b" checks "A" and "B".
                foreach (string v in value.Split(';'))
                {
                    if (_values.Contains(v.Trim()))
                    {
                        return true;
                    }
                }
            }
            else
            {
                if (_values.Contains(value.Trim()))
                {
                    return true;
                }
            }
            return false;
        }

        public bool NotInList(string filterString, string value)
        {
            return !InList(filterString, value);
        }
    }

    /// <summary>
    /// Compares string in list, evaluating uppercase and lowercase letters as equal.
    /// </summary>
    public class CaseInsensitiveSetComparer : IListComparer
    {
        private readonly HashSet<string> _values;

        /// <summary>
        /// Initializes an instance with the specified list of comparable values.
        /// </summary>
        /// <param name="values"></param>
        public CaseInsensitiveSetComparer(HashSet<string> values)
        {
            // Upper-cases every entry, and this happens once here rather than on each lookup. A
            // null set or a null entry throws here.
            _values = new HashSet<string>(values.Select(i => i.ToUpper()));
        }

        public bool InList(string filterString, string value)
        {
            // A null value throws rather than returning false.
            return _values.Contains(value.ToUpper());
        }

        public bool NotInList(string filterString, string value)
        {
            return !_values.Contains(value.ToUpper());
        }
    }

}
