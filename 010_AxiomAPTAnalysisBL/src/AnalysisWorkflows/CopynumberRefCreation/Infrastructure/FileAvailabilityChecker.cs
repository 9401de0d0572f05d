/*
 * Reports whether a file exists and can be opened for reading right now; any exception while
 * opening yields false.
 */
using System.IO;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.Infrastructure
{
    internal static class FileAvailabilityChecker
    {
        internal static bool CheckFileAvailability(string fileName)
        {
            // Returns early so a missing file needs no open attempt.
            if (!File.Exists(fileName))
                return false;

            try
            {
                using (var f = File.OpenRead(fileName))
                    f.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
