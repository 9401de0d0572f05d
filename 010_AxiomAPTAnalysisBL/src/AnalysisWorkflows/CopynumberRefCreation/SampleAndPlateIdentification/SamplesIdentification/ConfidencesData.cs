/*
 * Keeps one confidence array per probeset, where position i belongs to the i-th entry of Samples,
 * so every array must have that list's length and order. A reader fills it through Add. Get and
 * Set first find the sample's position and throw the workflow exception for an unknown sample,
 * while Exists answers false instead.
 */
using AGATHA_Resources.Helpers;

using System.Collections.Generic;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
  sealed class ConfidencesData
  {
    public IDictionary<string, float[]> Confidences { get; private set; }
    public readonly IReadOnlyList<string> Samples;

    public ConfidencesData(List<string> samples)
    {
      Samples = samples;
      Confidences = new Dictionary<string, float[]>();
    }

    public bool Exists(string probeset, string sample)
    {
      if (Samples.IndexOf(sample) == -1)
      {
        return false;
      }

      return Confidences.ContainsKey(probeset);
    }
    internal void Add(string probeset, float[] values)
    {
      Confidences.Add(probeset, values);
    }

    /// <summary>
    /// The probeset is not checked here, so an unknown one surfaces as the dictionary's
    /// KeyNotFoundException.
    /// </summary>
    public float Get(string probeset, string sample)
    {
      int index = Samples.IndexOf(sample);
      if (index == -1)
      {
        throw new CNRefCreationWorkflowException("Signature Snp Calls: doesn't contains sample: " + sample);
      }

      return Confidences[probeset][index];
    }

    public void Set(string probeset, string sample, float value)
    {
      int index = Samples.IndexOf(sample);

      if (index == -1)
      {
        throw new CNRefCreationWorkflowException("Signature Snp Calls: doesn't contains sample: " + sample);
      }

      if (!Confidences.ContainsKey(probeset))
      {
        throw new CNRefCreationWorkflowException("Signature Snp Calls: doesn't contains probeset: " + probeset);
      }

      Confidences[probeset][index] = value;
    }

  }
}
