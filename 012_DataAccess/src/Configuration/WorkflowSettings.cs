using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.Constants;
using Newtonsoft.Json;

namespace DataAccess.Configuration
{
    /// <summary>
    /// Limits used by the copy number reference creation workflows.
    /// </summary>
    public class CNRefCreationWorkflowSettings
    {
        public CNRefCreationWorkflowSettings()
        {
            MaxPlateCount = 1;
            MaxScanCount = 1;
            MinPassedSamplesCount = WorkflowInfoConstants.minSamplesForRefCreation;
            MaxConfidenceThreshold = 0.15f;
            MinMatchedWellsRate = 90;
            MinMatchedSamplesRate = 90;
            HmThreshold = 3;
            MinCnqcPassRate = 95;
        }

        /// <summary>
        /// Most plates (distinct barcodes) allowed in one run.
        /// </summary>
        [JsonProperty("max_plate_count")]
        public int MaxPlateCount { get; set; }

        /// <summary>
        /// Most CEL files allowed for one well.
        /// </summary>
        [JsonProperty("max_scan_count")]
        public int MaxScanCount { get; set; }

        [JsonProperty("min_passed_samples_count")]
        public int MinPassedSamplesCount { get; set; }

        /// <summary>
        /// Signature SNP calls with a confidence at or above this value count as missing.
        /// </summary>
        [JsonProperty("max_confidence_threshold")]
        public float MaxConfidenceThreshold { get; set; }

        /// <summary>
        /// Percent of samples that must be in their expected wells.
        /// </summary>
        [JsonProperty("min_matched_wells_rate")]
        public float MinMatchedWellsRate { get; set; }

        /// <summary>
        /// Percent of CEL files that must match an expected sample.
        /// </summary>
        [JsonProperty("min_matched_samples_rate")]
        public float MinMatchedSamplesRate { get; set; }

        /// <summary>
        /// Largest signature mismatch count for a sample match.
        /// </summary>
        [JsonProperty("hm_threshold")]
        public float HmThreshold { get; set; }

        /// <summary>
        /// Percent of the tested samples that must pass CN QC.
        /// </summary>
        [JsonProperty("min_cnqc_pass_rate")]
        public float MinCnqcPassRate { get; set; }
    }

    /// <summary>
    /// Settings of the workflows, read from workflowSettings.json in the application folder. The
    /// root object holds the defaults; an entry of "workflows" named after a workflow (its
    /// WorkflowName) overrides them for that workflow:
    /// { "cn_ref_settings": {...}, "workflows": { "initial_copynumber_ref_creation": { "cn_ref_settings": {...} } } }
    /// Values missing from the file keep their defaults.
    /// </summary>
    public class WorkflowSettings
    {
        public WorkflowSettings()
        {
            CNRefSettings = new CNRefCreationWorkflowSettings();
        }

        [JsonProperty("cn_ref_settings")]
        public CNRefCreationWorkflowSettings CNRefSettings { get; set; }

        [JsonProperty("workflows")]
        public Dictionary<string, WorkflowSettings> Workflows { get; set; }

        /// <summary>
        /// The settings that apply to the workflow. A missing file gives the defaults.
        /// </summary>
        public static WorkflowSettings Load(string path, IWorkflowInfo workflow)
        {
            if (!File.Exists(path))
                return new WorkflowSettings();

            var json = File.ReadAllText(path);
            var settings = JsonConvert.DeserializeObject<WorkflowSettings>(json) ?? new WorkflowSettings();
            var name = workflow?.WorkflowMode?.WorkflowName;
            if (settings.Workflows != null && name != null)
            {
                var key = settings.Workflows.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (key != null)
                {
                    // The workflow's entry is read over the defaults of the root object, so it
                    // needs to list only the values it changes.
                    var root = Newtonsoft.Json.Linq.JObject.Parse(json);
                    var result = new WorkflowSettings();
                    JsonConvert.PopulateObject(root["cn_ref_settings"]?.ToString() ?? "{}", result.CNRefSettings);
                    var entry = root["workflows"]?[key]?["cn_ref_settings"];
                    if (entry != null)
                        JsonConvert.PopulateObject(entry.ToString(), result.CNRefSettings);
                    return result;
                }
            }
            settings.Workflows = null;
            return settings;
        }
    }
}
