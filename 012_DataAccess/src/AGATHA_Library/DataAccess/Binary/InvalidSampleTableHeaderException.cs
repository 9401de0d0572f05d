/*
 * Declares an exception type whose two constructors pass a message, and optionally a cause,
 * straight to Exception.
 */
using System;

namespace AGATHA_Library.DataAccess.Binary
{
    public class InvalidSampleTableHeaderException : Exception
    {
        public InvalidSampleTableHeaderException(string message) : base(message) { }
        /// <summary>
        /// Wraps a lower-level failure as InnerException, so its original stack trace stays
        /// available.
        /// </summary>
        public InvalidSampleTableHeaderException(string message, Exception innerException) : base(message, innerException) { }
    }
}
