/*
 * Locks a batch folder. LockForAnalysis and IsLockedForAnalysis share a file named "lock" in that
 * folder: the first holds it open exclusively, and the second checks whether anyone still holds
 * it. LockBatch and IsBatchLocked set a zero handle and return fixed values, and IsLockedByMe
 * relies on IsBatchLocked.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AGATHA_Library
{
    internal static class BatchAccessControl
    {
        public static bool LockBatch(string folder, out IntPtr handle)
        {
            try
            {
                handle = IntPtr.Zero;
                return true;
            }
            catch (Exception)
            {
                handle = IntPtr.Zero;
                return false;
            }
        }

        public static Stream LockForAnalysis(string folder)
        {
            var lockFilePath = Path.Combine(folder, "lock");
            // FileShare.None makes every other open of the file fail while this stream lives, and
            // DeleteOnClose removes the file when the caller disposes the stream, so the returned
            // stream is the lock.
            return new FileStream(lockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, bufferSize: 16,
                FileOptions.DeleteOnClose);
        }

        /// <summary>
        /// Whether the lock file of LockForAnalysis is held open: it exists and cannot be opened
        /// exclusively. A lock file that nobody holds any more does not count.
        /// </summary>
        public static bool IsLockedForAnalysis(string folder)
        {
            var lockFilePath = Path.Combine(folder, "lock");
            if (!File.Exists(lockFilePath)) return false;
            try
            {
                using (new FileStream(lockFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                // The file was removed between the existence check and the open, so nobody holds
                // it.
                return false;
            }
            catch (IOException)
            {
                // A sharing violation means another handle, such as a LockForAnalysis stream, is
                // still open.
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        public static bool IsBatchLocked(string folder, out IntPtr handle)
        {
            try
            {
                handle = IntPtr.Zero;
                return false;
            }
            catch (Exception)
            {
                handle = IntPtr.Zero;
                return false;
            }
        }

        public static bool IsLockedByMe(string folder)
        {
            var handle = IntPtr.Zero;
            return IsBatchLocked(folder, out handle) && Process.GetCurrentProcess().MainWindowHandle == handle;
        }
    }
}
