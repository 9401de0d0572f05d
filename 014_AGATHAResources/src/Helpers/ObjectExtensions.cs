using System;

namespace AGATHA_Resources.Helpers
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException for the named parameter when value is null.
        /// </summary>
        public static void ThrowIfNull(this object value, string parameterName)
        {
            if (value == null) throw new ArgumentNullException(parameterName);
        }
    }
}
