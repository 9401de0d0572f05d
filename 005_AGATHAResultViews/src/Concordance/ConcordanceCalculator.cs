using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Calls of a set of samples over one list of probesets, read from the batch or from a text
    /// file of calls (a probeset ID column, then one column of calls per sample).
    /// </summary>
    public class SampleCalls
    {
        public SampleCalls(string[] probesetIds, IDictionary<string, string[]> callsBySample, IList<string> sampleNames)
        {
            ProbesetIds = probesetIds;
            CallsBySample = callsBySample;
            SampleNames = sampleNames;
        }

        public string[] ProbesetIds { get; }

        /// <summary>
        /// Per sample, the call of each probeset in ProbesetIds order, normalized by
        /// ConcordanceCalculator.NormalizeCall (null for a no-call).
        /// </summary>
        public IDictionary<string, string[]> CallsBySample { get; }

        public IList<string> SampleNames { get; }
    }

    /// <summary>
    /// Computes concordance: for each compared pair of samples, the number of probesets called in
    /// both (#SNPs Called), the number of those with the same call (#Concordant SNPs) and their
    /// ratio.
    /// </summary>
    public static class ConcordanceCalculator
    {
        /// <summary>
        /// The signature SNP calls of the batch's samples.
        /// </summary>
        public const string SignatureCallsPart = @"QC\AxiomSS1.calls.txt";

        /// <summary>
        /// Runs a concordance: the given samples are compared with each other, or with each sample
        /// of the reference file, over the signature SNPs (QC\AxiomSS1.calls.txt), all SNPs of the
        /// batch, or the probesets of the current SNP table.
        /// </summary>
        public static ConcordanceSet Calculate(IAnalysisResult analysisResult, SNPComparisonMode snpMode, bool toReference, string referenceFile,
            IList<string> samples, ICollection<string> tableProbesets, Action<double> progress = null, Func<bool> isCancelling = null)
        {
            SampleCalls calls;
            if (snpMode == SNPComparisonMode.SignatureSNPs)
            {
                using (Stream stream = analysisResult.GetStreamByName(SignatureCallsPart))
                {
                    calls = ReadCallsTextFile(stream);
                }
                string missing = samples.FirstOrDefault(s => !calls.CallsBySample.ContainsKey(s));
                if (missing != null)
                    throw new InvalidDataException("The sample \"" + missing + "\" has no signature SNP calls.");
            }
            else
            {
                // Reading the calls is the first half of the work, comparing them the second.
                calls = ReadBatchCalls(analysisResult.CurrentSNPDataReader, samples,
                    snpMode == SNPComparisonMode.SNPsFromCurrentTable ? tableProbesets : null,
                    p => progress?.Invoke(p / 2), isCancelling);
            }
            if (isCancelling != null && isCancelling())
                return new ConcordanceSet();

            Action<double> compareProgress = progress == null ? null : (Action<double>)(p => progress(snpMode == SNPComparisonMode.SignatureSNPs ? p : 0.5 + p / 2));
            if (!toReference)
                return CompareSamples(calls, samples, compareProgress, isCancelling);

            SampleCalls reference;
            using (Stream stream = File.OpenRead(referenceFile))
            {
                reference = ReadCallsTextFile(stream);
            }
            return CompareToReference(calls, samples, reference, compareProgress, isCancelling);
        }

        private static readonly string[] ProbesetIdHeaders = { "probeset_id", "probe set id", "snp", "probeset id", "probesetid" };

        /// <summary>
        /// Turns a call into the text compared: numeric codes (-1, 0, 1, 2) and AA/AB/BB/NoCall
        /// through AptCallConverter, other genotype names as they are. No-calls (NoCall, -1, NC,
        /// OTV, an empty or dashed cell) give null.
        /// </summary>
        public static string NormalizeCall(string call)
        {
            if (string.IsNullOrWhiteSpace(call))
                return null;
            call = call.Trim();
            AptCall aptCall;
            if (AptCallConverter.TryParse(call, out aptCall))
                return aptCall == AptCall.NoCall ? null : aptCall.ToString();
            if (call.Equals("NC", StringComparison.OrdinalIgnoreCase) || call.Equals("OTV", StringComparison.OrdinalIgnoreCase) || call.Trim('-').Length == 0)
                return null;
            return call.ToUpperInvariant();
        }

        /// <summary>
        /// Reads the calls of the given samples from the batch's SNP data, probeset by probeset, for
        /// the given probesets (all when null) in the reader's order.
        /// </summary>
        public static SampleCalls ReadBatchCalls(IRawDataReader reader, IList<string> samples, ICollection<string> probesetIds, Action<double> progress = null, Func<bool> isCancelling = null)
        {
            var wanted = probesetIds == null ? null : new HashSet<string>(probesetIds);
            int[] sampleIndices = samples.Select(id =>
            {
                int index = reader.GetSampleIndex(id);
                if (index < 0)
                    throw new InvalidDataException("The sample \"" + id + "\" is not in the batch.");
                return index;
            }).ToArray();

            var ids = new List<string>();
            var rows = new List<string[]>();
            int total = reader.ProbesetCount;
            using (IProbesetRowReader rowReader = reader.GetProbesetRowReader())
            {
                while (rowReader.MoveNext())
                {
                    if (isCancelling != null && isCancelling())
                        break;
                    ProbesetRow row = rowReader.Current;
                    if (wanted == null || wanted.Contains(row.ID))
                    {
                        ids.Add(row.ID);
                        rows.Add(sampleIndices.Select(i => NormalizeCall(CallName(row.Samples[i]))).ToArray());
                    }
                    if (total > 0)
                        progress?.Invoke(Math.Min(1.0, (row.RowIndex + 1) / (double)total));
                }
            }

            var calls = new Dictionary<string, string[]>();
            for (int s = 0; s < samples.Count; s++)
            {
                calls[samples[s]] = rows.Select(r => r[s]).ToArray();
            }
            return new SampleCalls(ids.ToArray(), calls, samples.ToList());
        }

        private static string CallName(RawData data)
        {
            try
            {
                return data.Call;
            }
            catch (Exception)
            {
                // No call map entry: the numeric code is used.
                return data.CallByte.ToString(Utils.EnglishCulture);
            }
        }

        /// <summary>
        /// Reads a tab-separated file of calls: lines starting with '#' are comments, the header's
        /// first column names the probeset ID, each further column is a sample. A probeset listed
        /// twice keeps its first row.
        /// </summary>
        public static SampleCalls ReadCallsTextFile(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string header = null;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    header = line;
                    break;
                }
                if (header == null)
                    throw new InvalidDataException("The calls file has no header line.");

                string[] columns = header.Split('\t');
                if (columns.Length < 2 || !ProbesetIdHeaders.Contains(columns[0].Trim(), StringComparer.OrdinalIgnoreCase))
                    throw new InvalidDataException("The calls file must start with a probeset ID column followed by one column of calls per sample.");

                var samples = columns.Skip(1).Select(c => c.Trim()).ToList();
                var ids = new List<string>();
                var seen = new HashSet<string>();
                var rows = new List<string[]>();
                while ((line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    string[] pieces = line.Split('\t');
                    if (!seen.Add(pieces[0]))
                        continue;
                    ids.Add(pieces[0]);
                    rows.Add(pieces);
                }

                var calls = new Dictionary<string, string[]>();
                for (int s = 0; s < samples.Count; s++)
                {
                    var sampleCalls = new string[rows.Count];
                    for (int r = 0; r < rows.Count; r++)
                    {
                        sampleCalls[r] = s + 1 < rows[r].Length ? NormalizeCall(rows[r][s + 1]) : null;
                    }
                    calls[samples[s]] = sampleCalls;
                }
                return new SampleCalls(ids.ToArray(), calls, samples);
            }
        }

        /// <summary>
        /// Keeps the probesets of the given set only (all when null).
        /// </summary>
        public static SampleCalls Restrict(SampleCalls calls, ICollection<string> probesetIds)
        {
            if (probesetIds == null)
                return calls;
            var wanted = new HashSet<string>(probesetIds);
            int[] indices = Enumerable.Range(0, calls.ProbesetIds.Length).Where(i => wanted.Contains(calls.ProbesetIds[i])).ToArray();
            var restricted = calls.CallsBySample.ToDictionary(p => p.Key, p => indices.Select(i => p.Value[i]).ToArray());
            return new SampleCalls(indices.Select(i => calls.ProbesetIds[i]).ToArray(), restricted, calls.SampleNames);
        }

        /// <summary>
        /// Compares every pair of the given samples with each other, each pair once, in list
        /// order.
        /// </summary>
        public static ConcordanceSet CompareSamples(SampleCalls calls, IList<string> samples, Action<double> progress = null, Func<bool> isCancelling = null)
        {
            var set = new ConcordanceSet();
            int pairs = samples.Count * (samples.Count - 1) / 2;
            int done = 0;
            for (int i = 0; i < samples.Count; i++)
            {
                for (int j = i + 1; j < samples.Count; j++)
                {
                    if (isCancelling != null && isCancelling())
                        return set;
                    set.Add(Compare(samples[i], calls.CallsBySample[samples[i]], samples[j], calls.CallsBySample[samples[j]]));
                    progress?.Invoke(++done / (double)pairs);
                }
            }
            return set;
        }

        /// <summary>
        /// Compares each of the given samples with each sample of the reference, over the
        /// probesets both hold.
        /// </summary>
        public static ConcordanceSet CompareToReference(SampleCalls calls, IList<string> samples, SampleCalls reference, Action<double> progress = null, Func<bool> isCancelling = null)
        {
            var refIndex = new Dictionary<string, int>();
            for (int i = 0; i < reference.ProbesetIds.Length; i++)
            {
                refIndex[reference.ProbesetIds[i]] = i;
            }
            var common = new List<int>();
            var commonRef = new List<int>();
            for (int i = 0; i < calls.ProbesetIds.Length; i++)
            {
                int r;
                if (refIndex.TryGetValue(calls.ProbesetIds[i], out r))
                {
                    common.Add(i);
                    commonRef.Add(r);
                }
            }

            var set = new ConcordanceSet();
            int pairs = samples.Count * reference.SampleNames.Count;
            int done = 0;
            foreach (string sample in samples)
            {
                string[] sampleCalls = calls.CallsBySample[sample];
                string[] aligned = common.Select(i => sampleCalls[i]).ToArray();
                foreach (string refSample in reference.SampleNames)
                {
                    if (isCancelling != null && isCancelling())
                        return set;
                    string[] refCalls = reference.CallsBySample[refSample];
                    set.Add(Compare(sample, aligned, refSample, commonRef.Select(i => refCalls[i]).ToArray()));
                    progress?.Invoke(++done / (double)pairs);
                }
            }
            return set;
        }

        private static ConcordanceInfo Compare(string baseSample, string[] baseCalls, string refSample, string[] refCalls)
        {
            int called = 0;
            int concordant = 0;
            for (int k = 0; k < baseCalls.Length; k++)
            {
                if (baseCalls[k] == null || refCalls[k] == null)
                    continue;
                called++;
                if (baseCalls[k] == refCalls[k])
                    concordant++;
            }
            float value = called == 0 ? 0f : concordant / (float)called;
            return new ConcordanceInfo(baseSample, refSample, concordant, called, value);
        }
    }
}
