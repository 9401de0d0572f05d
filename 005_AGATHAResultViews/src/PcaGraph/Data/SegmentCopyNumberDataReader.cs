/*
 * Reads copy-number data from an HDF5 file through Hdf5SegmentCopyNumberReader, opening the file
 * at the start of each read and closing it in a finally block. Initialize must run first, because
 * it loads the marker table and the sample list that ReadSegmentsData and ReadSampleLog2Ratio look
 * up through Samples. ReadSegmentsData then gives each requested sample the segments whose state
 * differs from the expected copy number. That number is 2 unless special-SNP data for the
 * segment's chromosome and start supplies a male or female value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zensaro.Data;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    internal class SegmentCopyNumberDataReader : ISamplesDataReader, IDisposable
    {
        private const string SampleDataSetNameFormat = "s{0}";
        private const string RootGroupName = "/";

        private const string ChromosomeName = "chromosome";
        private const string ProbeSetName = "probeset";
        private const string SampleName = "sample";


        private readonly string _fileName;
        private readonly IDictionary<Tuple<string, int>, SpecialSNPsData> _specialSNPsData;

        private readonly Hdf5SegmentCopyNumberReader _reader;
        private readonly CancellationToken _cancellationToken;


        /// <summary>
        /// Keyed by sample name with the trailing newline removed; null until Initialize succeeds,
        /// and null again after it fails.
        /// </summary>
        public IReadOnlyDictionary<string, ISample> Samples { get; private set; }

        /// <summary>
        /// Holds the names from the last ReadSegmentsData call that exist in the file.
        /// </summary>
        public IList<string> LoadedSamples { get; private set; }

        /// <summary>
        /// Keyed by row number in the probeset table.
        /// </summary>
        public IReadOnlyDictionary<int, IMarker> Markers { get; private set; }

        public SegmentCopyNumberDataReader(string fileName,
            IDictionary<Tuple<string, int>, SpecialSNPsData> specialSNPsData, CancellationToken cancellationToken)
        {
            _fileName = fileName;
            _specialSNPsData = specialSNPsData;
            _cancellationToken = cancellationToken;

            _reader = new Hdf5SegmentCopyNumberReader();
        }

        public void Initialize()
        {
            Initialize(_cancellationToken);
        }

        /// <summary>
        /// On any failure, Markers and Samples are both reset to null before the exception is
        /// rethrown, so a half-read file leaves no partial lookup tables; the file is closed either
        /// way.
        /// </summary>
        public void Initialize(CancellationToken cancellationToken)
        {
            try
            {
                _reader.Open(_fileName);
                var markerTable = _reader.ReadDataTableToSimpleTable(RootGroupName, ProbeSetName);
                var chrIndex = markerTable.Columns.IndexOf("chr");
                var probesetIndex = markerTable.Columns.IndexOf("probeset_id");
                var positionIndex = markerTable.Columns.IndexOf("position");

                var markers = new SortedDictionary<int, IMarker>();
                for (var i = 0; i < markerTable.Rows.Count; i++)
                {
                    var row = markerTable.Rows[i];
                    cancellationToken.ThrowIfCancellationRequested();
                    var chr = (string) row[chrIndex];
                    var probesetId = (string) row[probesetIndex];
                    var position = Convert.ToInt32(row[positionIndex]);
                    // Each marker's key and Index are its row number in the probeset table.
                    markers.Add(i, new Marker {Index = i, Chr = chr, Position = position, ProbesetId = probesetId});
                }

                Markers = markers;

                var samples = new Dictionary<string, ISample>();
                var sampleTable = _reader.ReadDataTableWithTypes(RootGroupName, SampleName);
                for (int i = 0; i < sampleTable.Rows.Count; i++)
                {
                    // Stored names end in a newline, which is trimmed off. The trimmed name is
                    // both the dictionary key and the dataset name read later under "cn_segment".
                    // A repeated name makes Add throw, which clears both tables through the catch.
                    var sampleName = ((string) sampleTable.Rows[i]["samplename"]).TrimEnd('\n');
                    var sample = new Sample
                    {
                        SampleName = sampleName,
                        SampeDataSetName = sampleName
                    };

                    samples.Add(sampleName, sample);
                }
                
                Samples = samples;
            }
            catch
            {
                Markers = null;
                Samples = null;
                throw;
            }
            finally
            {
                _reader.Close();
            }
        }

        public void Dispose()
        {
            _reader.Dispose();
        }

        public void ReadSegmentsData(List<KeyValuePair<string, string>> samples,
            IProgressReporter progressReporter, CancellationToken cancellationToken)
        {
            try
            {
                _reader.Open(_fileName);
                cancellationToken.ThrowIfCancellationRequested();
                // Requested names that are missing from the file are ignored, and a null list
                // selects nothing. The selection follows Samples' enumeration order, not the
                // caller's.
                var selectedSamples = Samples.Where(p => samples?.Any(s => s.Key == p.Key) ?? false).Select(p => p.Value).Cast<Sample>().ToList();
                LoadedSamples =
                    Samples.Where(p => samples?.Any(s => s.Key == p.Key) ?? false).Select(p => p.Key)
                        .ToList();

                var sampleInfoindex = 0;
                foreach (var sampleInfo in selectedSamples)
                {
                    progressReporter?.ReportProgress(
                        $"Loading sample({sampleInfoindex + 1} of {selectedSamples.Count}): {sampleInfo.SampleName}",
                        sampleInfoindex++, selectedSamples.Count);

                    cancellationToken.ThrowIfCancellationRequested();
                    // The pair's value is the sex: only the exact string "male" picks copy_male,
                    // and anything else uses copy_female.
                    var gender = samples.First(s => s.Key == sampleInfo.SampleName).Value;
                    var segments = new List<ISegment>();

                    var segmentTable = _reader.ReadDataTableToSimpleTable("cn_segment", sampleInfo.SampeDataSetName);
                    int iChr = segmentTable.Columns.IndexOf("chr");
                    int iStart = segmentTable.Columns.IndexOf("start_position");
                    int iEnd = segmentTable.Columns.IndexOf("stop_position");
                    int iState = segmentTable.Columns.IndexOf("state");
                    foreach (var row in segmentTable.Rows)
                    {
                        // The value is reset for each row so that one segment's special-SNP
                        // override does not carry over to the next segment.
                        var defaultCn = 2;
                        cancellationToken.ThrowIfCancellationRequested();
                        var chr = (string) row[iChr];
                        var start = Convert.ToInt32(row[iStart]);
                        var end = Convert.ToInt32(row[iEnd]);
                        var state = Convert.ToInt32(row[iState]);

                        if (_specialSNPsData != null )
                        {
                            SpecialSNPsData data;
                            // The override applies only when a special-SNP entry matches the
                            // segment's chromosome and its exact start position.
                            if (_specialSNPsData.TryGetValue(new Tuple<string, int>(chr, start), out data))
                            {
                                defaultCn = gender == "male" ? data.copy_male : data.copy_female;
                            }
                        }

                        // Segments at their expected copy number are dropped, so downstream a
                        // position covered by no segment counts as normal.
                        if (state != defaultCn)
                        {
                            segments.Add(new Segment
                            {
                                Chr = chr,
                                Start = start,
                                End = end,
                                State = state,
                                Expected = defaultCn
                            });
                        }
                    }

                    // Replaces any segments left from an earlier call.
                    sampleInfo.Segments = segments;
                }
            }
            finally
            {
                _reader.Close();
            }
        }

        /// <summary>
        /// Opens the file and closes it again, and throws if sample is not in Samples; NaN ratios
        /// come back as 0 so the output has no gaps.
        /// </summary>
        public double[] ReadSampleLog2Ratio(string sample, IReadOnlyList<int> indicies)
        {
            var ret = new double[indicies.Count];
            try
            {
                _reader.Open(_fileName);
                // The entries of indicies are row positions in the sample's AllelicDifferences
                // dataset, and ret keeps their order, so ret[i] is the ratio for indicies[i].
                var alleleDifferenceTable =
                    _reader.ReadDataTableToSimpleTable("AllelicDifferences", Samples[sample].SampeDataSetName);
                var iLog2Ratio = alleleDifferenceTable.Columns.IndexOf("Log2Ratio");
                for (int i = 0; i < indicies.Count; i++)
                {
                    var index = indicies[i];
                    var value = Convert.ToDouble(alleleDifferenceTable.Rows[index][iLog2Ratio]);
                    ret[i] = double.IsNaN(value) ? 0 : value;
                }
            }
            finally
            {
                _reader.Close();
            }

            return ret;
        }
    }
}
