/*
 * Matches each sample's signature SNP calls against reference genotypes. IdentifySampleByCalls
 * sets to -1 the calls whose confidence is at or above the threshold, counts existing and
 * still-usable calls per sample, and drops samples whose usable share is below 0.4.
 * CalculateScores then sums per-reference genotype differences for the remaining samples and
 * records the closest reference, its distance and the runner-up distance. The reset and the
 * removal write into the loaded SignatureSnpCallsData, so that object holds the filtered calls
 * afterwards.
 */
using AGATHA_Resources.Helpers;

using System;
using System.Collections.Generic;
using System.Linq;

using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Readers;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
  sealed class SamplesIdentifier
  {
    private readonly SignatureSnpCalls _signatureSnpCalls;
    private readonly SignatureSNPsReference _signatureSNPsReferences;
    private readonly AxiomSS1Confidences _axiomSS1Confidences;
    private readonly float _maxConfidenceThreshold;
    private readonly float _crcutoff;

    public SamplesIdentifier(
        SignatureSnpCalls signatureSnpCalls,
        SignatureSNPsReference signatureSNPsReferences,
        AxiomSS1Confidences axiomSS1Confidences,
        float maxConfidenceThreshold)
    {
      _signatureSnpCalls = signatureSnpCalls;
      _signatureSNPsReferences = signatureSNPsReferences;
      _axiomSS1Confidences = axiomSS1Confidences;
      _maxConfidenceThreshold = maxConfidenceThreshold;
      // The call-rate cutoff is fixed at 0.4 rather than passed in.
      _crcutoff = 0.4f;
    }

    public SampleIdentificationResult IdentifySampleByCalls()
    {
      ProbesetDesignMap probesetDesignMap = _signatureSNPsReferences.ProbesetDesignMap;
      var numOverlappingSNPsBySample = new Dictionary<string, int>();
      var numSNPCallsBySample = new Dictionary<string, int>();

      foreach (var sample in _signatureSnpCalls.Data.Calls.Keys)
      {
        numOverlappingSNPsBySample.Add(sample, 0);
        numSNPCallsBySample.Add(sample, 0);
      }

      //reset null calls
      SignatureSnpCallsData snpCallsdata = _signatureSnpCalls.Data;

      // Only probesets found in both the confidence data and the design map are visited, and only
      // samples listed in the confidence data; a call without a confidence entry is neither reset
      // nor counted.
      foreach (var probeset in _axiomSS1Confidences.Data.Confidences.Keys)
      {
        float[] confidences = _axiomSS1Confidences.Data.Confidences[probeset];

        if (!probesetDesignMap.Values.ContainsKey(probeset))
        {
          continue;
        }

        for (int i = 0; i < _axiomSS1Confidences.Data.Samples.Count; i++)
        {
          string sample = _axiomSS1Confidences.Data.Samples[i];
          if (_signatureSnpCalls.Data.Exists(probeset, sample)
              && confidences[i] >= _maxConfidenceThreshold)
          {
            // Marks the call as missing; the usable check below and CalculateScores both skip -1.
            snpCallsdata.Set(probeset, sample, -1);
          }

          if (_signatureSnpCalls.Data.Exists(probeset, sample))
          {
            numSNPCallsBySample[sample]++;
          }

          // Get runs after the reset above, so a call just set to -1 is not counted as usable.
          if (_signatureSnpCalls.Data.Exists(probeset, sample) && _signatureSnpCalls.Data.Get(probeset, sample) != -1)
          {
            numOverlappingSNPsBySample[sample]++;
          }
        }
      }

      //CRCutoff
      var toRemove = new List<string>();
      foreach (var sample in snpCallsdata.Calls.Keys)
      {
        // Example: 35 usable calls out of 100 counted gives 0.35 < 0.4, so the sample is dropped.
        // A sample with no counted calls gives 0/0 = NaN, which compares false, so it stays.
        if ((numOverlappingSNPsBySample[sample] / (float)numSNPCallsBySample[sample]) < _crcutoff)
        {
          toRemove.Add(sample);
        }
      }

      // Removal happens after the loop because changing a Dictionary while enumerating it throws.
      foreach (var sampleName in toRemove)
      {
        snpCallsdata.Calls.Remove(sampleName);
      }

      if (!snpCallsdata.Calls.Any())
      {
        return new SampleIdentificationResult()
        {
          SnpCalls = snpCallsdata,
          CalculateScoresResult = null
        };
      }

      var calculateScoresResult = CalculateScores(snpCallsdata, _signatureSNPsReferences, probesetDesignMap);
      return new SampleIdentificationResult()
      {
        SnpCalls = snpCallsdata,
        CalculateScoresResult = calculateScoresResult
      };
    }

    /// <summary>
    /// A sample's distance to a reference is the sum over probesets of the absolute call
    /// difference, counted only where both calls lie in 0..2. A reference enters a sample's map
    /// only if at least one probeset gave both calls. Every probeset in the calls data needs a row
    /// in the reference data, or the lookup below throws.
    /// </summary>
    private CalculateScoresResult CalculateScores(SignatureSnpCallsData snpCallsdata, SignatureSNPsReference signatureSNPsReferences, ProbesetDesignMap probesetDesignMap)
    {
      var distancesMap = new Dictionary<string, Dictionary<string, int>>();
      //distances compile file
      ReferencesData referencesData = signatureSNPsReferences.ReferencesData;
      foreach (var sample in snpCallsdata.Calls.Keys)
      {
        var distancesMarker = new Dictionary<string, int>();
        //number of markers
        foreach (string probeset in snpCallsdata.Probesets)
        {
          int sampleCall = snpCallsdata.Get(probeset, sample);

          if (sampleCall < 0 || sampleCall > 2)
          {
            continue;
          }

          //number of references
          for (int ri = 0; ri < referencesData.References.Count; ri++)
          {
            string reference = referencesData.References[ri];
            int referenceCall = referencesData.Data[probeset][ri];

            if (referenceCall < 0 || referenceCall > 2)
            {
              continue;
            }

            // Example: sample calls [0,1,2] against R1 [0,2,2] sum to 0+1+0 = 1. Against R2
            // [2,1,-1] the third probeset is skipped, giving 2+0 = 2.
            int diff = Math.Abs(sampleCall - referenceCall);
            if (diff > 2)
            {
              diff = 2;
            }
            if (distancesMarker.ContainsKey(reference))
            {
              distancesMarker[reference] += diff;
            }
            else
            {
              distancesMarker.Add(reference, diff);
            }
          }
        }

        distancesMap.Add(sample, distancesMarker);
      }

      Dictionary<string, string[]> calls = new Dictionary<string, string[]>();
      foreach (var sample in distancesMap.Keys)
      {
        Dictionary<string, int> referencesDistances = distancesMap[sample];
        // OrderBy is stable, so references with equal distances keep the map's enumeration order,
        // and the first of them becomes the best match.
        List<string> sortedReferences =
            referencesDistances.OrderBy(d => d.Value).Select(d => d.Key).ToList();

        // No reference shared a valid probeset with this sample; SamplesMatcher counts N/A for a
        // reference sample as a mislabel.
        if (referencesDistances.Keys.Count == 0)
        {
          calls[sample] = new[] { "N/A", "", "" };
        }
        else if (sortedReferences.Count > 1 && referencesDistances[sortedReferences[0]] <= referencesDistances[sortedReferences[1]])
        {
          // After the ascending sort the first distance never exceeds the second, so this branch
          // is taken whenever two or more references were scored. For example, R1 and R2 above
          // give [R1, 1, 2].
          calls[sample] = new[]
              {
                        sortedReferences[0].ToString(),
                        referencesDistances[sortedReferences[0]].ToString(),
                        referencesDistances[sortedReferences[1]].ToString()
                    };
        }
        else
        {
          // Reached with exactly one scored reference, which leaves the runner-up distance empty.
          calls[sample] = new[]
              {
                        sortedReferences[0],
                        referencesDistances[sortedReferences[0]].ToString(),
                        ""
                    };
        }
      }

      return new CalculateScoresResult(calls, distancesMap);
    }
  }
}
