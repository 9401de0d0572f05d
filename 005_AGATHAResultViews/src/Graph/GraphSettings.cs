using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DataAccess;

namespace AGATHA_ResultViews.Graph
{
    /// <summary>
    /// Settigns used to build graphs. These settings must be saved as part of a project.
    /// </summary>
    [Serializable]
    public class GraphSettings
    {
        #region Properties

        /// <summary>
        /// Name for the tab, surrounded with delimiters
        /// </summary>
        public string TabName { get; set; }

        /// <summary>
        /// Name of column used for X axis
        /// </summary>
        public string ColumnX { get; set; }

        /// <summary>
        /// Name of column used for Y axis
        /// </summary>
        public string ColumnY { get; set; }

        /// <summary>
        /// Type of graph that should be created
        /// </summary>
        public GraphType GraphType { get; set; }

        /// <summary>
        /// Whether to use Highlight shape and colors, or to have custom user colors
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Serialized string of ColorPickerVM settings
        /// </summary>
        public string ColorSetting { get; set; }

        /// <summary>
        /// Serialized string of ShapePickerVM setting
        /// </summary>
        public string ShapeSetting { get; set; }

        /// <summary>
        /// Serialized string of ScaleSettings
        /// </summary>
        public string ScaleSetting { get; set; }

        #endregion
        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphSettings"/> class.
        /// </summary>
        /// <param name="tabName">Name for the Tab</param>
        /// <param name="columnX">Name of column designated for X axis</param>
        /// <param name="columnY">Name of column designated for Y axis</param>
        /// <param name="graphType">Type of graph to generate</param>
        /// <param name="isDefault">Whether to turn off user color and shape setting and use highlight settings as default.</param>
        public GraphSettings(string tabName, string columnX, string columnY, GraphType graphType, 
                             bool isDefault)
        {
            TabName = tabName;
            ColumnX = columnX;
            ColumnY = columnY;
            GraphType = graphType;
            IsDefault = isDefault;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a string of previously serialized settings to a list of GraphSettings instances.
        /// </summary>
        /// <param name="encodedBase64String">Encoded string to be decoded and deserialized.</param>
        /// <returns>List of GraphSettings. If nothing could be deserialized, returns an empty list.</returns>
        public static List<GraphSettings> Deserialize(string encodedBase64String)
        {
            if (String.IsNullOrWhiteSpace(encodedBase64String))
            {
                return new List<GraphSettings>(0);
            }

            try
            {
                using (MemoryStream memoryStream = new MemoryStream(Utils.DecodeBytes(encodedBase64String)))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new GraphSettingsBinder();
                    return (List<GraphSettings>)formatter.Deserialize(memoryStream);
                }                
            }
            catch
            {
                return new List<GraphSettings>(0);
            }
        }

        /// <summary>
        /// Converts a string of previously serialized settings to a GraphSettings instance.
        /// </summary>
        /// <param name="settingsSerialized">Encoded string of a single serialized settings instance</param>
        /// <returns>instance of a GraphSettings. If nothing could be deserialized, returns null</returns>
        public static GraphSettings DeserializeSingle(string settingsSerialized)
        {
            try
            {
                using (MemoryStream memoryStream = new MemoryStream(Utils.DecodeBytes(settingsSerialized)))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new GraphSettingsBinder();
                    return (GraphSettings)formatter.Deserialize(memoryStream);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Serializes a collection of graph settings into an encoded string that can be stored in AGATHA's setting files.
        /// </summary>
        /// <param name="settings">Collection of GraphSettings to store.</param>
        /// <returns>Encoded string containing serialized settings. Returns empty string if there is nothing to serialize.</returns>
        public static string Serialize(List<GraphSettings> settings)
        {
            if (settings.Count == 0)
            {
                return String.Empty;
            }

            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, settings);
                return Utils.EncodeBytes(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Serializes a single GraphSettings instance.
        /// </summary>
        /// <param name="settings">Settings instance to serialize.</param>
        /// <returns>encoded string of serialized settings.</returns>
        internal static string Serialize(GraphSettings settings)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(memoryStream, settings);
                return Utils.EncodeBytes(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Serializes a single GraphSettings instance.
        /// </summary>
        /// <returns>encoded string of serialized settings.</returns>
        public string Serialize()
        {
            return Serialize(this);
        }

        #endregion

        /// <summary>
        /// Restricts deserialization to the types that make up stored graph settings.
        /// </summary>
        private sealed class GraphSettingsBinder : SerializationBinder
        {
            static readonly Type[] AllowedTypes =
            {
                typeof(GraphSettings), typeof(GraphSettingsWithThresholdLine), typeof(GraphSettingsWithPlates), typeof(PlateSettings),
                typeof(GraphType), typeof(List<GraphSettings>), typeof(GraphSettings[]), typeof(Dictionary<string, PlateSettings>),
                typeof(KeyValuePair<string, PlateSettings>), typeof(KeyValuePair<string, PlateSettings>[]),
                // the comparer a Dictionary<string, ...> stores
                typeof(EqualityComparer<string>).Assembly.GetType("System.Collections.Generic.GenericEqualityComparer`1").MakeGenericType(typeof(string))
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Compared without assembly names, so settings saved by another version still bind.
                Type allowed = AllowedTypes.FirstOrDefault(t => WithoutAssemblies(t.FullName) == WithoutAssemblies(typeName ?? ""));
                if (allowed == null)
                    throw new SerializationException("Unexpected type in graph settings: " + typeName);
                return allowed;
            }

            static string WithoutAssemblies(string typeName) => Regex.Replace(typeName, @",[^\[\],]+", "");
        }
    }
}
