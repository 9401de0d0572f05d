/*
 * Builds a batch name by dot-joining the array type's ArrayTypeName, the fixed text CNref_initial
 * and today's local date.
 */
using System;

using DataAccess;

namespace AGATHA_AnalysisSetup.Infrastructure
{
    internal sealed class InitialCopynumberCreationBatchNameGenerator
    {
        internal string Generate(IArrayType arrayType)
        {
            string arrayTypeName = arrayType.ArrayTypeName;
            // Day resolution, so every call for one array type on the same day returns the same
            // name.
            string todaysDate = DateTime.Now.ToString("yyyyMMdd");
            return $"{arrayTypeName}.CNref_initial.{todaysDate}";
        }
    }
}
