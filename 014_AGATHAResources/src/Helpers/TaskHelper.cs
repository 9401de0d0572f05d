using System;
using System.Threading;
using System.Threading.Tasks;

namespace AGATHA_Resources.Helpers
{
    /// <summary>
    /// Runs work on the thread pool and then hands the outcome to a callback. The callback gets
    /// the exception the work threw, or null when it finished.
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// The callback runs on the synchronization context of the caller (the UI thread when
        /// called from there), or on the thread pool when the caller has none.
        /// </summary>
        public static void RunAsync(Action work, Action<Exception> completed)
        {
            var scheduler = GetCallerScheduler();
            Task.Run(work).ContinueWith(task =>
            {
                completed?.Invoke(task.IsFaulted ? task.Exception.InnerException : null);
            }, scheduler);
        }

        /// <summary>
        /// work gets input; the callback gets its result (default when it threw) and the exception.
        /// With completeOnCallerContext the callback runs on the synchronization context of the
        /// caller, as in RunAsync(Action, Action&lt;Exception&gt;); otherwise on the thread pool.
        /// </summary>
        public static void RunAsync<TIn, TOut>(Func<TIn, TOut> work, TIn input, Action<TOut, Exception> completed, bool completeOnCallerContext)
        {
            var scheduler = completeOnCallerContext ? GetCallerScheduler() : TaskScheduler.Default;
            Task.Run(() => work(input)).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    completed?.Invoke(default(TOut), task.Exception.InnerException);
                }
                else
                {
                    completed?.Invoke(task.Result, null);
                }
            }, scheduler);
        }

        private static TaskScheduler GetCallerScheduler()
        {
            return SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;
        }
    }
}
