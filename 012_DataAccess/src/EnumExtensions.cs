using System;
using System.Linq;

namespace DataAccess
{
    /// <summary>
    /// Reads the attribute placed on an enum member, such as the StepType, Workflow or legacy step
    /// attributes that carry the key strings of steps and workflows.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the first attribute of type T on the member, or null when the member has none
        /// or the value is not a named member.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            var name = Enum.GetName(value.GetType(), value);
            if (name == null)
                return null;
            var field = value.GetType().GetField(name);
            return field?.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
