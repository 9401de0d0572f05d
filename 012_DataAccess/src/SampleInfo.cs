/*
 * Holds metadata for one sample: its file path, plate barcode, well position, file identifier and
 * array ID. It also moves lists of samples to and from streams. ReadFrom resolves a table reader
 * through Bootstrapper, text by default or binary on request, and maps known column names to
 * properties. SaveTo writes a tab-separated text table, and SaveToBinary writes a count, the
 * column names and a fixed-order record for each sample. Each writer disposes the stream it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AGATHA_Library.DataAccess.Binary;
using DataAccess.Interfaces;

namespace DataAccess
{
  public class SampleInfo
  {
    /// <summary>
    /// For example, FilePath "run1/s1.txt" gives "s1.txt".
    /// </summary>
    public String FileName
    {
      get { return Path.GetFileName(FilePath); }
    }

    public string FilePath
    {
      get;
      private set;
    }
    public string PlateBarcode
    {
      get;
      private set;
    }
    public string WellPosition
    {
      get;
      private set;
    }

    public string FileIdentifier { get; private set; }

    public string ArrayID { get; private set; }

    public SampleInfo(string filePath, string barcode, string wellPosition, string fileIdentifier, string arrayID)
    {
      FilePath = filePath;
      PlateBarcode = barcode;
      WellPosition = wellPosition;
      FileIdentifier = fileIdentifier;
      ArrayID = arrayID;
    }

    public static List<SampleInfo> ReadFrom(Stream sourceStream)
    {
      return ReadFrom(sourceStream, false);
    }

    public static List<SampleInfo> ReadFrom(Stream sourceStream, bool binary)
    {
      var rtn = new List<SampleInfo>();
      using (var reader = CreateTableReader(sourceStream, binary))
      {
        // Column names are matched exactly and case-sensitively. A missing column gives null, and
        // the constructor call below then uses a fallback.
        var plateBarcodeColumn = reader.Columns.FirstOrDefault(c=> c.Name.Equals("zensaro-plate-barcode"));
        var wellPositionColumn = reader.Columns.FirstOrDefault(c=> c.Name.Equals("zensaro-plate-peg-wellposition"));
        var filePathColumn = reader.Columns.FirstOrDefault(c=> c.Name.Equals("cel_filepath"));
        var fileIdentifierColumn = reader.Columns.FirstOrDefault(c=> c.Name.Equals("cel_file_identifier"));
        var arrayIDColumn = reader.Columns.FirstOrDefault(c=> c.Name.Equals("zensaro-array-id"));

        while (reader.MoveNext())
        {
          var columnValues = reader.Current.ColumnValues;
          
          // Without a file path column, the row ID becomes the path. Any other missing column
          // becomes an empty string. A cell that is not a string becomes null through the as cast.
          var item = new SampleInfo(
            filePathColumn == null ? reader.Current.ID : columnValues[filePathColumn.ColumnIndex] as string,
            plateBarcodeColumn == null ? String.Empty : columnValues[plateBarcodeColumn.ColumnIndex] as string,
            wellPositionColumn == null ? String.Empty : columnValues[wellPositionColumn.ColumnIndex] as string,
            fileIdentifierColumn == null ? String.Empty : columnValues[fileIdentifierColumn.ColumnIndex] as string,
            arrayIDColumn == null ? String.Empty : columnValues[arrayIDColumn.ColumnIndex] as string);

          rtn.Add(item);
        }
      }
      return rtn;
    }

    public static void SaveTo(Stream destinationStream, List<SampleInfo> samples)
    {
      using (var writer = new StreamWriter(destinationStream))
      {
        // The six header columns follow the same order as each row. The first column holds only
        // the file name derived from FilePath.
        writer.WriteLine(String.Join("\t", "cel_files", "zensaro-plate-barcode", "zensaro-plate-peg-wellposition", "cel_filepath", "cel_file_identifier", "zensaro-array-id"));
        foreach (var sample in samples)
          writer.WriteLine(String.Join("\t", sample.FileName, sample.PlateBarcode, sample.WellPosition, sample.FilePath, sample.FileIdentifier, sample.ArrayID));
      }
    }

    public static void SaveToBinary(Stream destinationStream, List<SampleInfo> samples)
    {
      using (var writer = new BinaryWriter(destinationStream))
      {
        // Layout: the sample count as a 4-byte int, then the ID column name, then every name in
        // SampleInfoBinaryTableReader.AllColumns, then one record per sample.
        writer.Write(samples.Count);
        writer.Write(SampleInfoBinaryTableReader.IdColumn.Name);
        foreach (var column in SampleInfoBinaryTableReader.AllColumns)
        {
          writer.Write(column.Name);
        }
        foreach (var sample in samples)
        {
          WriteSample(sample, writer);
        }
      }
    }

    /// <summary>
    /// Writes six length-prefixed strings in this fixed order, which a reader must follow to read
    /// them back. A null property makes BinaryWriter.Write throw.
    /// </summary>
    private static void WriteSample(SampleInfo sample, BinaryWriter destinationWriter)
    {
      destinationWriter.Write(sample.FileName);
      destinationWriter.Write(sample.PlateBarcode);
      destinationWriter.Write(sample.WellPosition);
      destinationWriter.Write(sample.FilePath);
      destinationWriter.Write(sample.FileIdentifier);
      destinationWriter.Write(sample.ArrayID);
    }

    /// <summary>
    /// Either branch initializes the resolved reader on the given stream before returning it.
    /// </summary>
    private static ITableReader CreateTableReader(Stream sourceStream, bool binary)
    {
      if (binary) {
        var reader = Bootstrapper.Resolve<ISampleInfoBinaryTableReader>();
        reader.Initialize(sourceStream);
        return reader;
      }
      else
      {
        var reader = Bootstrapper.Resolve<ICelFilesTextTableReader>();
        reader.Initialize(sourceStream);
        return reader;
      }
    }
  }
}
