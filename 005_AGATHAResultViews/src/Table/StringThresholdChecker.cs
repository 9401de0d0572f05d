/*
 * Classifies a string three ways with a case-insensitive match: the pass string gives true, the
 * fail string gives false, and anything else, null included, gives null. If both strings are
 * equal, the pass check runs first and wins.
 */
using System;

namespace AGATHA_ResultViews.Table
{
    public class StringThresholdChecker : IThresholdChecker<string>
    {
        private readonly string _passString;
        private readonly string _failString;

        public StringThresholdChecker(string passString, string failString)
        {
            _passString = passString;
            _failString = failString;
        }

        public bool? PassThreshold(string value)
        {
            if (_passString.Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (_failString.Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return null;
        }
    }
}
