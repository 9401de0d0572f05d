/*
 * Declares the settings of one file or parameter entry in an analysis step: its names, file name
 * and extensions, display and visibility flags, hint and inbred flags, checkbox options, and a
 * numeric value with a default, minimum, maximum and value and control types.
 */
using System;

namespace DataAccess.Configuration
{
    public interface IAnalysisFile
    {
        string Name { get; set; }

        string SingleName { get; set; }

        string FileName { get; set; }

        string Display { get; set; }

        bool Required { get; set; }

        bool Enabled { get; set; }

        bool Visible { get; set; }

        string Extensions { get; set; }

        bool IsInbred { get; set; }

        bool IsHint { get; set; }

        bool IsHintOrInbred { get; set; }

        bool ShowCheckbox { get; set; }

        bool ShowSimpleCheckbox { get; set; }

        string CheckboxText { get; set; }

        string ValueType { get; set; }

        double ParameterValue { get; set; }

        double DefaultValue { get; set; }

        bool DefaultChecked { get; set; }

        bool IsChecked { get; set; }

        double MinValue { get; set; }

        double MaxValue { get; set; }

        string ControlType { get; set; }
    }
}
