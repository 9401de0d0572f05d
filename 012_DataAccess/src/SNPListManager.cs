/*
 * Manages named SNP lists stored as files under the analysis result folder and keeps each loaded
 * list in the process-wide MemoryCache.Default, keyed by its name. GetOrCreateSnpList reads a list
 * on a cache miss. The edit methods change its Values, mark it dirty and cache it again. A dirty
 * list reaches disk straight away through SaveSnpList, when its cache entry expires or is removed,
 * or through SaveAllChanges and Dispose. List names are paths relative to the result folder, such
 * as "snpLists/a.txt", as returned by GetAllSNPListNames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using DataAccess.Services;

namespace DataAccess
{
  /// <inheritdoc />
  public class SNPListManager : IDisposable, ISNPListManager
  {
    private readonly IAnalysisResult _analysisResult;

    /// <summary>
    /// Name and full path of the list most recently passed to GetOrCreateSnpList. The parameterless
    /// SaveSnpList saves whichever list these name, so it depends on that call having run first.
    /// </summary>
    private string SnpListName { get; set; }
    private string SnpListFilePath { get; set; }

    public SNPListManager(IAnalysisResult analysisResult)
    {
      _analysisResult = analysisResult;
    }

    #region public methods

    /// <summary>
    /// Returns relative paths with forward slashes. With a non-empty set, .ps files from the
    /// SNPolisher folder whose file names are in the set come first, followed by the snpLists
    /// files. Without one, only snpLists is scanned. In snpLists, files ending in .txt, .ps or
    /// .tsv, or having no extension, are included.
    /// </summary>
    public List<string> GetAllSNPListNames(ISet<string> snpolisherFiles)
    {
      CheckSnpListFolder(_analysisResult.FilePath);
      var files = snpolisherFiles;

      if (snpolisherFiles != null && snpolisherFiles.Count > 0)
      {
        var snpolisherDir = Path.Combine(_analysisResult.FilePath, "SNPolisher");
        var snpListsDir = Path.Combine(_analysisResult.FilePath, "snpLists");

        var rtn = Directory
          .EnumerateFiles(snpolisherDir, "*.*", SearchOption.TopDirectoryOnly)
          .Where(s => s.EndsWith(".ps", StringComparison.InvariantCultureIgnoreCase) && files.Contains(Path.GetFileName(s)))
          .Select(r => Path.Combine("SNPolisher", Path.GetFileName(r)).Replace('\\', '/')).ToList();

        rtn.AddRange(Directory
          .EnumerateFiles(snpListsDir, "*.*", SearchOption.TopDirectoryOnly)
          .Where(s => s.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".ps", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".tsv", StringComparison.InvariantCultureIgnoreCase) || !Path.HasExtension(s))
          .Select(r => Path.Combine("snpLists", Path.GetFileName(r)).Replace('\\', '/')).ToList());

        return rtn.Distinct().ToList();
      }
      return Directory.EnumerateFiles(Path.Combine(_analysisResult.FilePath, "snpLists"), "*.*", SearchOption.TopDirectoryOnly)
        .Where(s => s.EndsWith(".txt", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".ps", StringComparison.InvariantCultureIgnoreCase) || s.EndsWith(".tsv", StringComparison.InvariantCultureIgnoreCase) || !Path.HasExtension(s))
        .Select(r => Path.Combine("snpLists", Path.GetFileName(r)).Replace('\\','/')).ToList();
    }

    public void AddToSnpList(string snpListName, IEnumerable<string> values)
    {
      // A value already present leaves the HashSet unchanged. The list is cached again, which
      // restarts its sliding expiration, and is then written to disk at once.
      var snpList = GetOrCreateSnpList(snpListName);
      foreach(var val in values)
        snpList.Values.Add(val);

      snpList.IsDirty = true;
      SetCache(snpList);
      SaveSnpList();
    }

    public void RemoveFromSnpList(string snpListName, IEnumerable<string> values)
    {
      // Values not in the list are ignored. Nothing is saved here; the dirty list is written when
      // its cache entry is removed or expires, or by SaveAllChanges or Dispose.
      var snpList = GetOrCreateSnpList(snpListName);
      foreach (var val in values)
        snpList.Values.Remove(val);

      snpList.IsDirty = true;
      SetCache(snpList);
    }

    public void CreateOrUpdateSnpList(string snpListName, HashSet<string> values)
    {
      var snpList = GetOrCreateSnpList(snpListName);
      // The caller's set is stored by reference, so later changes the caller makes to it also
      // change the cached list.
      snpList.Values = values;

      snpList.IsDirty = true;
      SetCache(snpList);
      SaveSnpList();
    }

    public void ExportSnpList(string fileName, string snpListName, CommonEventArgs.EventHandlers.ProgressChangedEventHandler procChanged = null)
    {
      // Copies the stored list file line by line and unchanged into fileName, which File.Create
      // overwrites. Progress reports a running line count with a fraction of 0, since no total is
      // counted.
      using (var targetStream = new StreamWriter(File.Create(fileName)))
      {
        using (var snpListStream = new StreamReader(File.OpenRead(Path.Combine(_analysisResult.FilePath, snpListName))))
        {
          var lineIndex = 0L;
          while (!snpListStream.EndOfStream)
          {
            targetStream.WriteLine(snpListStream.ReadLine());
            procChanged?.Invoke(null, new CommonEventArgs.ProgressEventArgs(0, $"Exporting SNP {++lineIndex}"));
          }
        }
      }
    }
    
    public void RemoveSnpListName(string snpListName)
    {
      // Removing the cache entry first runs OnSnpListUnloaded, which may write a dirty list,
      // before the file is deleted. A locked file is left in place.
      MemoryCache.Default.Remove(snpListName);

      CheckSnpListFolder(_analysisResult.FilePath);
      var snpListFilePath = Path.Combine(_analysisResult.FilePath, snpListName);

      if (File.Exists(snpListFilePath) && !Utils.IsFileLocked(snpListFilePath))
      {
        File.Delete(snpListFilePath);
      }
    }
    #endregion

    #region private methods

    private void SetCache(SNPList snpList)
    {
      // An entry expires after five minutes without access. On any removal, OnSnpListUnloaded
      // saves the list if it is still dirty.
      MemoryCache.Default.Set(snpList.Name, snpList,
        new CacheItemPolicy()
        {
          RemovedCallback = OnSnpListUnloaded,
          SlidingExpiration = TimeSpan.FromMinutes(5)
        });
    }

    public SNPList GetOrCreateSnpList(string snpListName)
    {
      // The name and path are recorded even when the list comes from the cache. A missing file
      // gives a new empty list that exists only in memory until it is saved.
      SnpListName = snpListName;
      SnpListFilePath = Path.Combine(_analysisResult.FilePath, SnpListName);
      CheckSnpListFolder(_analysisResult.FilePath);

      // First check cache.
      if (MemoryCache.Default.Get(snpListName) is SNPList snpList)
        return snpList;

      // A file that fails to load yields an empty list, which is never saved over that file.
      snpList = File.Exists(SnpListFilePath)
                  ? SNPList.Load(SnpListName, File.OpenRead(SnpListFilePath))
                  : new SNPList(snpListName, new HashSet<string>());

      SetCache(snpList);

      return snpList;
    }

    /// <inheritdoc />
    public bool SnpListExists(string name)
    {
      CheckSnpListFolder(_analysisResult.FilePath);
      return File.Exists(Path.Combine(_analysisResult.FilePath, name));
    }

    private void OnSnpListUnloaded(CacheEntryRemovedArguments arg)
    {
      // The removed entry is no longer in the cache, so the list is saved from the removal
      // arguments.
      var snpList = arg.CacheItem.Value as SNPList;

      if (snpList != null && snpList.IsDirty)
        SaveSnpList(snpList);
    }

    private void SaveSnpList(SNPList snpList)
    {
      // A list whose file could not be read is never written, so that file keeps its content.
      if (snpList.LoadFailed)
        return;
      CheckSnpListFolder(_analysisResult.FilePath);

      // FileMode.Create truncates an existing file. IsDirty is cleared only after WriteToStream
      // returns without throwing.
      using (var fileStream = File.Open(Path.Combine(_analysisResult.FilePath, snpList.Name), FileMode.Create))
      {
        snpList.WriteToStream(fileStream, snpList.Values);
        snpList.IsDirty = false;
      }
    }

    private void SaveSnpList()
    {
      CheckSnpListFolder(_analysisResult.FilePath);

      var snpList = MemoryCache.Default.Get(SnpListName) as SNPList;

      if (snpList == null)
        return;

      SaveSnpList(snpList);
    }

    public static void CheckSnpListFolder(String folder)
    {
      if (!Directory.Exists(Path.Combine(folder, "snpLists")))
      {
        Directory.CreateDirectory(Path.Combine(folder, "snpLists"));
      }
    }

    #endregion

    /// <summary>
    /// Saves only lists still in the cache. Each dirty list is written to its own file.
    /// </summary>
    public void SaveAllChanges()
    {
      // Names come from the snpLists folder only, so cached SNPolisher entries are not visited.
      var allListNames = GetAllSNPListNames(null);
      foreach (var name in allListNames)
      {
        var snpList = MemoryCache.Default.Get(name) as SNPList;

        if (snpList != null && snpList.IsDirty)
          SaveSnpList(snpList);
      }
    }

    /// <summary>
    /// Dirty lists are saved first, then each entry is removed from the cache.
    /// </summary>
    public void Dispose()
    {
      // Saving first clears IsDirty, so the removals below do not write the same lists again
      // through OnSnpListUnloaded.
      SaveAllChanges();
      var allListNames = GetAllSNPListNames(null);
      foreach (var name in allListNames)
      {
        MemoryCache.Default.Remove(name);
      }
    }
  }
}
