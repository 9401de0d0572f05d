/*
 * Parses a tab-delimited sample report from a stream into records of plate barcode, well position
 * and CEL file name. The Samples property parses on first access and caches the result, so the
 * stream is read only once. The line returned by DataAccess.Utils.SkipHeaders is split as the
 * column-name row. The three columns are then located by exact name, and every remaining line
 * becomes one record. The instance owns the stream and closes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckNumberOfPlateAndScans
{
    internal sealed class AxiomSS1Report : IDisposable
    {
        private const char REPORT_VALUES_DELIMITER = '\t';
        private const string COLUMN_NAME_BARCODE = @"zensaro-plate-barcode";
        private const string COLUMN_NAME_CEL_FILES = @"cel_files";
        private const string COLUMN_NAME_WELLPOSITION = @"zensaro-plate-peg-wellposition";

        private readonly Stream _reportStream;

        /// <summary>
        /// Stays null until Samples is first read; after that it holds the fully built list.
        /// </summary>
        private IEnumerable<AxiomSS1ReportSampleInfo> _samples;
        internal IEnumerable<AxiomSS1ReportSampleInfo> Samples
        {
            get
            {
                if (_samples == null)
                    _samples = ReadAllSamples();

                return _samples;
            }
        }

        /// <exception cref="ArgumentNullException"/>
        internal AxiomSS1Report(Stream reportStream)
        {
            // The stream is required up front, so a missing stream fails here rather than on first
            // access to Samples.
            _reportStream = reportStream ?? throw new ArgumentNullException(nameof(reportStream));
        }

        public void Dispose()
        {
            _reportStream?.Dispose();
        }

        private IEnumerable<AxiomSS1ReportSampleInfo> ReadAllSamples()
        {
            // The reader is not disposed here, so the underlying stream is closed only by Dispose.
            var reader = new StreamReader(_reportStream);
            var columnsNames = DataAccess.Utils.SkipHeaders(reader, out _).Split(REPORT_VALUES_DELIMITER);
            ReadSamplesParameters parameters = ConstructParameters(columnsNames);

            return ReadSamples(reader, parameters);
        }

        private ReadSamplesParameters ConstructParameters(string[] columnsNames)
        {
            var barcodeColumnIndex = GetColumnIndexByName(columnsNames, COLUMN_NAME_BARCODE);
            var wellPositionColumnIndex = GetColumnIndexByName(columnsNames, COLUMN_NAME_WELLPOSITION);
            var celFileColumnIndex = GetColumnIndexByName(columnsNames, COLUMN_NAME_CEL_FILES);

            return new ReadSamplesParameters
            {
                BarcodeColumnIndex = barcodeColumnIndex,
                WellPositionColumnIndex = wellPositionColumnIndex,
                CelFileColumnIndex = celFileColumnIndex
            };
        }

        /// <summary>
        /// IndexOf is exact and case-sensitive. It returns the first match when a name repeats, and
        /// -1 when the column is absent, in which case indexing a record with that value throws.
        /// </summary>
        private int GetColumnIndexByName(IEnumerable<string> columnsNames, string name)
        {
            var columnNamesList = new List<string>(columnsNames);
            return columnNamesList.IndexOf(name);
        }

        private IEnumerable<AxiomSS1ReportSampleInfo> ReadSamples(StreamReader reader, ReadSamplesParameters parameters)
        {
            var samples = new List<AxiomSS1ReportSampleInfo>();
            // The whole stream is read eagerly into a list, and each remaining line yields one
            // sample with no filtering.
            while (!reader.EndOfStream)
            {
                var recordValues = reader.ReadLine().Split(REPORT_VALUES_DELIMITER);
                AxiomSS1ReportSampleInfo sample = ConstructSampleInfo(recordValues, parameters);
                
                samples.Add(sample);
            }

            return samples;
        }

        private AxiomSS1ReportSampleInfo ConstructSampleInfo(string[] recordValues, ReadSamplesParameters parameters)
        {
            // For a header "x\tzensaro-plate-barcode" the barcode index is 1, so a data line with
            // only one field throws IndexOutOfRangeException here.
            var barcode = recordValues[parameters.BarcodeColumnIndex];
            var wellPosition = recordValues[parameters.WellPositionColumnIndex];
            var celFile = recordValues[parameters.CelFileColumnIndex];
            
            return new AxiomSS1ReportSampleInfo
            {
                Barcode = barcode,
                WellPosition = wellPosition,
                CelFile = celFile
            };
        }

        /// <summary>
        /// Holds the column positions found once in the header, so each data line is indexed
        /// directly.
        /// </summary>
        private struct ReadSamplesParameters
        {
            public int BarcodeColumnIndex { get; set; }

            public int WellPositionColumnIndex { get; set; }

            public int CelFileColumnIndex { get; set; }
        }
    }
}
