/*
 * Defines a threshold that is read from and written to JSON through Newtonsoft.Json, using the
 * names given in the JsonProperty attributes. The numeric bounds start as NaN, and Operands never
 * stores null once it has been assigned. ToString formats the threshold for display and adds the
 * operand only for the float data type. Clone copies every property into a new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace DataAccess
{
  ///<summary>threshold definition used by UI list and edit form as well as the workflow runner to assemble argument list.</summary>
  public class Threshold
  {
    [JsonProperty("Name")]
    [DefaultValue("ERROR")]
    [Description("threshold name used by analysis workflow.")]
    public String Name { get; set; }

    [JsonProperty("type")]
    [DefaultValue("ERROR")]
    [Description("The Data Type of the threshold. Can be one of the following: numeric, string, multi-single, multi-multi, multi-all, file")]
    public String DataType { get; set; }

    [JsonProperty("display")]
    [Description("Display Name in the UI")]
    public String Display { get; set; }

    /// <summary>
    /// The constructor sets Min and Max to NaN, so a bound that JSON or the caller does not supply
    /// stays NaN, not the 0 given by DefaultValue.
    /// </summary>
    [JsonProperty("min_value")]
    [DefaultValue(0d)]
    [Description("Mininum inclusive numeric (only) value allowed.")]
    public float Min { get; set; }

    [JsonProperty("max_value")]
    [DefaultValue(0d)]
    [Description("Maximum inclusive numeric (only) value allowed. May be null if non-numeric data type.")]
    public float Max { get; set; }

    [JsonProperty("default_value")]
    [DefaultValue("")]
    [Description("Factory default set at development. May be null if non-numeric data type.")]
    public String Default { get; set; }

    [JsonProperty("current_value")]
    [DefaultValue("")]
    [Description("Current value of the threshold. Used by the analysis workflow.")]
    public string Value { get; set; }

    [JsonProperty("operand")]
    [DefaultValue("≥")]
    [Description("The operand for the threshold. Used by the UI. Allowed operands are: <, >, =, <=, >=, !=")]
    public String Operand { get; set; }

    private List<string> _operands;

    [JsonProperty("operands")]
    [JsonConverter(typeof(ConcreteTypeConverterThresholdsOperands<List<string>>))]
    [Description("The allowed operands for the threshold. Used by the UI. Allowed operands are: <, >, =, <=, >=, !=")]
    public List<string> Operands
    {
      get { return _operands; }
      // Assigning null stores a one-element list holding "≥". Before any assignment, the field is
      // still null.
      set { _operands = value ?? new List<string> { "≥" }; }
    }

    [JsonProperty("description")]
    [DefaultValue(null)]
    [Description("The description to display in the UI such as in a ToolTip...")]
    public String Description { get; set; }

    [JsonProperty("extensions")]
    [DefaultValue(null)]
    public String Extensions { get; set; }

    [JsonProperty("list")]
    [JsonConverter(typeof(ConcreteTypeConverterThresholds<List<string>>))]
    [Description("Include in analysis?")]
    public List<string> ListOptions { get; set; }

    [JsonProperty("is_visible")]
    [DefaultValue(true)]
    [Description("displays or hides threshold from the UI")]
    public Boolean IsVisible { get; set; }

    [JsonProperty("enabled")]
    [DefaultValue(true)]
    [Description("Is the edit field enabled for edit...")]
    public Boolean Enabled { get; set; }

    [JsonProperty("required")]
    [DefaultValue(true)]
    [Description("The value for this field is required or not.")]
    public Boolean Required { get; set; }

    [JsonProperty("advanced")]
    [DefaultValue(false)]
    [Description("Indicates that this is an advance threshold that is not to be shown normally")]
    public bool Advanced { get; set; }


    public Threshold()
    {
      Min = float.NaN;
      Max = float.NaN;
    }

    public override String ToString()
    {
      // DataType must not be null here. For a float threshold with Display "Call rate", Operand
      // "≥" and Value "97", the result is "Call rate is ≥ 97"; any other type gives "Call rate is
      // 97".
      if (DataType.Equals("float", StringComparison.OrdinalIgnoreCase))
        return Display + " is " + Operand + " " + Value;
      return Display + " is " + Value;
    }

    public Threshold Clone()
    {
      // ListOptions is copied into a new list, but Operands is assigned by reference, so the clone
      // and the original share that list.
      var clone = new Threshold
      {
        Name = Name,
        DataType = DataType,
        Display = Display,
        Min = Min,
        Max = Max,
        Default = Default,
        Value = Value,
        Operand = Operand,
        Operands = Operands,
        Description = Description,
        Extensions = Extensions,
        ListOptions = ListOptions?.ToList(),
        IsVisible = IsVisible,
        Enabled = Enabled,
        Required = Required,
        Advanced = Advanced,
      };

      return clone;
    }
  }
}
