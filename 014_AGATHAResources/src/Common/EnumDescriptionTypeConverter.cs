/*
 * A TypeConverter that swaps an enum's member names for their Description texts in both
 * directions, falling back to EnumConverter's name handling whenever no description applies.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace AGATHA_Resources.Common
{
    /// <summary>
    /// Shows an enum value by the text of its [Description] attribute, and reads that text back.
    /// Values without the attribute show their name.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType().IsEnum)
            {
                // GetField finds a member only for a defined single value; a combined flags value
                // or an undefined number has no field with that text, so it falls through to the
                // base.
                var field = value.GetType().GetField(value.ToString());
                var description = field?.GetCustomAttribute<DescriptionAttribute>();
                if (description != null && !string.IsNullOrEmpty(description.Description))
                {
                    return description.Description;
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (var field in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    var description = field.GetCustomAttribute<DescriptionAttribute>();
                    // Matching is exact and case-sensitive; if two members share a text, the one
                    // GetFields lists first is returned, and text that matches no description goes
                    // to the base, which reads member names.
                    if (description != null && description.Description == text)
                    {
                        return field.GetValue(null);
                    }
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
