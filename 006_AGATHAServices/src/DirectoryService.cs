/*
 * Each member hands its call straight to System.IO.Directory or the current AppDomain and adds no
 * checks, so file-system exceptions reach the caller unchanged.
 */
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.IO;

namespace AGATHA_Services
{
    /// <summary>
    /// Directory operations on the real file system.
    /// </summary>
    public class DirectoryService : IDirectoryService
    {
        /// <summary>
        /// Gets the folder of the running program, where its executables sit.
        /// </summary>
        public string BaseDirectory
        {
            // Taken from the application domain rather than the working directory, so it stays the
            // same when the current directory changes.
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public string[] GetFiles(string path)
        {
            // Returns the paths of files directly in the folder, not in its subfolders.
            return Directory.GetFiles(path);
        }

        public string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(path, searchPattern);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        public IEnumerable<string> EnumerateFiles(string path)
        {
            // Unlike GetFiles, the paths are yielded one at a time as the caller walks them, so no
            // array of the whole folder is built first.
            return Directory.EnumerateFiles(path);
        }

        public string[] GetDirectories(string path, string searchPattern)
        {
            return Directory.GetDirectories(path, searchPattern);
        }
    }
}
