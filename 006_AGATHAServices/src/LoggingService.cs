/*
 * Wraps a Serilog logger built from application settings. It forwards message templates at the
 * information, warning, error and fatal levels, and flattens an exception together with its inner
 * exceptions into a single error or fatal entry. Initialize must be called before any logging
 * method, because _logger stays null until then.
 */
using System;
using DataAccess.Services;
using Serilog;
using Serilog.Context;
using System.Text;

namespace AGATHA_Services
{
	public class LoggingService : ILoggingService, IDisposable
	{
		ILogger _logger;

        public void Initialize()
		{
			// Sinks and minimum levels come from the application's configuration settings, not
			// from code.
			_logger = new LoggerConfiguration().ReadFrom.AppSettings().CreateLogger();
		}
				
		public void Information(string messageTemplate, params object[] propertyValues)
		{
			_logger.Information(messageTemplate, propertyValues);
		}
		
		public void Warning(string message)
		{
			_logger.Warning(message);
		}
		
		public void Warning(string messageTemplate, params object[] propertyValues)
		{
			_logger.Warning(messageTemplate, propertyValues);
		}
		
		/// <summary>
		/// Walks the inner-exception chain outward to inward. An exception with one inner exception
		/// gives sections "[Exception #1 Message]" and "[Exception #2 Message]", each with its
		/// message and stack trace, and a null message or trace becomes an empty line. The text is
		/// passed as the message template, so braces in it are read as template holes.
		/// </summary>
		public void Error(Exception ex)
		{
			var builder = new StringBuilder();
			
			var innerExceptionIndex = 1;
			while (ex != null)
			{
				builder.AppendLine();
				builder.AppendLine(string.Format("[Exception #{0} Message]", innerExceptionIndex++));
				builder.AppendLine(ex.Message ?? "");
				builder.AppendLine("[Stack Trace]");
				builder.AppendLine(ex.StackTrace ?? "");
				ex = ex.InnerException;
			}
			builder.AppendLine();
			
			_logger.Error(builder.ToString());
		}
		
		public void Error(string messageTemplate, params object[] propertyValues)
		{
			_logger.Error(messageTemplate, propertyValues);
		}
		
		/// <summary>
		/// Same layout as Error(Exception), logged at fatal level.
		/// </summary>
		public void Fatal(Exception ex)
		{
			var builder = new StringBuilder();
			
			var innerExceptionIndex = 1;
			while (ex != null)
			{
				builder.AppendLine();
				builder.AppendLine(string.Format("[Exception #{0} Message]", innerExceptionIndex++));
				builder.AppendLine(ex.Message ?? "");
				builder.AppendLine("[Stack Trace]");
				builder.AppendLine(ex.StackTrace ?? "");
				ex = ex.InnerException;
			}
			builder.AppendLine();
			
			_logger.Fatal(builder.ToString());
		}

        public void Fatal(string messageTemplate, params object[] propertyValues)
		{
			_logger.Fatal(messageTemplate, propertyValues);
		}
		
		public IDisposable PushProperty(string name, object value, bool destructureObjects = false)
		{
			// Disposing the returned object removes the property again. The property appears on
			// events only if the configuration enriches from the log context.
			return LogContext.PushProperty(name, value, destructureObjects);
		}

        public void Information(string message)
        {
            _logger.Information(message);
        }

        public void Dispose()
        {
            // Flushes and closes Serilog's static Log, not the _logger field.
            Serilog.Log.CloseAndFlush();
        }
	}
}
