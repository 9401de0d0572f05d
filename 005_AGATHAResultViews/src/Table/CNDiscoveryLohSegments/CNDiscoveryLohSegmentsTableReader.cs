/*
 * Builds a table of loss-of-heterozygosity segments for a set of selected samples. Initialize
 * stores the analysis result and the sample names. Init then reads each sample's "loh_segment"
 * table from the first "cnv.a5" file under the result's CNData folder. GetStream writes those
 * segments as tab-separated text, and the analysis result parses that text into a table reader.
 * Its rows are copied into this reader behind a leading "Sample Filename" column. Subclasses can
 * add columns, choose another data file or drop segments through the virtual hooks.
 */
using DataAccess;
using DataAccess.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AGATHA_ResultViews.PcaGraph.Data;
using DataAccess.Services;
using Zensaro.Data.Hdf5;
using System.Text;

namespace AGATHA_ResultViews.Table.CNDiscoveryLohSegments
{
    public class CNDiscoveryLohSegmentsTableReader : CollectionTableReader, ICNDiscoveryLohSegmentsTableReader
    {
        /// <summary>
        /// Filled by Init with one entry per selected sample that had a segment table. Callers
        /// compare its count with the request to detect missing samples.
        /// </summary>
        private List<DiscoveryLohSample> _discoveryLohSamples;

        protected IAnalysisResult AnalysisResult { get; private set; }

        /// <summary>
        /// Zero until Initialize has run; LoadedSampleNames is null in that state.
        /// </summary>
        public int LoadedSamplesCount => _discoveryLohSamples?.Count ?? 0;

        public IReadOnlyList<string> LoadedSampleNames => 
            _discoveryLohSamples?.Select(sample => sample.SampleName).ToList().AsReadOnly();

        public CNDiscoveryLohSegmentsTableReader() {}

        public IList<string> IdKeys { get; protected set; }

        /// <summary>
        /// Order matters. IdKeys must be set before Init, which iterates it, and Init must run
        /// before GetStream, which reads what Init collected. A null selection becomes an empty
        /// list, which gives headers and no rows.
        /// </summary>
        public void Initialize(IAnalysisResult analysisResult, IList<string> selectedSamples)
        {
            AnalysisResult = analysisResult;
            IdKeys = new ReadOnlyCollection<string>(selectedSamples ?? new List<string>());
            Initialize("Id");

            Init();

            Stream stream = GetStream();
            ITableReaderEx segmentsReader = AnalysisResult.GetCNDiscoveryLohSegmentsTableReader(stream);

            // Parsed columns are shifted right by one, so parsed column i becomes column i + 1 and
            // index 0 is reserved for the sample filename.
            int originalColumnCount = segmentsReader.Columns.Length;
            int columnCount = originalColumnCount + 1;
            Columns = new ITableColumn[columnCount];
            Columns[0] = new TableColumn<string>("Sample Filename", "Sample Filename", 0);

            for (int i = 0; i < originalColumnCount; i++)
            {
                ITableColumn column = segmentsReader.Columns[i];
                Columns[i + 1] = CreateTableColumn(column.Name, column.Type, column.ColumnIndex + 1, column.DisplayName);
            }

            int index2 = 0;
            // Only rows whose ID equals a selected name (ordinal, case-sensitive) are kept. Kept
            // rows are numbered consecutively: three kept rows get IDs "1", "2", "3" with indices
            // 0, 1, 2, even if rows between them were skipped.
            for (int i = 0; i < segmentsReader.RowCount; i++)
            {
                ITableRow row = segmentsReader.Rows[i];
                if (IdKeys == null || IdKeys.Any(key => string.Equals(row.ID, key)))
                {
                    object[] values = new object[columnCount];
                    values[0] = row.ID;

                    for (int j = 0; j < originalColumnCount; j++)
                    {
                        values[j + 1] = row.ColumnValues[j];
                    }
                    _rows.Add(new TableRow((index2 + 1).ToString("D"), values, index2++));
                }
            }

            // Taken after every row is added, so enumeration covers the full list.
            _rowEnum = _rows.GetEnumerator();
        }

