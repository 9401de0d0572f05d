using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification;

using System.Collections.Generic;
using System.IO;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.MatchSamples
{

  /// <summary>
  /// Classes each scored sample by its best-match distance against hmThreshold and twice that
  /// value, building renames as it goes.
  /// </summary>
  sealed class SamplesMatcher
  {
    private readonly CalculateScoresResult _sigSamples;
    private readonly float _hmThreshold;
    /// <summary>
    /// Never filled before the loop, so the lookup at the top of each pass only finds names set by
    /// earlier samples.
    /// </summary>
    private Dictionary<string, string> ndict = new Dictionary<string, string>();
    public SamplesMatcher(CalculateScoresResult sigSamples, float hmThreshold)
    {
      _sigSamples = sigSamples;
      _hmThreshold = hmThreshold;
    }

    public SampleMatchResults MatchSamples()
    {
      var smr = new SampleMatchResults();

      smr.sigPass = 0;
      smr.sigMislabel = 0;
      smr.sigSkip = 0;
      smr.sigHidden = 0;
      smr.sigContam = 0;
      const string unk = "unk";
      smr.unk_num = 0;
      smr.sigSampleCount = _sigSamples.Samples.Count;

      // iterate named samples
      foreach (var key in _sigSamples.Samples)
      {
        // The sample name is taken without its file extension; two files with the same stem share
        // a lookup entry.
        string sampleName = Path.GetFileNameWithoutExtension(key);
        string sigSampleId = sampleName;
        if (ndict.ContainsKey(sampleName))
        {
          sigSampleId = ndict[sampleName];
        }

        if (_sigSamples.Refs.Contains(sigSampleId))
        {
          // N/A is checked first, so the int.Parse that follows never meets a blank distance.
          if (_sigSamples.Calls[key][0] == "N/A" || int.Parse(_sigSamples.Calls[key][1]) > 2.0 * _hmThreshold)
          {
            smr.sigMislabel++;

            // then it's a mislabel. A score above twice the threshold leaves the sample unmatched,
            // and unmatched samples receive unkXXX names.
            smr.unk_num++;
            // The D3 format zero-pads to three digits, so the third unmatched sample becomes
            // unk003.
            string newk = unk + smr.unk_num.ToString("D3");
            updateLookupDict(sampleName, newk);
          }
          else if (int.Parse(_sigSamples.Calls[key][1]) > _hmThreshold)
          {
            smr.sigContam++;
          }
          else if (_sigSamples.Calls[key][0] != sigSampleId)
          {
            smr.sigMislabel++;
            string newid = _sigSamples.Calls[key][0];
            updateLookupDict(sampleName, newid);
          }
          else
          {
            smr.sigPass++;
            updateLookupDict(sampleName, sampleName);
          }
        }
        else
        {
          // The sample is not among the references: a score that is not a number means a skip,
          // a low score a reference sample not known before, which takes its best match's name.
          // Otherwise it's a contamination or a regular skip.
          int currCallValue;
          // N/A samples have an empty distance, which does not parse and so counts as a skip.
          if (!int.TryParse(_sigSamples.Calls[key][1], out currCallValue))
          {
            smr.sigSkip++;
          }
          else if (currCallValue <= _hmThreshold)
          {
            smr.sigHidden++;
            string newid = _sigSamples.Calls[key][0];
            updateLookupDict(sampleName, newid);
          }
          else if (currCallValue <= 2.0 * _hmThreshold)
          {
            smr.sigContam++;
          }
          else
          {
            smr.sigSkip++;
          }
        }
      }

      // update name lookup
      smr.NameLookup = ndict;

      return smr;
    }

    private void updateLookupDict(string celname, string newName)
    {
      ndict[celname] = newName;
    }
  }
}
