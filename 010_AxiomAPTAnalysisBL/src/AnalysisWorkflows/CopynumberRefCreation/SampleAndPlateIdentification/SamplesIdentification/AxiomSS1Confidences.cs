/*
 * Loads the AxiomSS1 confidences table into a ConfidencesData of per-probeset float values, one
 * per sample column. Load opens the file, and ReadConfidences takes the column header left after
 * Utils.SkipHeaders and treats every column not in the annotation list as a sample. It then parses
 * each remaining line; any malformed row aborts the load with a CNRefCreationWorkflowException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
    class AxiomSS1Confidences
    {
        const int CALLS_PROBESET_INDEX = 0;
        /// <summary>
        /// Column names excluded from the sample list; every other header is treated as a sample.
        /// </summary>
        readonly string[] _annotationHeaders = new[] { "design","probeset_id","probeset_id_v2","AffySNPid","rs_id","SNP_type","alleleA","alleleB" };


        public ConfidencesData Data { get; private set; }

        /// <summary>
        /// The constructor is private, so instances come only from Load with Data already filled.
        /// </summary>
        private  AxiomSS1Confidences() { }

        public static AxiomSS1Confidences Load(string axiomSS1ConfidencesFile)
        {
            var result = new AxiomSS1Confidences();
            using (var sr = new FileStream(axiomSS1ConfidencesFile, FileMode.Open))
            {
                result.ReadConfidences(sr);
            }
            return result;
        }

        private void ReadConfidences(Stream signatureSnpCallsStream)
        {
            using (var reader = new StreamReader(signatureSnpCallsStream))
            {
                var index = GetSampleIndex(reader);
                var samples = index.Keys.Where(s => !_annotationHeaders.Contains(s)).ToList();
                if (!samples.Any())
                {
                    throw new CNRefCreationWorkflowException("Signature SNPs Calls: wrong file structure");
                }
                var data = new ConfidencesData(samples);

                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var splitedLine = line.Split('\t');
                    var probeseId = splitedLine[CALLS_PROBESET_INDEX];

                    try
                    {
                        // Values are parsed with the invariant culture, so a decimal point is
                        // expected whatever the locale; a short row or non-numeric cell raises the
                        // wrapped exception.
                        data.Add(probeseId,
                                 samples.Select(s => Single.Parse(splitedLine[index[s]], CultureInfo.InvariantCulture)).ToArray());
                    }
                    catch (Exception e)
                    {
                        throw new CNRefCreationWorkflowException("Signature SNPs Calls: wrong file structure", e);
                    }
                }

                Data = data;
            }
        }


        /// <summary>
        /// Maps each header name to its column position; a repeated name makes Add throw.
        /// </summary>
        private Dictionary<string, int> GetSampleIndex(StreamReader reader)
        {
            var index = new Dictionary<string, int>();
            Dictionary<string, string> headerValues;
            var headers = Utils.SkipHeaders(reader, out headerValues).Split('\t');

            for (var i = 0; i < headers.Length; i++)
            {
                index.Add(headers[i], i);
            }
            return index;
        }
    }
}
