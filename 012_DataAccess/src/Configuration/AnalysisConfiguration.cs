using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace DataAccess.Configuration
{
    /// <summary>
    /// Wrapper for the .analysis_settings file (JSON): the array type, the workflows it offers and
    /// the steps with their analysis files. File names inside the library folder are stored bare,
    /// so the file stays valid when the library moves.
    /// </summary>
    public class AnalysisConfiguration : IAnalysisConfiguration
    {
        private const string CURRENT_VERSION = "1.0.0";

        public AnalysisConfiguration()
        {
            Version = CURRENT_VERSION;
            Visible = true;
            Steps = new List<Step>();
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Path that the configuration was read from or saved to.
        /// </summary>
        [JsonIgnore]
        public string ConfigPath { get; set; }

        [JsonProperty("array_type")]
        public string ArrayType { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("is_default")]
        public bool IsDefault { get; set; }

        [JsonProperty("visible")]
        [DefaultValue(true)]
        public bool Visible { get; set; }

        /// <summary>
        /// Null for a legacy configuration, whose workflows are the legacy workflow types.
        /// </summary>
        [JsonProperty("workflows")]
        [DefaultValue(null)]
        public List<WorkflowMode> Workflows { get; set; }

        [JsonProperty("steps")]
        public List<Step> Steps { get; set; }

        public IAnalysisConfiguration Clone()
        {
            var clone = JsonConvert.DeserializeObject<AnalysisConfiguration>(JsonConvert.SerializeObject(this));
            clone.ConfigPath = ConfigPath;
            return clone;
        }

        public static AnalysisConfiguration ReadAnalysisConfig(Stream stream)
        {
            var serializer = new JsonSerializer();
            serializer.DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate;
            serializer.NullValueHandling = NullValueHandling.Include;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var config = (AnalysisConfiguration)serializer.Deserialize(reader, typeof(AnalysisConfiguration));
                if (config == null || config.Steps == null)
                    throw new Exception("The analysis configuration has no steps.");
                return config;
            }
        }

        /// <summary>
        /// Reads a configuration file; the name is the file name without extension. Any failure
        /// gives false with a null configuration.
        /// </summary>
        public static bool TryRead(string filePath, out AnalysisConfiguration config)
        {
            try
            {
                using (var stream = File.OpenRead(filePath))
                    config = ReadAnalysisConfig(stream);
                config.ConfigPath = filePath;
                config.Name = Path.GetFileNameWithoutExtension(filePath);
                return true;
            }
            catch (Exception)
            {
                config = null;
                return false;
            }
        }

        public static void SaveConfiguration(AnalysisConfiguration config, string filePath, string libraryPath)
        {
            using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                SaveConfiguration(config, stream, libraryPath);
            config.ConfigPath = filePath;
        }

        /// <summary>
        /// Writes a copy of the configuration with the library folder taken off the file names;
        /// the configuration itself is left as it is. The stream is closed.
        /// </summary>
        public static void SaveConfiguration(AnalysisConfiguration config, Stream stream, string libraryPath)
        {
            var copy = (AnalysisConfiguration)config.Clone();
            RemoveLibraryPaths(copy, libraryPath);
            using (var writer = new StreamWriter(stream))
            {
                var serializer = new JsonSerializer();
                serializer.Formatting = Formatting.Indented;
                serializer.NullValueHandling = NullValueHandling.Ignore;
                serializer.Serialize(writer, copy);
            }
        }

        /// <summary>
        /// Replaces every file name that lies directly in the library folder by the bare file
        /// name. A null configuration or library path changes nothing.
        /// </summary>
        public static void RemoveLibraryPaths(AnalysisConfiguration config, string libraryPath)
        {
            if (config?.Steps == null || string.IsNullOrEmpty(libraryPath))
                return;
            var library = libraryPath.TrimEnd('\\', '/');
            foreach (var file in config.Steps.Where(s => s.AnalysisFiles != null).SelectMany(s => s.AnalysisFiles))
            {
                if (string.IsNullOrEmpty(file.FileName))
                    continue;
                var directory = Path.GetDirectoryName(file.FileName);
                if (!string.IsNullOrEmpty(directory) && directory.TrimEnd('\\', '/').Equals(library, StringComparison.OrdinalIgnoreCase))
                    file.FileName = Path.GetFileName(file.FileName);
            }
        }

        /// <summary>
        /// A new configuration for the array type built from the library's default configuration
        /// (the first .analysis_settings file of that array type, by file name): its workflows,
        /// steps and file names, with every value and checkbox set back to its default. path names
        /// the new configuration. Null when the library has no configuration for the array type.
        /// </summary>
        public static AnalysisConfiguration CreateBlankAnalysisConfiguration(string path, string arrayTypeName, string libraryPath)
        {
            if (string.IsNullOrEmpty(libraryPath) || !Directory.Exists(libraryPath))
                return null;
            foreach (var file in Directory.GetFiles(libraryPath, "*.analysis_settings").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                AnalysisConfiguration template;
                if (!TryRead(file, out template) || !string.Equals(arrayTypeName, template.ArrayType, StringComparison.OrdinalIgnoreCase))
                    continue;
                foreach (var analysisFile in template.Steps.Where(s => s.AnalysisFiles != null).SelectMany(s => s.AnalysisFiles))
                {
                    analysisFile.ParameterValue = analysisFile.DefaultValue;
                    analysisFile.IsChecked = analysisFile.DefaultChecked;
                }
                template.ConfigPath = path;
                template.Name = string.IsNullOrEmpty(path) ? string.Empty : Path.GetFileNameWithoutExtension(path);
                template.IsDefault = false;
                return template;
            }
            return null;
        }
    }
}
