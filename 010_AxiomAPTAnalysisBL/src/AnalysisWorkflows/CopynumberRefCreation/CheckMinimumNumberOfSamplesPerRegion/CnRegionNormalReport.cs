/*
 * Holds the per-region report models and writes them as a tab-separated text file: a header row
 * with five column names, then one row per model in enumeration order, with the availability
 * status written as Pass or Fail. It also reports whether any region failed, which the per-region
 * check uses to decide whether to terminate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.CheckMinimumNumberOfSamplesPerRegion
{
    internal sealed class CnRegionNormalReport
    {
        #region Constants
        private const string COLUMN_NAME_CN_REGION = "CN_Region";
        private const string COLUMN_NAME_NORMAL_CN_STATE = "normal CN_State";
        private const string COLUMN_NAME_MINIMUM_NORMAL_SAMPLES = "minimum_normal_samples";
        private const string COLUMN_NAME_AVAILABLE_NORMAL_SAMPLES = "available_normal_samples";
        private const string COLUMN_NAME_SAMPLE_AVAILABILITY_STATUS = "Sample availability status";
        #endregion

        #region Fields
        /// <summary>
        /// Enumerated once by Write and again by the failure check, so the sequence passed in must
        /// give the same items on each pass.
        /// </summary>
        private readonly IEnumerable<CnRegionNormalReportModel> _models;
        #endregion

        #region Constructor
        public CnRegionNormalReport(IEnumerable<CnRegionNormalReportModel> models)
        {
            _models = models ?? throw new ArgumentNullException(nameof(models));
        }
        #endregion

        #region Public methods
        internal void Write(string filePath)
        {
            var sb = new StringBuilder();

            var header = ConstructHeader();
            sb.AppendLine(header);

            foreach (var model in _models)
            {
                var line = StringifyModel(model);
                sb.AppendLine(line);
            }

            var content = sb.ToString();
            // WriteAllText replaces any existing file at the path.
            File.WriteAllText(filePath, content);
        }

        internal bool ReportNormalStateCountNotSatisfied()
        {
            // True when at least one region has fewer available normal samples than its minimum;
            // an empty model list gives false.
            return _models.Any(x => x.SampleAvailabilityStatus == false);
        }
        #endregion

        #region Utility
        private string ConstructHeader()
        {
            var header = COLUMN_NAME_CN_REGION + "\t" + COLUMN_NAME_NORMAL_CN_STATE + "\t" + COLUMN_NAME_MINIMUM_NORMAL_SAMPLES + "\t"
                + COLUMN_NAME_AVAILABLE_NORMAL_SAMPLES + "\t" + COLUMN_NAME_SAMPLE_AVAILABILITY_STATUS;
            return header;
        }

        private string StringifyModel(CnRegionNormalReportModel model)
        {
            var regionName = model.CnRegionName;
            var normalCnState = model.NormalCNState;
            var minimumNormalSamples = model.MinimumNormalSamples;
            var availableNormalSamples = model.AvailableNormalSamples;
            var availabilityStatus = model.SampleAvailabilityStatus ? "Pass" : "Fail";

            // Example: region R1 with normal state 2, minimum 5 and 3 available becomes
            // "R1\t2\t5\t3\tFail".
            var line = regionName + "\t" + normalCnState + "\t" + minimumNormalSamples + "\t" + availableNormalSamples + "\t" + availabilityStatus;
            return line;
        }
        #endregion
    }
}
