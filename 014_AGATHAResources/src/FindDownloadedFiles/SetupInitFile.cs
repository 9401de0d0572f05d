using System.Collections.Generic;

namespace AGATHA_Resources.FindDownloadedFiles
{
    /// <summary>
    /// The content of the analysis setup init file: its "#%key=value" headers and the CEL file
    /// names it lists (lower case).
    /// </summary>
    public class SetupInitFile
    {
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public List<string> filenames = new List<string>();

        /// <summary>
        /// A later header with the same key replaces the earlier one.
        /// </summary>
        public void AddHeader(KeyValuePair<string, string> header)
        {
            _headers[header.Key] = header.Value;
        }

        public bool HasHeader(string key)
        {
            return _headers.ContainsKey(key);
        }

        /// <summary>
        /// The value of the header, or null when there is none.
        /// </summary>
        public string HeaderValue(string key)
        {
            return _headers.TryGetValue(key, out var value) ? value : null;
        }
    }
}
