using System.IO;

namespace AGATHA_Library.DataAccess
{
  /// <summary>
  /// Opens the parts of a batch (suitcase) folder by their names inside it, e.g.
  /// "QC\\Geno-qcResults.txt". A part that is not in the batch folder is looked up in the addendum
  /// folder, when one is given and the part is opened for reading.
  /// </summary>
  public class PackageManager
  {
    private readonly string _packagePath;
    private readonly string _addendumPath;

    public PackageManager(string packagePath, string addendumPath)
    {
      _packagePath = packagePath;
      _addendumPath = addendumPath;
    }

    public Stream GetStreamByName(string fileName, FileMode fileMode = FileMode.Open, FileAccess fileAccess = FileAccess.Read)
    {
      var path = Path.Combine(_packagePath, fileName);
      if (fileAccess == FileAccess.Read && !File.Exists(path) && _addendumPath != null && File.Exists(Path.Combine(_addendumPath, fileName)))
      {
        path = Path.Combine(_addendumPath, fileName);
      }

      return new FileStream(path, fileMode, fileAccess);
    }
  }
}
