using System;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_Library
{
    /// <summary>
    /// Typed wrappers that store settings on IAnalysisResult as strings and read them back.
    /// </summary>
    public static class AnalysisResultExtensions
    {
        /// <summary>
        ///     Saves a setting value for given key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="analysisResult"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="category"></param>
        public static void SetSetting<T>(this IAnalysisResult analysisResult, string key, T value, string category = null)
        {
            analysisResult.SetSetting(key, global::DataAccess.Utils.ConvertToString(value), category);
        }

        public static bool GetSetting<T>(this IAnalysisResult analysisResult, string key, out T value, string category = null)
        {
            // A missing setting and an empty value are treated the same. Both return false and
            // leave value as default(T).
            var strVal = analysisResult.GetSetting(key, category);
            value = default(T);
            if (String.IsNullOrEmpty(strVal)) return false;

            return global::DataAccess.Utils.TryParse(strVal, out value);
        }


        /// <summary>
        ///     Return setting value for the given key, or defaultValue if such a key cannot
        ///     be found or cannot parse Value into the specified type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="analysisResult"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public static T GetSetting<T>(this IAnalysisResult analysisResult, string key, T defaultValue, string category = null)
        {
            T retVal;
            // A parse failure also falls back to defaultValue, so callers cannot tell it apart
            // from a missing key.
            return analysisResult.GetSetting(key, out retVal, category) ? retVal : defaultValue;
        }
    }
}
