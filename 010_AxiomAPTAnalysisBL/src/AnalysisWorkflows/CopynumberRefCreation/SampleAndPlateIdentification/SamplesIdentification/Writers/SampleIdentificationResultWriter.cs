/*
 * Writes the scoring result as a tab-separated table with one column per sample, sorted by name.
 * Three rows give each sample's best match, its distance and the runner-up distance from the Calls
 * arrays. One row per reference follows, with each sample's summed distance to that reference.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Writers
{
  internal static class SampleIdentificationResultWriter
  {
    public const string HAP_MAP_SAMPLE_ID_COLUMN_NAME = "HapMap Sample";
    public const string COLUMN_SEPARATOR = "\t";

    public static void Write(this CalculateScoresResult data, string sampleIdentificationResultFile)
    {
      using (FileStream stream = new FileStream(sampleIdentificationResultFile, FileMode.Create))
      {
        WriteStream(stream, data);
      }
    }

    private static void WriteStream(Stream stream, CalculateScoresResult data)
    {
      // At least one sample is required, because the first one is indexed here.
      var samples = data.Distances.Keys.ToList();
      samples.Sort();
      var sample = samples[0];
      // Reference rows come from the first sorted sample's distances, so every other sample must
      // hold a distance for each of those references, or the lookup below throws
      // KeyNotFoundException.
      var refs = data.Distances[sample].Keys.ToList();
      refs.Sort();

      using (StreamWriter writer = new StreamWriter(stream))
      {
        WriteHeader(writer, samples);

        //Writing the "Best Match"
        var calls = data.Calls;
        // Example: a sample with calls [R1, 1, 2] gets R1, 1 and 2 in these three rows; an N/A
        // sample gets N/A and two empty cells.
        writer.Write("Best Match");
        foreach (var key in samples)
        {
          var callsByKey = calls[key];
          writer.Write("\t" + callsByKey[0]);
        }

        writer.WriteLine();

        //Writing the "Best Match Deviations"
        writer.Write("Best Match Deviations");
        foreach (var key in samples)
        {
          var callsByKey = calls[key];
          writer.Write("\t" + callsByKey[1]);
        }

        writer.WriteLine();

        //Writing the "Next Fewest Deviations"
        writer.Write("Next Fewest Deviations");
        foreach (var key in samples)
        {
          var callsByKey = calls[key];
          writer.Write("\t" + callsByKey[2]);
        }

        writer.WriteLine();

        foreach (var refName in refs)
        {
          writer.Write(refName);
          foreach (var key in samples)
          {
            var distances = data.Distances[key][refName];
            writer.Write("\t" + distances.ToString());
          }

          writer.WriteLine();
        }
      }
    }

    private static void WriteHeader(StreamWriter writer, List<string> samples)
    {
      var headerWrite = GetHeader(samples);
      string line = string.Join(COLUMN_SEPARATOR, headerWrite);
      writer.WriteLine(line);
    }

    private static IEnumerable<string> GetHeader(IEnumerable<string> samples)
    {
      var result = new List<string> { HAP_MAP_SAMPLE_ID_COLUMN_NAME };
      result.AddRange(samples);

      return result;
    }
  }
}
