using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.CommonEventArgs;
using DataAccess.CommonEventArgs.EventHandlers;

namespace DataAccess
{
  public class SNPList
  {
    /// <summary>
    ///   Gets the name of the SNP List
    /// </summary>
    public string Name { get; }

    /// <summary>
    ///   HashSet of the loaded SNP List
    /// </summary>
    public HashSet<string> Values { get; internal set; }
    /// <summary>
    /// Set when the values change and cleared after a save. The manager's cache removal callback
    /// saves a list only while this is true.
    /// </summary>
    internal bool IsDirty { get; set; }
    /// <summary>
    /// Set when the file could not be read; such a list is never saved over that file.
    /// </summary>
    internal bool LoadFailed { get; set; }
    /// <summary>
    ///   Creates a SNP List with the name and values given.
    /// </summary>
    /// <param name="name"></param>
    internal SNPList(string name, HashSet<string> values)
    {
      if (string.IsNullOrEmpty(name))
        throw new Exception("Snplist name cannot be empty.");
      Name = name;
      Values = values;
    }

    /// <summary>
    ///   Loads a SNP List with values read from the given stream.
    /// </summary>
    /// <param name="name"> The logical name for the SNP List </param>
    /// <param name="stream"> </param>
    /// <returns></returns>
    public static SNPList Load(string name, Stream stream)
    {
      try {
        using (stream)
          return new SNPList(name, LoadValues(stream));
      }
      catch {
        return new SNPList(name, new HashSet<string>()) { LoadFailed = true };
      }
      
    }

    public static HashSet<string> LoadValues(Stream stream, ProgressChangedEventHandler procChanged = null)
    {
      using (var fs = new StreamReader(stream))
      {
        // Header lines are skipped first, so the returned line is taken as the column header row.
        var headersLine = Utils.SkipHeaders(fs, out Dictionary<string, string> _);
        var columnHeaders = headersLine.Split('\t');
        var idColumnIndex = -1;

        for (var i = 0; i < columnHeaders.Length; i++)
        {
          // Matching ignores case, so "PROBESET_ID" and "probe set id" are also accepted.
          if (columnHeaders[i].Equals("probeset_id", StringComparison.OrdinalIgnoreCase) ||
              columnHeaders[i].Equals("probeset_id", StringComparison.OrdinalIgnoreCase) ||
              columnHeaders[i].Equals("Probe Set ID", StringComparison.OrdinalIgnoreCase))
          {
            idColumnIndex = i;
            break;
          }
        }

        if (idColumnIndex == -1)
          throw new Exception("An error occurred while reading ProbeSet list:\n" +
                              "The column \"probeset_id\" cannot be found.");

        var values = new HashSet<string>();
        var lineIndex = 0L;

        while (!fs.EndOfStream)
        {
          var line = fs.ReadLine();

          // Blank lines are skipped and do not count toward progress. Rows too short to reach the
          // ID column still count toward progress.
          if (!string.IsNullOrEmpty(line))
          {
            var cells = line.Split('\t');

            if (idColumnIndex < cells.Length)
            {
              var str = cells[idColumnIndex];
              if (!string.IsNullOrEmpty(str))
                values.Add(str);
            }

            // Progress is always 0 here because the total line count is not known while reading.
            procChanged?.Invoke(null, new ProgressEventArgs(0, $"Parsing import file: SNP {++lineIndex}"));
          }
        }

        return values;
      }
    }

    ///  <summary>
    /// Write the given values to the given stream in a SNP List file format
    /// </summary>
    /// <param name="stream"></param>
    public void WriteToStream(Stream stream, IEnumerable<string> values, ProgressChangedEventHandler procChanged = null)
    {
      using (var writer = new StreamWriter(stream))
      {
        writer.WriteLine("probeset_id");
        var index = 0L;
        var vList = values as IList<string> ?? values.ToList();
        var count = vList.Count();

        foreach (var snp in vList)
        {
          writer.WriteLine(snp);
          // Fraction example: the 3rd of 4 values reports 0.75.
          procChanged?.Invoke(null, new ProgressEventArgs((double)++index / count, $"Importing SNP {index} of {count} Total SNPs"));
        }
      }
    }    
  }
}
