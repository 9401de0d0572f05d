/*
 * Base for table readers that open named streams from a package file, whose path is shared
 * process-wide through SuitcaseFilePath.
 */
using System.IO;
using AGATHA_Library.DataAccess;

namespace DataAccess
{
  public abstract class TableReader
  {
    private AGATHA_Library.DataAccess.PackageManager _packageManager = null;

    public static string SuitcaseFilePath;

    /// <summary>
    /// The package manager is created on first use and then reused, so changing SuitcaseFilePath
    /// later does not affect an instance that already has one.
    /// </summary>
    public Stream GetStreamByName(string fileName, FileMode fileMode = FileMode.Open, FileAccess fileAccess = FileAccess.Read)
    {
      Ensure.NotNull(SuitcaseFilePath, "SuitcaseFilePath");
      
      if (_packageManager == null)
      {
        _packageManager = new AGATHA_Library.DataAccess.PackageManager(SuitcaseFilePath, null);
      }

      return _packageManager.GetStreamByName(fileName, fileMode, fileAccess);
    }
  }
}
