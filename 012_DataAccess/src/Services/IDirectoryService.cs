using System.Collections.Generic;
using System.IO;

namespace DataAccess.Services
{
    /// <summary>
    /// Directory operations, kept behind an interface so views and services can be given another
    /// file system.
    /// </summary>
    public interface IDirectoryService
    {
        /// <summary>
        /// Gets the folder of the running program, where its executables sit.
        /// </summary>
        string BaseDirectory => System.AppDomain.CurrentDomain.BaseDirectory;

        bool Exists(string path);

        void CreateDirectory(string path);

        string[] GetFiles(string path);

        string[] GetFiles(string path, string searchPattern);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        IEnumerable<string> EnumerateFiles(string path);

        string[] GetDirectories(string path, string searchPattern);
    }
}
