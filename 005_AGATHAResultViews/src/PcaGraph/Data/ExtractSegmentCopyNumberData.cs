/*
 * Turns copy-number segments read from an HDF5 file into a sample-by-breakpoint matrix.
 * ExtractData loads optional special-SNP copy numbers and has a SegmentCopyNumberDataReader load
 * the requested samples' segments. It then collects every segment's start and last position,
 * across all samples, as shared breakpoints per chromosome. Each loaded sample gets one row
 * holding, for each breakpoint, the covering segment's State minus Expected, or 0 where no single
 * segment covers it. BreakpointIDs names the columns as "chr:position".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AGATHA_Resources.Helpers;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    /// <summary>
    /// Pairs a probeset with its male and female copy numbers; Start and Stop stay -1 until they
    /// are set.
    /// </summary>
    internal class ParData
    {
        public string ProbesetId { get; }
        public int CopyMale { get; }
        public int CopyFemale { get; }
        public int Start { get; set; } = -1;
        public int Stop { get; set; } = -1;

        public ParData(string probesetId, int copyMale, int copyFemale)
        {
            ProbesetId = probesetId;
            CopyMale = copyMale;
            CopyFemale = copyFemale;
        }
    }

    internal class DefaultSexGenderBasedCn
    {
        public DefaultSexGenderBasedCn(int chrIndex, int cnMale, int cnFemale)
        {
            ChrIndex = chrIndex;
            CnMale = cnMale;
            CnFemale = cnFemale;
        }

        public int ChrIndex { get; }
        public int CnMale { get; }
        public int CnFemale { get; }
    }

    internal class ExtractSegmentCopyNumberData
    {
        private readonly CancellationToken _cancellationToken;
        private readonly IProgressReporter _progressReporter;
        private readonly string _annotationFile;
        private readonly string _snpFile;

        private Dictionary<Tuple<string, int>, SpecialSNPsData> _specialSNPsData;
        public IReadOnlyList<string> BreakpointIDs { get; private set; }
        public IEnumerable<string> LoadedSamples { get; private set; }

        public ExtractSegmentCopyNumberData(IProgressReporter progressReporter, string snpFile, string anotationFile,
            CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _snpFile = snpFile;
            _progressReporter = progressReporter;
            _annotationFile = anotationFile;
        }

        /// <summary>
        /// Builds the matrix from the sample keys, with rows in the order the keys are given.
        /// </summary>
        private async Task<double[][]> ExtractData(ISamplesDataReader reader, int size,
            IReadOnlyList<KeyValuePair<string, string>> samples)
        {
            _progressReporter?.SetMessage("Initializing PCA matrix");

            return await GetCNStateForBreakpointsInFiles(samples.Select(p => p.Key).ToList(), reader);
        }

        public async Task<double[][]> ExtractData(string fileName, List<KeyValuePair<string, string>> samples,
            int size = -1)
        {
            _progressReporter?.SetMessage("Initializing reader");

            _progressReporter?.SetMessage("Extracting specialSNPs data");
            // This is null when the special-SNP file is absent, in which case the reader expects
            // copy number 2 for every segment.
            _specialSNPsData = GetSpecialSNPsFileData();

            _progressReporter?.ShowIndicator(true);
            _progressReporter?.ReportProgress("Extracting segments data", 0, samples.Count);
            var reader = new SegmentCopyNumberDataReader(fileName, _specialSNPsData, _cancellationToken);
            reader.Initialize(_cancellationToken);
            reader.ReadSegmentsData(samples, _progressReporter, _cancellationToken);
            _progressReporter?.HideIndicator();

            // Keeps only the requested samples that the reader actually loaded, in the caller's
            // order, so every row of the matrix has segment data behind it.
            var selectedSamples = samples
                .Where(p => reader.LoadedSamples.Any(s => p.Key == s)).Select(p => p)
                .ToList();

            var result = await ExtractData(reader, size, selectedSamples);

            LoadedSamples = reader.LoadedSamples;

            _progressReporter?.HideIndicator();

            return result;
        }

        protected async Task<double[][]> GetCNStateForBreakpointsInFiles(IReadOnlyList<string> samples,
            ISamplesDataReader reader)
        {
            // Breakpoints are gathered over all samples first so that every row shares the same
            // columns.
            var breakpoints = await GetBreakpointsByChr(samples, reader);

            var cnstate = new double[samples.Count][];
            await GetCNStateForBreakpointSample(samples, reader, breakpoints, cnstate);

            return cnstate;
        }

        private Dictionary<Tuple<string, int>, SpecialSNPsData> GetSpecialSNPsFileData()
        {
            if (!System.IO.File.Exists(_snpFile))
            {
                return null;
            }

            return SpecialSNPReader.ReadSpecialSNPsFileData(_snpFile, _annotationFile);
        }

        protected async Task GetCNStateForBreakpointSample(IReadOnlyList<string> samples, ISamplesDataReader reader,
            Dictionary<string, List<int>> breakpoints, double[][] cnstate)
        {
            // Gives each chromosome the column offset of its first breakpoint; e.g. chr1 [100,
            // 199, 500] then chr2 [10, 49] gives offsets 0 and 3, 5 columns, and IDs "chr1:100"
            // through "chr2:49". Columns follow the dictionary's enumeration order, which is the
            // same for every sample because one dictionary is reused.
            var accumulatedMarkersByChr = new Dictionary<string, int>();
            var brkPntIDs = new List<string>();
            int accum = 0;
            foreach (var keyvaluePair in breakpoints)
            {
                accumulatedMarkersByChr[keyvaluePair.Key] = accum;
                accum += keyvaluePair.Value.Count;
                foreach (var bknt in keyvaluePair.Value)
                {
                    brkPntIDs.Add($"{keyvaluePair.Key}:{bknt}");
                }
            }
            BreakpointIDs = brkPntIDs;

            var index = 0;
            foreach (var sample in samples)
            {
                _progressReporter?.ReportProgress("Getting CN state at breakpoints for: " + sample, index,
                    samples.Count);
                // Starting every entry at NaN lets GetCNStateAtBreakpoints detect a breakpoint
                // written twice and find the breakpoints no segment reached.
                cnstate[index] = Enumerable.Repeat(double.NaN, accum).ToArray();
                _cancellationToken.ThrowIfCancellationRequested();
                GetCNStateAtBreakpoints(reader.Samples[sample].Segments, breakpoints, accumulatedMarkersByChr,
                    cnstate[index]);
                index++;
            }

            await Task.Delay(0); // avoid warning of non awaiting method
        }

        /// <summary>
        /// Fills one sample's row. Only segments on chromosomes that have breakpoints are put into
        /// a per-chromosome SpanIntervalTree. Each breakpoint queries its tree and gets the CN
        /// state when exactly one segment comes back, otherwise 0. The reader drops segments at
        /// their expected copy number, so an uncovered breakpoint means normal copy number, which
        /// is why leftover NaNs also become 0.
        /// </summary>
        protected void GetCNStateAtBreakpoints(IReadOnlyList<ISegment> segments, Dictionary<string, List<int>> breakpoints,
            Dictionary<string, int> accmMarkerCountByChr, double[] cnstate)
        {
            var segmentsByChr = new Dictionary<string, SpanIntervalTree<ISegment>>();
            foreach (var segment in segments)
            {
                if (breakpoints.ContainsKey(segment.Chr))
                    segmentsByChr.GetOrCreate(segment.Chr).AddSpan(segment);
            }

            foreach (var chr in breakpoints.Keys)
            {
                // Chromosomes with no segment for this sample are skipped here and end up as 0 in
                // the final pass.
                if (segmentsByChr.ContainsKey(chr))
                {
                    var chrSegmentsTree = segmentsByChr[chr];
                    var chrBreakpoints = breakpoints[chr];
                    var accmChrCount = accmMarkerCountByChr[chr];
                    for (int i = 0; i < chrBreakpoints.Count; i++)
                    {
                        var chrSegments = chrSegmentsTree.GetSpans(chrBreakpoints[i]);
                        if (chrSegments.Count == 1)
                        {
                            // Breakpoint lists are distinct, so each index is written once per
                            // row; a second write means the row was not freshly filled with NaN.
                            if (!double.IsNaN(cnstate[accmChrCount + i]))
                                throw new InvalidOperationException("breakpoint CN state was set more than once");
                            cnstate[accmChrCount + i] = SegmentToCNState(chrSegments[0]);
                        }
                        else
                        {
                            cnstate[accmChrCount + i] = 0;
                        }
                    }
                }
            }

            for (var i = 0; i < cnstate.Length; i++)
            {
                if (double.IsNaN(cnstate[i]))
                    cnstate[i] = 0;
            }
        }

        /// <summary>
        /// Gives the deviation from the expected copy number; e.g. State 1 with Expected 2 gives
        /// -1, and State 3 gives 1.
        /// </summary>
        protected int SegmentToCNState(ISegment segment)
        {
            return segment.State - segment.Expected;
        }

        /// <summary>
        /// Merges every sample's breakpoints into one dictionary, so a position from any sample
        /// becomes a column for all samples.
        /// </summary>
        private async Task<Dictionary<string, List<int>>> GetBreakpointsByChr(IReadOnlyList<string> samples,
            ISamplesDataReader reader)
        {
            var index = 0;
            var breakpoints = new Dictionary<string, List<int>>();
            foreach (var sample in samples)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                _progressReporter?.ReportProgress("Determining breakpoints for: " + sample, index++, samples.Count);
                AddBreakpoints(reader.Samples[sample].Segments, breakpoints);
            }

            await Task.Delay(0); // avoid warning of non awaiting method
            return breakpoints;
        }

        /// <summary>
        /// Adds each segment's Start and End - 1 as breakpoints, then removes duplicates from every
        /// chromosome's list and sorts it; e.g. chr1 segments 100–200 and 150–200 from two samples
        /// give [100, 150, 199]. The keys are copied first because the loop replaces dictionary
        /// values while iterating.
        /// </summary>
        private void AddBreakpoints(IReadOnlyList<ISegment> segments, Dictionary<string, List<int>> breakpoints)
        {
            foreach (var segment in segments)
            {
                breakpoints.GetOrCreate(segment.Chr).Add(segment.Start);
                breakpoints.GetOrCreate(segment.Chr).Add(segment.End - 1);
            }

            foreach (var chr in new List<string>(breakpoints.Keys))
            {
                var list = breakpoints[chr].Distinct().ToList();
                list.Sort();
                breakpoints[chr] = list;
            }
        }
    }
}
