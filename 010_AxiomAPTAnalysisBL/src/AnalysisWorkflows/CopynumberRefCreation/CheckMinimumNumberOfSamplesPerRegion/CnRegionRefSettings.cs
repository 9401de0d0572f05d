/*
 * Parses the tab-delimited region reference settings from a stream into region rows, finding the
 * CN_Region, normal_cn_state and min_count_normal_cn_state columns by header name. Parsing happens
 * once, on the first Read, and the list is cached for later calls. The object owns the stream and
 * disposes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class CnRegionRefSettings : IDisposable
    {
        #region Constants
        private const char ROW_DELIMITER = '\t';
        private const string COLUMN_NAME_CN_REGION = "CN_Region";
        private const string COLUMN_NAME_NORMAL_CN_STATE = "normal_cn_state";
        private const string COLUMN_NAME_MIN_COUNT_NORMAL_CN_STATE = "min_count_normal_cn_state";
        #endregion

        #region Properties
        /// <summary>
        /// Null until the first Read; after that, Read returns this list without touching the
        /// stream.
        /// </summary>
        private IEnumerable<CnRegion> CnRegionSettings { get; set; }
        #endregion

        #region Fields
        private readonly Stream _cnRegionRefSettingsStream;
        #endregion

        #region Constructor
        internal CnRegionRefSettings(Stream cnRegionRefSettingsStream)
        {
            _cnRegionRefSettingsStream = cnRegionRefSettingsStream ?? throw new ArgumentNullException(nameof(cnRegionRefSettingsStream));
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Disposing also closes the stream the caller passed in.
            _cnRegionRefSettingsStream?.Dispose();
        }
        #endregion

        #region Read
        internal IEnumerable<CnRegion> Read()
        {
            if (CnRegionSettings == null)
            {
                CnRegionSettings = ReadAllCnRegionSettings();
            }
            return CnRegionSettings;
        }

        private IEnumerable<CnRegion> ReadAllCnRegionSettings()
        {
            var cnRegionSettingsReader = new StreamReader(_cnRegionRefSettingsStream);

            // The line returned by Utils.SkipHeaders is split as the column header row; its out
            // value is discarded.
            var columns = Utils.SkipHeaders(cnRegionSettingsReader, out var _).Split(ROW_DELIMITER);

            var cnRegionColumnIndex = GetColumnIndex(columns, COLUMN_NAME_CN_REGION);
            var normalCnStateColumnIndex = GetColumnIndex(columns, COLUMN_NAME_NORMAL_CN_STATE);
            var minCountNormalCnState = GetColumnIndex(columns, COLUMN_NAME_MIN_COUNT_NORMAL_CN_STATE);

            var cnRegionModels = new List<CnRegion>();

            // Rows are read until end of stream or the first blank line, and anything after a
            // blank line is ignored.
            while (!cnRegionSettingsReader.EndOfStream)
            {
                var cnRegionSettingsLine = cnRegionSettingsReader.ReadLine();
                if (string.IsNullOrWhiteSpace(cnRegionSettingsLine))
                {
                    break;
                }

                var record = cnRegionSettingsLine.Split(ROW_DELIMITER);

                var cnRegionModel = ConstructRegionModel(record, cnRegionColumnIndex, normalCnStateColumnIndex, minCountNormalCnState);
                cnRegionModels.Add(cnRegionModel);
            }
            return cnRegionModels;
        }

        private int GetColumnIndex(string[] columnNames, string columnName)
        {
            var columnNameList = new List<string>(columnNames);
            // The lookup is exact and case-sensitive, and it gives -1 for a missing column;
            // indexing a record with -1 then throws.
            return columnNameList.IndexOf(columnName);
        }

        private CnRegion ConstructRegionModel(string[] record, int cnRegionColumnIndex, int normalCnStateColumnIndex, int minCountNormalCnState)
        {
            var cnRegionName = record[cnRegionColumnIndex];
            var normalCnState = record[normalCnStateColumnIndex];
            // Each record needs at least as many fields as the highest column index; a shorter row
            // throws IndexOutOfRangeException.
            var minCountNormalCnStates = record[minCountNormalCnState];

            return new CnRegion(cnRegionName, normalCnState, minCountNormalCnStates);
        }
        #endregion
    }
}
