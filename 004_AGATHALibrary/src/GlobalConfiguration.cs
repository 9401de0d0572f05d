using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Microsoft.Win32;

namespace AGATHA_Library
{
    public static class GlobalConfiguration
    {
        /// <summary>
        /// Has a trailing separator so callers can append file names directly.
        /// </summary>
        public static readonly string BasePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
            "AxiomAnalysisSuite" + Path.DirectorySeparatorChar);

        public static string GetOrCreateDirectory(string folderName)
        {
            // CreateDirectory is a no-op when the folder already exists, so the Exists check only
            // saves a call.
            var dir = Path.Combine(BasePath, folderName + Path.DirectorySeparatorChar);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return dir;
        }

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The current process is excluded by Id, so a single running instance returns false.
        /// </summary>
        public static bool AreThereOtherProcessesRunning
        {
            get
            {
                var currentProcess = Process.GetCurrentProcess();
                foreach (var p in Process.GetProcesses())
                {
                    if (p.ProcessName.Equals("AxiomAnalysisSuite", StringComparison.OrdinalIgnoreCase) ||
                        p.ProcessName.Equals("AxiomAnalysisSuiteViewer", StringComparison.OrdinalIgnoreCase))
                    {
                        if (p.Id != currentProcess.Id) return true;
                    }
                }
                return false;
            }
        }

        public static void BringToFront(IntPtr handle)
        {
            if (handle == IntPtr.Zero) return;

            // A value of 1 shows the window normally, restoring it if it is minimised, before it
            // is brought to the foreground.
            ShowWindow(handle, 1);
            SetForegroundWindow(handle);
        }

        public static bool BatchInfoExists(string batchFolder)
        {
            // The subfolder path is joined with a hard-coded backslash, so it matches the Windows
            // separator only.
            return File.Exists(Path.Combine(batchFolder, "AxiomAnalysisSuiteData\\batch_info.xml"));
        }

        public static bool LockBatch(string folder, out IntPtr handle)
        {
            return BatchAccessControl.LockBatch(folder, out handle);
        }


        public static Stream LockForAnalysis(string folder)
        {
            return BatchAccessControl.LockForAnalysis(folder);
        }

        /// <summary>
        /// Returns whether a exclusive access can be obtained to file in batch folder by another process.
        /// Note that the process who is checking the batch find its own lock as available.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static bool IsFileLocked(string folder, out IntPtr handle)
        {
            return BatchAccessControl.IsBatchLocked(folder, out handle);
        }

        /// <summary>
        /// Returns whether a batch is locked by the current process or not.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static bool IsMyLock(string folder)
        {
            return BatchAccessControl.IsLockedByMe(folder);
        }

        /// <summary>
        /// Checks whether the folder is actually available to be accessed by current user.
        /// Also checks whether if the associated drive (network drive, external drive) is currently connected.
        /// 
        /// If the folder does not exist, attempt to create one.
        /// 
        /// Note that this method returns true even when there's some thirdparty exclusion is in place
        /// as long as it is accessible by current user.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static bool CanAccessFolder(string folder)
        {
            // Tracks whether this probe created the folder, so the finally block removes only what
            // it created.
            var createFolder = false;
            try
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                    createFolder = true;
                }
                // The result is unused. The call exists only to throw when the folder cannot be
                // reached or its ACL cannot be read.
                var ac = new DirectoryInfo(folder).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (createFolder)
                {
                    // This runs after the return value has been chosen. If the delete throws, that
                    // exception replaces the result.
                    Directory.Delete(folder);
                }
            }
        }

        /// <summary>
        /// This is a more complete check for folder accessibility that a user might need to perform
        /// in advance of doing anything with the folder. It creates a random file name to avoid file names conflict,
        /// and also cleans up the file it created when test is completed.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool CheckFolderWrite(string folder, out string msg)
        {
            msg = null;
            if (!Directory.Exists(folder))
            {
                msg = "does not exist";
                return false;
            }

            // A random name avoids clobbering an existing file. It is deleted in finally whether
            // or not creation succeeded.
            var tmpFileName = Path.Combine(folder, Path.GetRandomFileName());
            try
            {
                using (File.Create(tmpFileName))
                {
                }

                return true;
            }
            catch (Exception)
            {
                msg = "does not have necessary write access";
                return false;
            }
            finally
            {
                if (File.Exists(tmpFileName))
                {
                    File.Delete(tmpFileName);
                }
            }
        }

        public static bool CheckFolderRead(string folder, out string msg)
        {
            msg = null;
            if (!Directory.Exists(folder))
            {
                msg = "does not exist";
                return false;
            }

            try
            {
                // Enumeration is lazy, so this may not touch the directory contents. Only errors
                // raised by the call itself are reported as no access.
                Directory.EnumerateFileSystemEntries(folder);
                return true;
            }
            catch (Exception)
            {
                msg = "does not have necessary read access";
                return false;
            }
        }

        public static bool CheckFile(string file, out string msg)
        {
            msg = null;
            if (!File.Exists(file))
            {
                msg = "does not exist";
                return false;
            }

            // Any path starting with a backslash is treated as a network or UNC path. Such files
            // are probed by opening them for read rather than by reading their ACL.
            if (file.StartsWith(@"\"))
            {
                // it could be a network drive so checking access control would throw an exception 'Queue is empty'.
                // check it only as a file for now and use the info later when writing to it.
                try
                {
                    File.OpenRead(file).Close();
                    return true;
                }
                catch (Exception)
                {
                    msg = "access is not available";
                    return false;
                }
            }
            else
            {
                if (CanAccessFile(file)) return true;

                msg = "access is not available";
                return false;
            }
        }

        /// <summary>
        /// Checks whether the file is actually available to be accessed by current user.
        /// 
        /// Note that this method returns true even when there's some thirdparty exclusion is in place
        /// as long as it is accessible by current user.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool CanAccessFile(string file)
        {
            // False for a missing file, and for any error raised while reading the ACL.
            try
            {
                if (!File.Exists(file)) return false;

                var ac = new FileInfo(file).GetAccessControl();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
