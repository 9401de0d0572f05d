/*
 * Loads a tab-separated reference table, with columns named by the header line that
 * Utils.SkipHeaders returns. Header columns outside the fixed annotation list are treated as
 * references. Each data row adds its probeset and design to a ProbesetDesignMap and its integer
 * reference calls to ReferencesData. Both properties are assigned only after the whole file has
 * been read.
 */
using AGATHA_Resources.Helpers;
using DataAccess;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
    class SignatureSNPsReference
    {
        /// <summary>
        /// Column names that are never treated as references; every other header column is one.
        /// </summary>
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

        internal ReferencesData ReferencesData { get; private set; }
        internal ProbesetDesignMap ProbesetDesignMap { get; private set; }



        private SignatureSNPsReference() { }

        /// <summary>
        /// FileMode.Open requires an existing file, and the stream is closed when loading ends,
        /// even when loading throws.
        /// </summary>
        public static SignatureSNPsReference Load(string signatureSNPsReferenceFile)
        {
            SignatureSNPsReference references = new SignatureSNPsReference();

            using (var stream = new FileStream(signatureSNPsReferenceFile, FileMode.Open))
            {
                references.ReadReferenceData(stream);
            }

            return references;
        }

        private void ReadReferenceData(Stream signatureSNPsReferencesStream)
        {
            StreamReader reader = new StreamReader(signatureSNPsReferencesStream);

            var index = GetSampleIndex(reader);

            int designIndex;
            // Without a design column, the first column's value is recorded as the design.
            if (!index.TryGetValue("design", out designIndex))
            {
                designIndex = 0;
            }

            int probesetIndex;
            if (!index.TryGetValue("probeset_id", out probesetIndex))
            {
                throw new CNRefCreationWorkflowException("wrong file structure");
            }

            // Example: header probeset_id, design, R1, R2 gives references [R1, R2], and the row
            // P1, d, 0, 2 stores Data[P1] = [0, 2]. At least one reference column is required.
            var referenceNames = index.Keys.Where(s => !_annotationHeaders.Contains(s)).ToList();
            if (!referenceNames.Any())
            {
                throw new CNRefCreationWorkflowException("Signature SNPs Reference: wrong file structure");
            }
            var referencesData = new ReferencesData(referenceNames);
            var probesetDesignMap = new ProbesetDesignMap();
            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine();
                string[] splitedLine = line.Split('\t');
                string probeset = splitedLine[probesetIndex];
                string design = splitedLine[designIndex];
                // The design entry is added before the calls are parsed. Only the parse and the
                // add below are wrapped in the workflow exception, so a repeated probeset fails
                // there through Dictionary.Add.
                probesetDesignMap.Add(probeset, design, null);
                try
                {
                    referencesData.Add(probeset, referenceNames.Select(r => int.Parse(splitedLine[index[r]])).ToArray());
                }
                catch (Exception ex)
                {
                    throw new CNRefCreationWorkflowException("Signature SNPs Reference: wrong file structure", ex);
                }
            }

            ReferencesData = referencesData;
            ProbesetDesignMap = probesetDesignMap;
        }

        /// <summary>
        /// Maps each header column name to its position; a repeated column name throws from
        /// Dictionary.Add. The log output of SkipHeaders is discarded.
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
