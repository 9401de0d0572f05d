/*
 * Holds signature SNP genotype calls keyed by sample, with each array indexed by its probeset's
 * position in the sorted Probesets list. The constructor turns probeset-major input into this
 * sample-major layout. Get and Set translate a probeset name into that position and throw the
 * workflow exception when the name is unknown.
 */
using AGATHA_Resources.Helpers;

using System.Collections.Generic;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Readers
{
  internal class SignatureSnpCallsData
  {
    public IDictionary<string, int[]> Calls { get; private set; }
    public readonly IReadOnlyList<string> Probesets;

    /// <summary>
    /// Transposes the input. With probesets {B:[1,2], A:[0,1]} and samples [s1,s2], the sorted
    /// order is [A,B], giving s1=[0,1] and s2=[1,2]. Every input array needs at least samples.Count
    /// entries, and a repeated sample name throws from Dictionary.Add.
    /// </summary>
    public SignatureSnpCallsData(Dictionary<string, int[]> dataByProbeset, List<string> samples)
    {
      Calls = new Dictionary<string, int[]>();

      var probesets = dataByProbeset.Keys.ToList();
      probesets.Sort();
      for (int cellLineIndex = 0; cellLineIndex < samples.Count; cellLineIndex++)
      {
        int[] values = new int[probesets.Count];
        for (int i = 0; i < probesets.Count; i++)
        {
          string probeset = probesets[i];
          values[i] = dataByProbeset[probeset][cellLineIndex];
        }

        Calls.Add(samples[cellLineIndex], values);
      }

      Probesets = probesets;
    }

    public bool Exists(string probeset, string sample)
    {
      if (Probesets.IndexOf(probeset) == -1)
      {
        return false;
      }

      return Calls.ContainsKey(sample);
    }

    public int Get(string probeset, string sample)
    {
      int index = Probesets.IndexOf(probeset);
      if (index == -1)
      {
        throw new CNRefCreationWorkflowException("Signature Snp Calls: doesn't contains probeset: " + probeset);
      }

      return Calls[sample][index];
    }

    public void Set(string probeset, string sample, int value)
    {
      int index = Probesets.IndexOf(probeset);

      if (index == -1)
      {
        throw new CNRefCreationWorkflowException("Signature Snp Calls: doesn't contains probeset: " + probeset);
      }

      if (!Calls.ContainsKey(sample))
      {
        throw new CNRefCreationWorkflowException("Signature Snp Calls: doesn't contains sample: " + sample);
      }

      Calls[sample][index] = value;
    }
  }
}
