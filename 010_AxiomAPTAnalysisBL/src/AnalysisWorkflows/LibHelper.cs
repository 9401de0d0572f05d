/*
 * Finds files directly inside the workflow's library folder by wildcard pattern, extension or
 * exact name, throwing or returning null when the lookup fails.
 */
using System.IO;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    internal static class LibHelper
    {
        /// <summary>
        /// Exactly one match is required. None and several both count as failure, which throws by
        /// default or returns null when noThrow is set, and subfolders are not searched.
        /// </summary>
        public static string GetLibFileByPattern(IAnalysisWorkflowContext context, string pattern, bool noThrow = false)
        {
            var files = Directory.GetFiles(context.Workflow.LibraryPath, pattern, SearchOption.TopDirectoryOnly);

            if (files.Length > 1)
            {
                if (noThrow)
                    return null;

                throw new System.Exception("There is more than one lib file with pattern: " + pattern);
            }
            else if (files.Length < 1)
            {
                if (noThrow)
                    return null;

                throw new System.Exception("Can't find lib file with pattern: " + pattern);
            }

            return files[0];
        }

        /// <summary>
        /// Builds a wildcard from the extension, e.g. "cn_models" becomes "*.cn_models", so the
        /// single-match rule applies.
        /// </summary>
        public static string GetLibFileByExt(IAnalysisWorkflowContext context, string fileExt, bool noThrow = false)
        {
            return GetLibFileByPattern(context, "*." + fileExt, noThrow);
        }

        /// <summary>
        /// Takes the name literally relative to LibraryPath, with no wildcard, and only checks that
        /// the file exists.
        /// </summary>
        public static string GetLibFileByName(IAnalysisWorkflowContext context, string fileName, bool noThrow = false)
        {
            string filePath = Path.Combine(context.Workflow.LibraryPath, fileName);
            if (!File.Exists(filePath))
            {
                if (noThrow)
                    return null;

                throw new System.Exception("Cant find library file: " + fileName);
            }
            return filePath;
        }
    }
}
