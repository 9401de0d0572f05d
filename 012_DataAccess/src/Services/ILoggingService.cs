using System;

namespace DataAccess.Services
{
    /// <summary>
    /// Application log. Initialize must run before the first message is written.
    /// </summary>
    public interface ILoggingService : IDisposable
    {
        void Initialize();

        void Information(string message);

        void Information(string messageTemplate, params object[] propertyValues);

        void Warning(string message);

        void Warning(string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// Logs the exception together with all its inner exceptions.
        /// </summary>
        void Error(Exception ex);

        void Error(string messageTemplate, params object[] propertyValues);

        void Fatal(Exception ex);

        void Fatal(string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// Adds a property to every message logged until the returned scope is disposed.
        /// </summary>
        IDisposable PushProperty(string name, object value, bool destructureObjects = false);
    }
}
