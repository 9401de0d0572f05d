/*
 * Builds the rows of the CN discovery segments table from the cnv HDF5 file. Init reads each
 * requested sample's cn_segment table and keeps only segments whose copy-number state differs from
 * the neutral state for that position and sex. GetStream writes the kept segments as tab-separated
 * text for the analysis result's segments reader. The parsed columns are shifted right behind a
 * Sample Filename column, only rows for the selected IDs are kept, and each kept row is numbered
 * from 1.
 */
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using AGATHA_Library.DataAccess.TextFile;
using AGATHA_ResultViews.PcaGraph.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace AGATHA_ResultViews.Table
{
    public class CNDiscoverySegmentsTableReader : CollectionTableReader
    {
        private readonly IAnalysisResult _analysisResult;
        private List<Tuple<string, string>> _samplesForLoad;
        private readonly ILibraryService _libraryService;
        /// <summary>
        /// Filled by Init and read by GetStream, so Init must run first.
        /// </summary>
        private List<DiscoverySample> _discoverySamples;

        #region Constructors
        public CNDiscoverySegmentsTableReader(IAnalysisResult analysisResult, IList<string> selectedSamples, List<Tuple<string, string>> samplesForLoad, ILibraryService libraryService)
            : base("Id")
        {
            _analysisResult = analysisResult;
            // A null selection becomes an empty list, so IdKeys is never null and an empty
            // selection filters out every row.
            IdKeys = new ReadOnlyCollection<string>(selectedSamples ?? new List<string>());
            _samplesForLoad = samplesForLoad;
            _libraryService = libraryService;
        }
        #endregion Constructors

        #region Properties
        public IReadOnlyList<string> IdKeys { get; }
        #endregion Properties

        #region Overrides
        protected override void InitializeReader()
        {
            Init();

            Stream stream = GetStream();
            ITableReaderEx tableReader = _analysisResult.GetCNDiscoverySegmentsTableReader(stream);
            tableReader.Initialize();

            int originalColumnCount = tableReader.Columns.Length;
            int columnCount = originalColumnCount + 1;
            Columns = new ITableColumn[columnCount];
            // Column 0 is the added Sample Filename column, filled from each inner row's ID.
            Columns[0] = new TableColumn<string>("Sample Filename", "Sample Filename", 0);
            for (int i = 0; i < originalColumnCount; i++)
            {
                ITableColumn originalColumn = tableReader.Columns[i];
                // Each inner column i moves to slot i + 1 with its index raised by one; for
                // example, inner column 0 becomes column 1.
                Columns[i + 1] = CreateTableColumn(originalColumn.Name, originalColumn.Type, originalColumn.ColumnIndex + 1, originalColumn.DisplayName);
            }
            int curId = 0;
            for (int i = 0; i < tableReader.RowCount; i++)
            {
                ITableRow row = tableReader.Rows[i];
                // Row IDs are compared with ordinal string equality, and rows for samples outside
                // IdKeys are skipped.
                if (IdKeys == null || IdKeys.Any(key => string.Equals(row.ID, key)))
                {
                    object[] columnValues = new object[columnCount];
                    columnValues[0] = row.ID;
                    for (int j = 0; j < originalColumnCount; j++)
                        columnValues[j + 1] = ((object[])row.ColumnValues)[j];
                    // IDs are 1-based strings while the row index is 0-based: the first kept row
                    // gets ID "1" and index 0.
                    _rows.Add(new TableRow((curId + 1).ToString(@"D"), columnValues, curId++));
                }
            }
            // The base initialization runs only after Columns and _rows are filled.
            base.InitializeReader();
        }

        private Stream GetStream()
        {
            List<string> values = new List<string>();
            // The header order here fixes the column order of the generated text, independent of
            // the default view order.
            List<string> columnNames = new List<string> { "Sample Filename", "Chromosome", "Region", "Size", "State", "Start Position", "Stop Position", "Marker Count" };
            values.Add(string.Join("\t", columnNames));
            foreach(DiscoverySample discoverySample in _discoverySamples)
            {
                foreach(DiscoverySegment discoverySegment in discoverySample.Segments)
                {
                    List<string> segmentColumnValues = new List<string> { discoverySample.SampleName, discoverySegment.Chr, discoverySegment.Region, discoverySegment.Size.ToString(), discoverySegment.State.ToString(), discoverySegment.StartPosition.ToString(), discoverySegment.StopPosition.ToString(), discoverySegment.MarketCount.ToString() };
                    string segmentLine = string.Join("\t", segmentColumnValues);
                    values.Add(segmentLine);
                }
            }
            // Lines are joined with "\n", header first, and encoded as UTF-8 into an in-memory
            // stream.
            return new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", values)));
        }

        private void Init()
        {
            _discoverySamples = new List<DiscoverySample>();

            using (Hdf5SegmentCopyNumberReader hdf5Reader = new Hdf5SegmentCopyNumberReader())
            {
                // Uses the first file under the result's CNData folder whose path contains cnv.a5.
                string fileName = Directory.EnumerateFiles(Path.Combine(_analysisResult.FilePath, @"CNData")).FirstOrDefault(x => x.Contains("cnv.a5"));
                hdf5Reader.Open(fileName);

                string libraryCdfFileName = _libraryService.GetAnnotationFile(_analysisResult);

                // Special marker data comes from the array package's .specialSNPs file and is
                // keyed by chromosome and start position.
                var specialMarkersDict = SpecialSNPReader.ReadSpecialSNPsFileData(Path.Combine(_libraryService.GetPathByPackage(_analysisResult.ArrayTypePackageName), $@"{_analysisResult.ArrayTypePackageName}{@".specialSNPs"}"), libraryCdfFileName);
                foreach (var sampleForLoad in _samplesForLoad)
                {
                    List<DiscoverySegment> discoverySegments = new List<DiscoverySegment>();

                    // Each sample's segments are read from the cn_segment table under its sample
                    // ID.
                    Zensaro.Data.Hdf5.SimpleTable table = hdf5Reader.ReadDataTableToSimpleTable(@"cn_segment", sampleForLoad.Item1);

                    int chrIdx = table.Columns.IndexOf(@"chr");
                    int startPositionIdx = table.Columns.IndexOf(@"start_position");
                    int stopPositionIdx = table.Columns.IndexOf(@"stop_position");
                    int stateIdx = table.Columns.IndexOf(@"state");
                    int regionIdx = table.Columns.IndexOf(@"region");
                    int markerCountIdx = table.Columns.IndexOf(@"marker_count");

                    foreach (object[] row in table.Rows)
                    {
                        // Copy number 2 is the neutral state unless a special marker overrides it.
                        int state_neutral = 2;
                        string chr = (string)row[chrIdx];
                        int start_position = Convert.ToInt32(row[startPositionIdx]);
                        int stop_position = Convert.ToInt32(row[stopPositionIdx]);
                        int state = Convert.ToInt32(row[stateIdx]);
                        // Size counts both ends inclusively: start 100 and stop 199 give 100.
                        int size = stop_position - start_position + 1;
                        string region = (string)row[regionIdx];
                        int markerCount = Convert.ToInt32(row[markerCountIdx]);
                        string sex = sampleForLoad.Item2;

                        if(specialMarkersDict != null)
                        {
                            if(specialMarkersDict.TryGetValue(new Tuple<string, int>(chr, start_position), out SpecialSNPsData specialMarkerData))
                            {
                                // For a special marker, a null sex keeps 2, "male" uses copy_male,
                                // and any other non-null value uses copy_female.
                                state_neutral = sex == null ? 2 : sex == "male" ? specialMarkerData.copy_male : specialMarkerData.copy_female;
                            }
                        }
                        
                        // Only non-neutral segments are kept. For example, state 2 with no special
                        // marker is dropped, while state 1 or 3 is kept.
                        if(state != state_neutral)
                        {
                            discoverySegments.Add(new DiscoverySegment
                            {
                                Chr = chr,
                                StartPosition = start_position,
                                StopPosition = stop_position,
                                State = state,
                                MarketCount = markerCount,
                                Region = region,
                                Size = size
                            });
                        }
                    }

                    // A sample is added even when none of its segments were kept, with an empty
                    // list.
                    _discoverySamples.Add(new DiscoverySample
                    {
                        SampleName = sampleForLoad.Item1,
                        Segments = discoverySegments
                    });
                }
            }
        }
        #endregion Overrides
    }
}
