/*
 * Parses the tab-delimited fixed copy number region calls from a stream into one model per row,
 * finding the cel_files, CN_Region and CN_State columns by header name. Unlike the region settings
 * reader, it takes the very first line as the header, with no header-skipping step. The parse runs
 * on the first Read and its list is cached; the object owns the stream and disposes it.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class FixedCnRegionCalls : IDisposable
    {
        #region Constants
        private const char ROW_DELIMITER = '\t';
        private const string COLUMN_NAME_SAMPLE = "cel_files";
        private const string COLUMN_NAME_CN_REGION = "CN_Region";
        private const string COLUMN_NAME_CN_STATE = "CN_State";
        #endregion

        #region Properties
        /// <summary>
        /// Null until the first Read, then returned as is on every later call.
        /// </summary>
        private IEnumerable<FixedCnRegionCallModel> FixedCnRegionCallModels { get; set; }
        #endregion

        #region Fields
        private readonly Stream _fixedCnRegionCallsStream;
        #endregion

        #region Constructor
        internal FixedCnRegionCalls(Stream fixedCnRegionCallsStream)
        {
            _fixedCnRegionCallsStream = fixedCnRegionCallsStream ?? throw new ArgumentNullException(nameof(fixedCnRegionCallsStream));
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            _fixedCnRegionCallsStream?.Dispose();
        }
        #endregion

        #region Read
        internal IEnumerable<FixedCnRegionCallModel> Read()
        {
            if (FixedCnRegionCallModels == null)
            {
                FixedCnRegionCallModels = ReadAllFixedCnRegionCalls();
            }
            return FixedCnRegionCallModels;
        }

        private IEnumerable<FixedCnRegionCallModel> ReadAllFixedCnRegionCalls()
        {
            var fixedCnRegionCallsReader = new StreamReader(_fixedCnRegionCallsStream);

            // The first line must be the header. For an empty stream, ReadLine returns null and
            // the Split call throws.
            var columns = fixedCnRegionCallsReader.ReadLine().Split(ROW_DELIMITER);

            var sampleColumnIndex = GetColumnIndex(columns, COLUMN_NAME_SAMPLE);
            var cnRegionColumnIndex = GetColumnIndex(columns, COLUMN_NAME_CN_REGION);
            var cnStateColumnIndex = GetColumnIndex(columns, COLUMN_NAME_CN_STATE);

            var cnRegionModels = new List<FixedCnRegionCallModel>();

            // Reading stops at end of stream or at the first blank line, so rows after a blank
            // line are dropped.
            while (!fixedCnRegionCallsReader.EndOfStream)
            {
                var fixedCnRegionCallsLine = fixedCnRegionCallsReader.ReadLine();
                if (string.IsNullOrWhiteSpace(fixedCnRegionCallsLine))
                {
                    break;
                }

                var record = fixedCnRegionCallsLine.Split(ROW_DELIMITER);

                var cnRegionModel = ConstructModel(record, sampleColumnIndex, cnRegionColumnIndex, cnStateColumnIndex);
                cnRegionModels.Add(cnRegionModel);
            }
            return cnRegionModels;
        }

        private int GetColumnIndex(string[] columnNames, string columnName)
        {
            var columnNameList = new List<string>(columnNames);
            // Exact, case-sensitive match. A missing column yields -1, and building a model with
            // it throws when the record is indexed.
            return columnNameList.IndexOf(columnName);
        }

        /// <summary>
        /// Values are kept as read, without trimming, so spaces around a sample name would stop it
        /// matching the passed sample list.
        /// </summary>
        private FixedCnRegionCallModel ConstructModel(string[] record, int sampleColumnIndex, int cnRegionColumnIndex, int cnStateColumnIndex)
        {
            var sampleName = record[sampleColumnIndex];
            var cnRegionName = record[cnRegionColumnIndex];
            var cnState = record[cnStateColumnIndex];

            return new FixedCnRegionCallModel
            {
                SampleName = sampleName,
                CnRegion = cnRegionName,
                CnState = cnState,
            };
        }
        #endregion
    }
}
