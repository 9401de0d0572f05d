/*
 * Asks the Windows Restart Manager which processes have a file, or any file under a folder, open.
 * GetFiles expands the path, GetLockingProcessIds runs one Restart Manager session over those
 * files, and IsFileLocked drops the calling process and looks for a main window to report. The
 * native structs and imports mirror the Restart Manager API, so their field order and string sizes
 * must stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FileLockInfo
{
    /// <summary>
    /// Finds the processes that hold a file, or any file in a folder, open, through the Windows
    /// Restart Manager.
    /// </summary>
    public static class Win32Processes
    {
        /// <summary>
        /// The Win32 code for a buffer that is too small, which RmGetList returns while the process
        /// list does not fit.
        /// </summary>
        private const int ERROR_MORE_DATA = 234;
        /// <summary>
        /// Name lengths without the terminating null; the struct adds one for it.
        /// </summary>
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        /// <summary>
        /// True when another process holds the file, or a file in the folder, open. handle is then
        /// set to the main window of the first such process that has one, and stays IntPtr.Zero
        /// when none has. The calling process does not count. Off Windows, where the Restart
        /// Manager does not exist, no process can be named and the answer is false.
        /// </summary>
        public static bool IsFileLocked(string path, ref IntPtr handle)
        {
            // Checked first so that the rstrtmgr.dll calls are never reached elsewhere.
            if (!OperatingSystem.IsWindows()) return false;

            var files = GetFiles(path);
            // A path that is neither an existing file nor a folder, or an empty folder, counts as
            // not locked.
            if (files.Length == 0) return false;

            var currentProcessId = Environment.ProcessId;
            // Restart Manager errors are thrown from this call and not caught in this method, so
            // callers see them.
            var processIds = GetLockingProcessIds(files).Where(id => id != currentProcessId).ToList();
            if (processIds.Count == 0) return false;

            foreach (var id in processIds)
            {
                try
                {
                    using (var process = Process.GetProcessById(id))
                    {
                        if (process.MainWindowHandle != IntPtr.Zero)
                        {
                            handle = process.MainWindowHandle;
                            // Only the first process with a window is reported; when none has one,
                            // handle keeps the value the caller passed.
                            break;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // The process has ended since the list was taken.
                }
            }
            // The file counts as locked even when no holder has a window.
            return true;
        }

        private static string[] GetFiles(string path)
        {
            if (File.Exists(path)) return new[] { path };
            // Subfolders are searched too, so every file under the folder is registered.
            if (Directory.Exists(path)) return Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            return new string[0];
        }

        private static List<int> GetLockingProcessIds(string[] files)
        {
            var result = new List<int>();
            // A fresh GUID gives each session its own key.
            var key = Guid.NewGuid().ToString();
            int error = RmStartSession(out uint session, 0, key);
            if (error != 0) throw new InvalidOperationException("Could not start a Restart Manager session (error " + error + ").");

            try
            {
                error = RmRegisterResources(session, (uint)files.Length, files, 0, null, 0, null);
                if (error != 0) throw new InvalidOperationException("Could not register the files with the Restart Manager (error " + error + ").");

                uint needed = 0;
                uint count = 0;
                uint rebootReasons = 0;
                RM_PROCESS_INFO[] infos = null;
                do
                {
                    // The first pass asks with a count of zero and no array to learn the size. For
                    // example, needed comes back as 3 with ERROR_MORE_DATA, and the second pass
                    // sends an array of 3. The loop repeats if more processes appeared in between.
                    count = needed;
                    infos = count == 0 ? null : new RM_PROCESS_INFO[count];
                    error = RmGetList(session, out needed, ref count, infos, ref rebootReasons);
                }
                while (error == ERROR_MORE_DATA);

                if (error != 0) throw new InvalidOperationException("Could not list the processes holding the files (error " + error + ").");

                // After a successful call, count holds the number of entries filled, which may be
                // lower than the array's length.
                for (int i = 0; i < count; i++)
                {
                    result.Add(infos[i].Process.dwProcessId);
                }
            }
            finally
            {
                // Ends the session even when registration or listing threw.
                RmEndSession(session);
            }
            return result;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;

            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;

            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);
    }
}
