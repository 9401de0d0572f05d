/*
 * Reads and writes a JSON threshold configuration, in which a file holds categories
 * (ThresholdStep) and each category holds a list of Threshold objects. LoadConfig deserializes
 * with Json.NET and then rejects any Version not in ValidVersionsForRead. Save first normalises
 * Version through DetermineVersion and then writes indented JSON. The converter classes are
 * attached through JsonConverter attributes and deserialize each list property into a new concrete
 * list. The static GetStep and GetThreshold helpers look up categories and thresholds by position
 * or by case-insensitive name, and return null instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace DataAccess
{
    /// <summary>
    /// Used to group a list of thresholds by category ex QC, Results, General
    /// </summary>
    public class ThresholdStep
    {
        /// <summary>
        /// Thresholds starts as an empty list, so a step built in code can be filled at once. On
        /// read, the property's converter assigns a newly deserialized list instead.
        /// </summary>
        public ThresholdStep()
        {
            Thresholds = new List<Threshold>();
        }

        [JsonProperty("name")]
        [Description("Name of the category as used by analysis workflow and internals of the UI.")]
        public string Name { get; set; }

        [JsonProperty("display")]
        [Description("Display name of the category/section displayed in the UI.")]
        public string Display { get; set; }

        [JsonProperty("thresholds"), JsonConverter(typeof(ConcreteTypeConverterThresholds<List<Threshold>>))]
        [Description("List of threshold objects for the given category/section...")]
        public List<Threshold> Thresholds { get; set; }

        /// <summary>
        /// LoadConfig uses DefaultValueHandling.IgnoreAndPopulate, so a category without a
        /// workflowKeys entry gets this DefaultValue of null. Save ignores nulls, so a null list is
        /// left out of the written file.
        /// </summary>
        [JsonProperty("workflowKeys"), JsonConverter(typeof(ConcreteTypeConverterThresholds<List<string>>))]
        [DefaultValue(null)]
        [Description("List of workflows that the category is to be displayed for...")]
        public List<string> WorkflowKeys { get; set; }
    }

    /// <summary>
    /// Class for converting json string to c# list object
    ///   to facilitate transforming legacy config file 
    ///   into new format
    /// </summary>
    public class ConcreteTypeConverterThresholdsOperands<TConcrete> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// An explicit JSON null, or a null result, becomes a one-item list holding "≥", so callers
        /// always get at least one operand.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            List<string> operands = serializer.Deserialize<List<string>>(reader);
            if (operands == null)
            {
                operands = new List<string>();
                operands.Add("≥");
            }
            return operands;
        }
    }

    public class ConcreteTypeConverterThresholds<TConcrete> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }

        /// <summary>
        /// existingValue and objectType are ignored, so the property always receives a fresh
        /// TConcrete built from the JSON.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            return serializer.Deserialize<TConcrete>(reader);
        }
    }

    /// <summary>
    /// Wrapper for apt.thr threshold configuration file.
    /// Allows reading of the configuration file and writing of a configuration file.
    /// Provides helper properties/methods for accessing step configurations and threshold config per step.
    /// </summary>
    public class ThresholdConfiguration
    {
        /// <summary>
        /// Versions accepted for both reading and saving. Save rewrites any version outside this
        /// set to CURRENT_VERSION_LEGACY.
        /// </summary>
        private const string CURRENT_VERSION_LEGACY = "1.0.0";
        private const string CURRENT_VERSION_MA_5_0_0 = "1.1.0";
        private const string CURRENT_VERSION_MA_5_0_1 = "1.1.1";
        private const string CURRENT_VERSION_MA_5_2_0 = "1.1.2";
        private const string CURRENT_VERSION_MA_5_3_0 = "1.1.3";

        private static List<string> ValidVersions = new List<string>() { CURRENT_VERSION_LEGACY, CURRENT_VERSION_MA_5_0_0, CURRENT_VERSION_MA_5_0_1, CURRENT_VERSION_MA_5_2_0, CURRENT_VERSION_MA_5_3_0 };
        /// <summary>
        /// Also accepts 0.0.4 and 0.0.3, so such files load, but DetermineVersion turns them into
        /// "1.0.0" when saved. OLD_2_VERSION is in neither list, so a "0.0.2" file throws on load.
        /// </summary>
        private static List<string> ValidVersionsForRead = new List<string>() { CURRENT_VERSION_LEGACY, CURRENT_VERSION_MA_5_0_0, CURRENT_VERSION_MA_5_0_1, CURRENT_VERSION_MA_5_2_0, CURRENT_VERSION_MA_5_3_0, OLD_4_VERSION, OLD_3_VERSION };

        private const string OLD_2_VERSION = "0.0.2";
        private const string OLD_3_VERSION = "0.0.3";
        private const string OLD_4_VERSION = "0.0.4";

        /// <summary>
        /// JsonIgnore keeps Name out of the JSON. LoadConfig(string) sets it from the file name, so
        /// it stays null when loading from a bare stream.
        /// </summary>
        [JsonIgnore, Description("Name of the threshold parameters at the file level. This is the name displayed in the UI and used on disk.")]
        public string Name { get; set; }

        public string Version { get; set; }

        [JsonProperty("is_default"), Description("Used by UI to determine if the thresholds are from a factory default configuration file. If it is, the UI will ask if modified for a new name and save it to the profile.")]
        public bool IsDefault { get; set; }

        [JsonProperty("categories"), JsonConverter(typeof(ConcreteTypeConverterThresholds<List<ThresholdStep>>))]
        [Description("List of threshold categories/sections.")]
        public List<ThresholdStep> Categories { get; set; }

        /// <summary>
        /// Path that the config file was read from
        /// </summary>
        public string ConfigPath { get; set; }

        [JsonProperty("analysis_category"), Description("Used to determine if threshold configuration is specific to a category of arrays such as DMET...may be null")]
        public string AnalysisCategory { get; set; }

        /// <summary>
        /// Constructor to create a default threshold setting object
        /// </summary>
        public ThresholdConfiguration()
        {
            Categories = new List<ThresholdStep>();
            // A configuration built in code starts with no categories and the legacy version, and
            // Save keeps that version as it is.
            Version = CURRENT_VERSION_LEGACY;
        }

        /// <summary>
        /// ConfigPath and Name are set only after a successful parse. For example, a file named
        /// default.thr gives Name "default".
        /// </summary>
        public static ThresholdConfiguration LoadConfig(string filePath)
        {
            ThresholdConfiguration config;
            using (StreamReader sr = new StreamReader(filePath))
            {
                config = LoadConfig(sr.BaseStream);
            }
            config.ConfigPath = filePath;
            config.Name = Path.GetFileNameWithoutExtension(filePath);
            return config;
        }

        public static ThresholdConfiguration LoadConfig(Stream stream)
        {
            JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            // IgnoreAndPopulate fills members missing from the JSON with their DefaultValue.
            // Include lets explicit JSON nulls overwrite the values the constructor set.
            serializer.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
            serializer.NullValueHandling = NullValueHandling.Include;
            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
            {
                var x = (ThresholdConfiguration)serializer.Deserialize(sr, typeof(ThresholdConfiguration));
                // The version is checked only after the whole document has been deserialized. An
                // unsupported version throws a plain Exception, which TryLoad turns into false.
                if (IsVersionValidForRead(x.Version))
                    return x;
                else
                    throw new Exception("The version of the threshold config is not supported.");
            }
        }

        /// <summary>
        /// Every failure is caught here: missing file, bad JSON and unsupported version all give
        /// false with config set to null.
        /// </summary>
        public static bool TryLoad(string filePath, out ThresholdConfiguration config)
        {
            try
            {
                config = LoadConfig(filePath);
                return true;
            }
            catch (Exception)
            {
                config = null;
                return false;
            }
        }

        public static bool TryLoad(Stream stream, out ThresholdConfiguration config)
        {
            try
            {
                config = LoadConfig(stream);
                return true;
            }
            catch
            {
                config = null;
                return false;
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The StreamWriter in Save(config, Stream)
        /// closes this stream when it is disposed.
        /// </summary>
        public static void Save(ThresholdConfiguration config, string filePath)
        {
            Save(config, File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None));
        }

        public static void Save(ThresholdConfiguration config, Stream stream)
        {
            // Version is rewritten on the caller's object before serializing, so after Save the
            // in-memory config shows the version that was written.
            config.Version = DetermineVersion(config);

            using (StreamWriter writer = new StreamWriter(stream))
            {

                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
                // Null properties are left out of the output, for example an AnalysisCategory that
                // was never set.
                serializer.NullValueHandling = NullValueHandling.Ignore;

                serializer.Serialize(writer, config);
            }
        }

        /// <summary>
        /// The version is kept only if it is in ValidVersions, compared without regard to case. For
        /// example, "1.1.2" is kept, while "0.0.3" or null gives "1.0.0".
        /// </summary>
        private static string DetermineVersion(ThresholdConfiguration config)
        {
            if (IsVersionValid(config.Version))
                return config.Version;
            else
                return CURRENT_VERSION_LEGACY;
        }

        /// <summary>
        /// An index below zero or at or past Count returns null instead of throwing.
        /// </summary>
        public static ThresholdStep GetStep(int index, ThresholdConfiguration thr)
        {
            if (index < 0 || index >= thr.Categories.Count)
                return null;
            return thr.Categories[index];
        }

        public static ThresholdStep GetStep(string name, ThresholdConfiguration thr)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (thr == null)
                return null;
            // Returns the first category whose Name matches without regard to case, or null if
            // none matches.
            return thr.Categories.FirstOrDefault((s) => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public static Threshold GetThreshold(int index, ThresholdStep step)
        {
            if (step == null)
                return null;
            if (index < 0 || index >= step.Thresholds.Count)
                return null;
            return step.Thresholds[index];
        }

        public static Threshold GetThreshold(string name, ThresholdStep step)
        {
            if (step == null || string.IsNullOrEmpty(name))
                return null;
            // Same lookup rule as GetStep by name: the first case-insensitive match, or null for
            // an empty name or a null step.
            return step.Thresholds.FirstOrDefault((a) => a.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsVersionValid(string version)
        {
            // Find returns the matching entry or null, so this is true only if version equals a
            // listed entry without regard to case. A null version gives false.
            return ValidVersions.Find((v) => v.Equals(version, StringComparison.OrdinalIgnoreCase)) != null;
        }

        public static bool IsVersionValidForRead(string version)
        {
            return ValidVersionsForRead.Find((v) => v.Equals(version, StringComparison.OrdinalIgnoreCase)) != null;
        }
    }
}
