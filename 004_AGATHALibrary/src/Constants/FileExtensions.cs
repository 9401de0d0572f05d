namespace AGATHA_Library.Constants
{
    /// <summary>
    /// File extensions of the library and their search patterns.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Builds a search pattern from a file extension: (".ax_package", "*") gives "*.ax_package".
        /// </summary>
        public static string ExtensionFilter(string extension, string wildcard)
        {
            return wildcard + extension;
        }
    }
}
