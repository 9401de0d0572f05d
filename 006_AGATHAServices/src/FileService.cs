/*
 * Hands each file call straight to System.IO.File or StreamWriter and adds no checks; the caller
 * owns every returned stream or writer and must dispose it.
 */
using DataAccess.Services;
using System.IO;

namespace AGATHA_Services
{
    /// <summary>
    /// File operations on the real file system.
    /// </summary>
    public class FileService : IFileService
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        public void Copy(string sourceFileName, string destFileName)
        {
            // Without overwrite, an existing destination makes File.Copy throw IOException.
            File.Copy(sourceFileName, destFileName);
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Stream Open(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return File.Open(path, mode, access, share);
        }

        public StreamWriter GetStreamWriter(string path)
        {
            // A StreamWriter built from a path creates or overwrites the file and writes UTF-8.
            return new StreamWriter(path);
        }
    }
}
