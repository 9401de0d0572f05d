/*
 * Builds a model name by dot-joining the array type's DisplayName, a local time stamp and the
 * fixed suffix initial.cn_models.
 */
using System;

using DataAccess;

namespace AGATHA_AnalysisSetup.Infrastructure
{
    internal sealed class InitialCopynumberCreationModelNameGenerator
    {
        internal string Generate(IArrayType arrayType)
        {
            string arrayTypeDisplayName = arrayType.DisplayName;
            // Minute resolution, so calls within the same minute give the same name.
            string todaysDate = DateTime.Now.ToString("yyyyMMdd_HHmm");
            return $"{arrayTypeDisplayName}.{todaysDate}.initial.cn_models";
        }
    }
}
