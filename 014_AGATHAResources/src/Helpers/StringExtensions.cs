using System;

namespace AGATHA_Resources.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Whether value occurs in text under the given comparison; false when text is null.
        /// </summary>
        public static bool Contains(string text, string value, StringComparison comparison)
        {
            return text != null && text.IndexOf(value, comparison) >= 0;
        }

        public static bool EqualsOrdinalIngnorCase(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
