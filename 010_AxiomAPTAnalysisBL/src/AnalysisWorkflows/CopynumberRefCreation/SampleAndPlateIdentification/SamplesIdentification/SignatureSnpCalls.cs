/*
 * Loads a tab-separated table of signature SNP calls and stores them as sample-major
 * SignatureSnpCallsData, keeping only rows whose probeset is in the given ProbesetDesignMap.
 * Sample columns are all header columns outside the fixed annotation list, and their calls must be
 * integers.
 */
using AGATHA_Resources.Helpers;
using DataAccess;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Readers;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
  class SignatureSnpCalls
  {
    /// <summary>
    /// The probeset is always read from the first column, whatever the header names it.
    /// </summary>
    private const int CALLS_PROBESET_INDEX = 0;

    public SignatureSnpCallsData Data { get; private set; }

    readonly string[] _annotationHeaders = new[]
        {
                "design",
                "probeset_id",
                "probeset_id_v2",
                "AffySNPid",
                "rs_id",
                "SNP_type",
                "alleleA",
                "alleleB"
            };

    private SignatureSnpCalls() { }

    public static SignatureSnpCalls Load(string signatureSnpCallsFile, ProbesetDesignMap probesetDesignMap)
    {
      SignatureSnpCalls snpCalls = new SignatureSnpCalls();
      using (var stream = new FileStream(signatureSnpCallsFile, FileMode.Open))
      {
        snpCalls.ReadSignatureSnpCallsData(stream, probesetDesignMap);
      }
      return snpCalls;
    }

    private void ReadSignatureSnpCallsData(Stream signatureSnpCallsStream, ProbesetDesignMap probesetDesignMap)
    {
      using (var reader = new StreamReader(signatureSnpCallsStream))
      {
        var index = GetSampleIndex(reader);
        var samplesNames = index.Keys.Where(s => !_annotationHeaders.Contains(s)).ToList();
        if (!samplesNames.Any())
        {
          throw new CNRefCreationWorkflowException("Signature SNPs Calls: wrong file structure");
        }

        var dataByProbeset = new Dictionary<string, int[]>();
        while (!reader.EndOfStream)
        {
          string line = reader.ReadLine();
          string[] splitedLine = line.Split('\t');
          //first column is Probeset
          string probeset = splitedLine[CALLS_PROBESET_INDEX];

          //skip designs
          if (probesetDesignMap.Values.ContainsKey(probeset))
          {
            // Skipped rows are never parsed, so a malformed row outside the design map does not
            // fail the load. A kept row with a non-integer or missing value, or a repeated
            // probeset, throws the workflow exception with the original error as inner exception.
            try
            {
              dataByProbeset.Add(probeset, samplesNames.Select(s => int.Parse(splitedLine[index[s]])).ToArray());
            }
            catch (Exception ex)
            {
              throw new CNRefCreationWorkflowException("Signature SNPs Calls: wrong file structure", ex);
            }
          }
        }

        // The constructor sorts the probesets, so call arrays follow sorted probeset order rather
        // than file order.
        Data = new SignatureSnpCallsData(dataByProbeset, samplesNames);
      }
    }

    /// <summary>
    /// Same header mapping as the reference loader: each column name maps to its position, and a
    /// repeated name throws from Dictionary.Add.
    /// </summary>
    private Dictionary<string, int> GetSampleIndex(StreamReader reader)
    {
      var result = new Dictionary<string, int>();
      var log = new Dictionary<string, string>();
      var header = Utils.SkipHeaders(reader, out log);
      string[] columns = header.Split('\t');
      for (int i = 0; i < columns.Length; i++)
      {
        result.Add(columns[i], i);
      }

      return result;
    }
  }
}
