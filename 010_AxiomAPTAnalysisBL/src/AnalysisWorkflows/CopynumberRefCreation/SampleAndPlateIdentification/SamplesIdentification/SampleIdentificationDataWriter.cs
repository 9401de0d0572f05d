/*
 * Writes signature SNP calls as a tab-separated table whose header is probeset_id followed by the
 * sample names, then one row per probeset. Samples and probesets are both sorted before writing,
 * so the output order does not depend on dictionary order. Each cell is read through Get, so calls
 * reset to -1 appear as -1.
 */
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Readers;

using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
  internal static class SampleIdentificationDataWriter
  {
    private const string PROBESET_ID_COLUMN_NAME = "probeset_id";
    private const string COLUMN_SEPARATOR = "\t";

    /// <summary>
    /// Creates the file or overwrites an existing one; disposing the writer in WriteStream also
    /// closes this stream.
    /// </summary>
    public static void Write(this SignatureSnpCallsData data, string sampleIdentificationFile)
    {
      using (FileStream stream = new FileStream(sampleIdentificationFile, FileMode.Create))
      {
        WriteStream(stream, data);
      }
    }

    private static void WriteStream(Stream stream, SignatureSnpCallsData data)
    {
      var samples = data.Calls.Keys.ToList();
      samples.Sort();
      var probesets = data.Probesets.ToList();
      probesets.Sort();
      using (StreamWriter writer = new StreamWriter(stream))
      {
        WriteHeader(writer, samples);

        foreach (var probeset in probesets)
        {
          writer.Write(probeset);
          foreach (var sample in samples)
          {
            // Example row for three samples: P1, then 0, 2 and -1, each preceded by a tab.
            writer.Write(COLUMN_SEPARATOR + data.Get(probeset, sample));
          }

          writer.WriteLine();
        }
      }
    }

    private static void WriteHeader(StreamWriter target, IEnumerable<string> samplesList)
    {
      var row = GetHeader(samplesList);
      var writeLine = string.Join(COLUMN_SEPARATOR, row);
      target.WriteLine(writeLine);
    }

    private static IEnumerable<string> GetHeader(IEnumerable<string> samplesList)
    {
      var result = new List<string> { PROBESET_ID_COLUMN_NAME };
      result.AddRange(samplesList);

      return result;
    }
  }
}
