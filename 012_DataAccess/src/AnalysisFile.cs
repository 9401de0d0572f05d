/*
 * Holds one input of an analysis step as a Json.NET object. Each property is read from and written
 * to the snake_case key named in its JsonProperty attribute. A key missing from the JSON leaves
 * the property at the value the constructor or the type default gives it.
 */
using System.ComponentModel;
using DataAccess.Configuration;
using Newtonsoft.Json;

namespace DataAccess
{
    /// <summary>
    /// One input of an analysis step (a file, or a value with an optional checkbox) as stored in
    /// an analysis configuration.
    /// </summary>
    public class AnalysisFile : IAnalysisFile
    {
        public AnalysisFile()
        {
            // Json.NET creates the object with this constructor and then sets only the keys
            // present. An input whose JSON omits enabled or visible therefore stays enabled and
            // visible, while the other flags default to false.
            Enabled = true;
            Visible = true;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("single_name")]
        public string SingleName { get; set; }

        /// <summary>
        /// A bare file name (no folder) is relative to the library folder of the array type.
        /// </summary>
        [JsonProperty("file_name")]
        public string FileName { get; set; }

        [JsonProperty("display")]
        public string Display { get; set; }

        [JsonProperty("required")]
        public bool Required { get; set; }

        /// <summary>
        /// DefaultValue(true) matches the constructor's value. It only affects serialization when
        /// the serializer's DefaultValueHandling setting makes use of it.
        /// </summary>
        [JsonProperty("enabled")]
        [DefaultValue(true)]
        public bool Enabled { get; set; }

        [JsonProperty("visible")]
        [DefaultValue(true)]
        public bool Visible { get; set; }

        [JsonProperty("extensions")]
        public string Extensions { get; set; }

        [JsonProperty("is_inbred")]
        public bool IsInbred { get; set; }

        [JsonProperty("is_hint")]
        public bool IsHint { get; set; }

        [JsonProperty("is_hint_or_inbred")]
        public bool IsHintOrInbred { get; set; }

        [JsonProperty("show_checkbox")]
        public bool ShowCheckbox { get; set; }

        [JsonProperty("show_simple_checkbox")]
        public bool ShowSimpleCheckbox { get; set; }

        [JsonProperty("checkbox_text")]
        public string CheckboxText { get; set; }

        [JsonProperty("value_type")]
        public string ValueType { get; set; }

        /// <summary>
        /// These numbers are doubles. A missing parameter_value, default_value, min_value or
        /// max_value key leaves 0.
        /// </summary>
        [JsonProperty("parameter_value")]
        public double ParameterValue { get; set; }

        [JsonProperty("default_value")]
        public double DefaultValue { get; set; }

        [JsonProperty("default_checked")]
        public bool DefaultChecked { get; set; }

        [JsonProperty("is_checked")]
        public bool IsChecked { get; set; }

        [JsonProperty("min_value")]
        public double MinValue { get; set; }

        [JsonProperty("max_value")]
        public double MaxValue { get; set; }

        [JsonProperty("control_type")]
        public string ControlType { get; set; }
    }
}
