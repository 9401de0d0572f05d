/*
 * Checks that TaskHelper.RunAsync hands the callback either the function's result or its
 * exception, both for the overload with an input value and for the overload that takes an action
 * and an error-only callback.
 */
using System;
using System.IO;
using System.Threading;
using AGATHA_Resources.Helpers;
using Xunit;

namespace AGATHA.Tests.AGATHAResources
{
    public class TaskHelperTests
    {
        [Fact]
        public void RunAsyncHandsResultOrExceptionToCallback()
        {
            string result = null;
            // Starts as a non-null value so that the Assert.Null below proves the callback
            // actually ran and passed a null exception.
            Exception error = new Exception("not called");
            using (var done = new ManualResetEventSlim())
            {
                TaskHelper.RunAsync<string, string>(s => s.ToUpperInvariant(), "batch", (r, ex) => { result = r; error = ex; done.Set(); }, true);
                // The event is set only inside the callback, and the ten-second limit keeps the
                // test from hanging if the callback is never called.
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            Assert.Equal("BATCH", result);
            Assert.Null(error);

            using (var done = new ManualResetEventSlim())
            {
                TaskHelper.RunAsync<string, string>(s => throw new InvalidOperationException(s), "failed", (r, ex) => { result = r; error = ex; done.Set(); }, true);
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            // `result` still held "BATCH" from the first run, so null here shows the callback
            // received a null result along with the exception.
            Assert.Null(result);
            Assert.Equal("failed", Assert.IsType<InvalidOperationException>(error).Message);

            using (var done = new ManualResetEventSlim())
            {
                TaskHelper.RunAsync(() => throw new IOException("disk"), ex => { error = ex; done.Set(); });
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            }
            Assert.IsType<IOException>(error);
        }
    }
}
