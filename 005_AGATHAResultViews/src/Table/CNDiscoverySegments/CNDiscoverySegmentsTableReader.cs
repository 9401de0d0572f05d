/*
 * Builds an in-memory table of copy number segments for chosen samples. Initialize stores its
 * inputs, then Init reads each sample's segment table from the CN data HDF5 file and keeps only
 * the segments whose state differs from the expected copy number. GetStream writes those segments
 * as tab-separated text, and the analysis result's segment reader parses that text. The parsed
 * columns are shifted right behind a new leading Sample Filename column, and the rows are copied
 * into the base collection, filtered by the selected sample keys. Subclasses can add columns,
 * change the data sources or narrow the gain and loss test through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using Zensaro.Data.Hdf5;
using AGATHA_ResultViews.PcaGraph.Data;
using System.IO;
using System.Text;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.Table.CNDiscoverySegments
{
    public class CNDiscoverySegmentsTableReader : CollectionTableReader, ICNDiscoverySegmentsTableReader
    {
        /// <summary>
        /// Filled by Init with one entry for each sample whose segment table was found. It stays
        /// null until Initialize runs.
        /// </summary>
        private List<DiscoverySample> _discoverySamples;

        protected IAnalysisResult AnalysisResult { get; private set; }
        protected IReadOnlyList<Tuple<string, string>> SamplesForLoad { get; private set; }
        protected ILibraryService LibraryService { get; private set; }
        /// <summary>
        /// Counts loaded samples, including samples with no kept segments. A sample skipped for
        /// missing data lowers this below the requested count, and the table view model checks for
        /// that.
        /// </summary>
        public virtual int LoadedSamplesCount => _discoverySamples?.Count ?? 0;
        public IReadOnlyList<string> LoadedSampleNames => _discoverySamples?.Select(sample => sample.SampleName)
            .ToList()
            .AsReadOnly();

        public IList<string> IdKeys { get; protected set; }

        public void Initialize(
            IAnalysisResult analysisResult,
            IList<string> selectedSamples,
            IReadOnlyList<Tuple<string, string>> samplesForLoad,
            ILibraryService libraryService)
        {
            // These must be set before Init, which reads SamplesForLoad, AnalysisResult and
            // LibraryService. Init in turn must run before GetStream, which iterates the samples
            // that Init loads.
            AnalysisResult = analysisResult;
            // Make it a ReadOnlyCollection so that if it is null, a New List will be created.
            IdKeys = new ReadOnlyCollection<string>(selectedSamples ?? new List<string>());
            SamplesForLoad = samplesForLoad;
            LibraryService = libraryService;

            base.Initialize("Id");

            Init();

            Stream cnSegmentSampleStream = GetStream();
            ITableReaderEx cnSegmentSampleReader = AnalysisResult.GetCNDiscoverySegmentsTableReader(cnSegmentSampleStream);
            int oldColumnCount = cnSegmentSampleReader.Columns.Length;
            int newColumnCount = oldColumnCount + 1;

            // The parsed columns move one place right to make room for the new first column. For
            // example, a parsed column at index 2 becomes index 3.
            Columns = new ITableColumn[newColumnCount];
            Columns[0] = new TableColumn<string>("Sample Filename", "Sample Filename", 0);

            for (int i = 0; i < oldColumnCount; i++)
            {
                ITableColumn oldColumn = cnSegmentSampleReader.Columns[i];

                Columns[i + 1] = CreateTableColumn(oldColumn.Name, oldColumn.Type, oldColumn.ColumnIndex + 1, oldColumn.DisplayName);
            }

            var rowId = 0;
            for (var i = 0; i < cnSegmentSampleReader.RowCount; i++)
            {
                ITableRow row = cnSegmentSampleReader.Rows[i];

                // With an empty IdKeys, as when selectedSamples was null, no row matches and the
                // table is left with no rows.
                if (IdKeys == null || IdKeys.Any(key => string.Equals(row.ID, key)))
                {
                    var newValues = new object[newColumnCount];

                    newValues[0] = row.ID;
                    for (var j = 0; j < oldColumnCount; j++)
                    {
                        newValues[j + 1] = row.ColumnValues[j];
                    }

                    // Only kept rows are numbered: the first gets ID "1" and index 0, the second
                    // gets "2" and index 1, whatever source rows were skipped in between.
                    _rows.Add(new TableRow((rowId + 1).ToString("D"), newValues, rowId++));
                }
            }

            _rowEnum = _rows.GetEnumerator();
        }

        /// <summary>
        /// The header line holds the nine fixed names plus any extra names, and each data line
        /// starts with the sample name. Fields are joined with tabs and lines with newlines, and
        /// the text is UTF-8 encoded into a memory stream.
        /// </summary>
        private Stream GetStream()
        {
            List<string> cnSegmentSampleFileLines = new List<string>();

            List<string> columnHeaders = new List<string> { "Sample Filename", "Chromosome", "Region", "Size", "State", "Start Position", "Stop Position", "Marker Count", "MedianLog2Ratio" };
            IList<string> additionalColumnHeaders = GetAdditionalColumnNames();

            if (additionalColumnHeaders != null && additionalColumnHeaders.Any())
            {
                columnHeaders.AddRange(additionalColumnHeaders);
            }

            cnSegmentSampleFileLines.Add(string.Join("\t", columnHeaders));

            foreach (DiscoverySample sample in _discoverySamples)
            {
                foreach (DiscoverySegment segment in sample.Segments)
                {
                    List<string> fileLine = new List<string>
                    {
                        sample.SampleName,
                        segment.Chr,
                        segment.Region,
                        segment.Size.ToString(),
                        segment.State.ToString(),
                        segment.StartPosition.ToString(),
                        segment.StopPosition.ToString(),
                        segment.MarkerCount.ToString(),
                        segment.Log2ratioMedian.ToString()
                    };

                    // Extra values are appended after the nine fixed fields in the same order as
                    // the extra headers, so each value lands under its header.
                    IList<string> additionalRowValues = GetAdditionalRowValues(sample, segment);

                    if (additionalRowValues != null && additionalRowValues.Any())
                    {
                        fileLine.AddRange(additionalRowValues);
                    }

                    string line = string.Join("\t", fileLine);

                    cnSegmentSampleFileLines.Add(line);
                }
            }

            var bytes = Encoding.UTF8.GetBytes(string.Join("\n", cnSegmentSampleFileLines));
            Stream cnSegmentSampleStream = new MemoryStream(bytes);

            return cnSegmentSampleStream;
        }

        protected virtual IList<string> GetAdditionalColumnNames()
        {
            return null;
        }

        protected virtual IList<string> GetAdditionalRowValues(DiscoverySample sample, DiscoverySegment segment)
        {
            return null;
        }

        private void Init()
        {
            _discoverySamples = new List<DiscoverySample>();

            // The HDF5 reader is disposed once all samples are read, even if reading throws.
            using (var hdfReader = new Hdf5SegmentCopyNumberReader())
            {
                string fileName = GetCNDataFile();

                hdfReader.Open(fileName);

                IDictionary<Tuple<string, int>, SpecialSNPsData> specialSNPsData = GetSpecialSNPsData();

                foreach (Tuple<string, string> sampleForLoad in SamplesForLoad)
                {
                    List<DiscoverySegment> segments = new List<DiscoverySegment>();

                    SimpleTable data = hdfReader.ReadDataTableToSimpleTable("cn_segment", sampleForLoad.Item1);

                    // A sample with no cn_segment table is skipped entirely and is not counted as
                    // loaded.
                    if (data is null)
                    {
                        continue;
                    }

                    var chrIndex = data.Columns.IndexOf("chr");
                    var startPosIndex = data.Columns.IndexOf("start_position");
                    var stopPosIndex = data.Columns.IndexOf("stop_position");
                    var stateIndex = data.Columns.IndexOf("state");
                    var regionIndex = data.Columns.IndexOf("region");
                    var markerCountIndex = data.Columns.IndexOf("marker_count");
                    // An index of -1 for any column other than log2ratio_median would make the row
                    // access below fail. The median alone is optional and stays NaN when the
                    // column is absent.
                    var medianLog2ratioIndex = data.Columns.IndexOf("log2ratio_median");

                    foreach (object[] row in data.Rows)
                    {
                        // This is the expected copy number unless a special SNP entry overrides
                        // it.
                        int defaultState = 2;
                        var chromosome = (string)row[chrIndex];
                        var startPosition = Convert.ToInt32(row[startPosIndex]);
                        var stopPosition = Convert.ToInt32(row[stopPosIndex]);
                        var state = Convert.ToInt32(row[stateIndex]);
                        // Size counts both ends, so start 100 and stop 199 give 100.
                        var size = stopPosition - startPosition + 1;
                        var region = (string)row[regionIndex];
                        var markerCount = Convert.ToInt32(row[markerCountIndex]);
                        var medianLog2ratio = float.NaN;

                        if (medianLog2ratioIndex != -1)
                        {
                            medianLog2ratio = Convert.ToSingle(row[medianLog2ratioIndex]);
                        }

                        string gender = sampleForLoad.Item2;

                        if (specialSNPsData != null)
                        {
                            var key = new Tuple<string, int>(chromosome, startPosition);

                            SpecialSNPsData specialSNPsPosition;

                            // The lookup uses the chromosome and the exact start position only. A
                            // "male" sample takes copy_male, any other non-null gender takes
                            // copy_female, and a null gender keeps 2.
                            if (specialSNPsData.TryGetValue(key, out specialSNPsPosition))
                            {
                                defaultState = gender == null
                                    ? 2
                                    : gender == "male" ? specialSNPsPosition.copy_male : specialSNPsPosition.copy_female;
                            }
                        }

                        // Segments at the expected state are dropped, for example state 2 with no
                        // special entry, or state 1 for a male sample where copy_male is 1. The
                        // base gain and loss check keeps all other segments.
                        if (state != defaultState && CheckForGainAndLoss(state, defaultState))
                        {
                            DiscoverySegment segment = new DiscoverySegment
                            {
                                Chr = chromosome,
                                StartPosition = startPosition,
                                StopPosition = stopPosition,
                                State = state,
                                MarkerCount = markerCount,
                                Region = region,
                                Size = size,
                                Log2ratioMedian = medianLog2ratio
                            };

                            segments.Add(segment);
                        }
                    }

                    // The sample is added even with no segments, so it still counts as loaded.
                    DiscoverySample discoverSample = new DiscoverySample
                    {
                        SampleName = sampleForLoad.Item1,
                        Segments = segments
                    };

                    _discoverySamples.Add(discoverSample);
                }
            }
        }

        /// <summary>
        /// Takes the first file in the result's CNData folder whose path contains cnv.a5, or null
        /// when none does. When several files match, enumeration order decides which one is used.
        /// </summary>
        protected virtual string GetCNDataFile()
        {
            string path = Path.Combine(AnalysisResult.FilePath, "CNData");
            string fileName = Directory.EnumerateFiles(path).FirstOrDefault(x => x.Contains("cnv.a5"));

            return fileName;
        }

        /// <summary>
        /// Reads the chip type's .specialSNPs file from the array package folder together with the
        /// result's annotation file.
        /// </summary>
        protected virtual IDictionary<Tuple<string, int>, SpecialSNPsData> GetSpecialSNPsData()
        {
            string annotationFile = LibraryService.GetAnnotationFile(AnalysisResult);
            string chipAnnotation = Path.Combine(LibraryService.GetPathByPackage(AnalysisResult.ArrayTypePackageName), $"{AnalysisResult.ChipType}.specialSNPs");

            return SpecialSNPReader.ReadSpecialSNPsFileData(chipAnnotation, annotationFile);
        }

        /// <summary>
        /// The base keeps every state other than the expected one; an override can keep only some
        /// gains or losses.
        /// </summary>
        protected virtual bool CheckForGainAndLoss(int state, int expectedState)
        {
            return true;
        }
    }
}
