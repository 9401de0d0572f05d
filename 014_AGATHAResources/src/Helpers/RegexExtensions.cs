using System.Text.RegularExpressions;

namespace AGATHA_Resources.Helpers
{
    public static class RegexExtensions
    {
        /// <summary>
        /// Replaces the text of the named group in the first match by value. A group that repeats,
        /// such as (?&lt;n&gt;[0-9])+, is replaced as a whole, from its first capture to its last.
        /// The input comes back unchanged when there is no match or the group took no part in it.
        /// </summary>
        public static string ReplaceGroup(this Regex regex, string input, string groupName, string value)
        {
            var match = regex.Match(input);
            if (!match.Success) return input;

            var group = match.Groups[groupName];
            if (!group.Success) return input;

            var first = group.Captures[0];
            var last = group.Captures[group.Captures.Count - 1];
            var start = first.Index;
            var end = last.Index + last.Length;
            return input.Substring(0, start) + value + input.Substring(end);
        }
    }
}
