using System.IO;

namespace DataAccess.Services
{
    /// <summary>
    /// File operations, kept behind an interface so views and services can be given another
    /// file system.
    /// </summary>
    public interface IFileService
    {
        bool Exists(string path);

        void Delete(string path);

        void Copy(string sourceFileName, string destFileName);

        void Copy(string sourceFileName, string destFileName, bool overwrite);

        Stream OpenRead(string path);

        Stream Open(string path, FileMode mode, FileAccess access, FileShare share);

        StreamWriter GetStreamWriter(string path);
    }
}
