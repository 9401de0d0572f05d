using System;
using System.Collections.Generic;
using System.ComponentModel;
using DataAccess.Configuration;
using Newtonsoft.Json;

namespace DataAccess
{
    /// <summary>
    /// A step of an analysis configuration with its analysis files. WorkflowKeys names the
    /// workflows the step belongs to; legacy configurations have none (null).
    /// </summary>
    public class Step : IStep
    {
        public Step()
        {
            Visible = true;
            AnalysisFiles = new List<AnalysisFile>();
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("display")]
        public string Display { get; set; }

        [JsonProperty("visible")]
        [DefaultValue(true)]
        public bool Visible { get; set; }

        [JsonProperty("workflow_keys")]
        [DefaultValue(null)]
        public List<string> WorkflowKeys { get; set; }

        [JsonProperty("analysis_files")]
        public List<AnalysisFile> AnalysisFiles { get; set; }

        /// <summary>
        /// The step type whose name matches stepName, ignoring case; null for any other name.
        /// </summary>
        public static StepEnum? GetLegacyName(string stepName)
        {
            if (stepName == null)
                return null;
            foreach (StepEnum item in Enum.GetValues(typeof(StepEnum)))
            {
                if (stepName.Equals(item.GetAttribute<StepTypeAttribute>().Name, StringComparison.OrdinalIgnoreCase))
                    return item;
            }
            return null;
        }
    }
}