        /// <summary>
        /// Produces UTF-8 text with one header line, then one line per segment of each sample,
        /// joined by "\n". Extra row values must match the extra column names in count and order to
        /// keep the field count aligned with the header.
        /// </summary>
        private Stream GetStream()
        {
            List<string> lines = new List<string>();
            List<string> headers = new List<string> {"Sample Filename", "Chromosome", "Size", "LOH", "Start Position", "Stop Position", "Marker Count" };

            IList<string> additionalHeaders = GetAdditionalColumnNames();
            if (additionalHeaders != null && additionalHeaders.Any())
            {
                headers.AddRange(additionalHeaders);
            }

            lines.Add(string.Join("\t", headers));

            foreach (DiscoveryLohSample sample in _discoveryLohSamples)
            {
                foreach (DiscoveryLohSegment segment in sample.Segments)
                {
                    List<string> values = new List<string> {sample.SampleName, segment.Chr, segment.Size.ToString(), segment.State.ToString(), segment.StartPosition.ToString(), segment.StopPosition.ToString(), segment.MarkerCount.ToString()};

                    IList<string> additionalValues = GetAdditionalRowValues(sample, segment);
                    if (additionalValues != null && additionalValues.Any())
                    {
                        values.AddRange(additionalValues);
                    }

                    string line = string.Join("\t", values);
                    lines.Add(line);
                }
            }

            return new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
        }

        /// <summary>
        /// Extra header names go after the seven fixed ones; null or empty adds none.
        /// </summary>
        protected virtual IList<string> GetAdditionalColumnNames()
        {
            return null;
        }

        /// <summary>
        /// Called once per segment; null or empty adds nothing.
        /// </summary>
        protected virtual IList<string> GetAdditionalRowValues(DiscoveryLohSample sample, DiscoveryLohSegment segment)
        {
            return null;
        }

        /// <summary>
        /// Reads one table per selected name, in selection order. A sample whose table comes back
        /// null is skipped, which lowers LoadedSamplesCount below the number requested. A sample
        /// whose segments all fail CheckValidity is still added with an empty list.
        /// </summary>
        private void Init()
        {
            _discoveryLohSamples = new List<DiscoveryLohSample>();

            using (Hdf5SegmentCopyNumberReader reader = new Hdf5SegmentCopyNumberReader())
            {
                string path = GetCNDataFile();
                reader.Open(path);

                foreach (string sampleName in IdKeys)
                {
                    List<DiscoveryLohSegment> segmentsResult = new List<DiscoveryLohSegment>();
                    
                    SimpleTable segmentTable = reader.ReadDataTableToSimpleTable("loh_segment", sampleName);
                    if (segmentTable == null)
                    {
                        continue;
                    }

                    int chromosomeIndex = segmentTable.Columns.IndexOf("chr"); //chromosome
                    int startIndex = segmentTable.Columns.IndexOf("start_position"); //start position
                    int stopIndex = segmentTable.Columns.IndexOf("stop_position"); //stop position
                    int lohIndex = segmentTable.Columns.IndexOf("loh"); //loh (0,1)
                    int countIndex = segmentTable.Columns.IndexOf("marker_count"); //marker count

                    foreach (object[] row in segmentTable.Rows)
                    {
                        string chromosome = (string)row[chromosomeIndex];

                        // Convert.ToInt32 accepts any stored numeric type and throws if the value
                        // does not fit in an int.
                        int start = Convert.ToInt32(row[startIndex]);
                        int stop = Convert.ToInt32(row[stopIndex]);
                        int loh = Convert.ToInt32(row[lohIndex]);
                        // Inclusive length: start 1000 and stop 1999 give 1000.
                        int size = stop - start + 1;
                        int markerCount = Convert.ToInt32(row[countIndex]);

                        DiscoveryLohSegment segment = new DiscoveryLohSegment
                        {
                            Chr = chromosome,
                            StartPosition = start,
                            StopPosition = stop,
                            MarkerCount = markerCount,
                            State = loh,
                            Size = size
                        };

                        if (CheckValidity(segment))
                        {
                            segmentsResult.Add(segment);
                        }
                    }

                    _discoveryLohSamples.Add(new DiscoveryLohSample
                    {
                        SampleName = sampleName,
                        Segments = segmentsResult
                    });
                }
            }
        }

        /// <summary>
        /// Returns the first file in &lt;result path&gt;/CNData whose path contains "cnv.a5", or
        /// null if none matches. EnumerateFiles throws if the folder is absent.
        /// </summary>
        protected virtual string GetCNDataFile()
        {
            return Directory.EnumerateFiles(Path.Combine(AnalysisResult.FilePath, "CNData")).FirstOrDefault(x => x.Contains("cnv.a5"));
        }

        /// <summary>
        /// The base keeps every segment.
        /// </summary>
        protected virtual bool CheckValidity(DiscoveryLohSegment segment)
        {
            return true;
        }
    }
}
