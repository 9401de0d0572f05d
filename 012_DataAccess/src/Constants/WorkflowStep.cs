/*
 * A workflow step is identified by its name alone. It serializes to a comma-separated
 * "name,Displayable,Visible" string. It can be parsed from that form, from a four-field form whose
 * first field is skipped, or from a bare legacy step key. Legacy keys come from the
 * StepsTypeLegacyAttribute read off StepsLegacy values. Equality and hashing compare only the
 * name, ignoring case, so steps can be matched and kept in hash-based collections by name.
 */
using System;
using System.Collections.Generic;

namespace DataAccess.Constants
{
    /// <summary>
    /// An order dependent step of a workflow
    /// </summary>
    public class WorkflowStep
    {
        public string WorkflowStepName { get; set; }
        public bool Visible { get; set; }
        public bool Displayable { get; set; }

        public override string ToString()
        {
            return Serialize();
        }

        /// <summary>
        /// Fields are written as name, Displayable, Visible, e.g. "Step1,True,False". bool.ToString
        /// gives "True" or "False", which bool.Parse reads back. A name containing a comma no
        /// longer splits into three fields, so it does not round-trip.
        /// </summary>
        public static string Serialize(WorkflowStep other)
        {
            return string.Join(",", new List<string> { other.WorkflowStepName, other.Displayable.ToString(), other.Visible.ToString() });
        }

        public string Serialize()
        {
            return Serialize(this);
        }


        /// <summary>
        /// Null or empty input returns null. A non-boolean flag in the three- or four-field forms
        /// makes bool.Parse throw FormatException.
        /// </summary>
        public static WorkflowStep Deserialize(string step)
        {
            if (string.IsNullOrEmpty(step))
                return null;

            var items = step.Split(',');


            // Four fields count as the current format, with field zero ignored. The
            // three-field output of Serialize is read as name, Displayable, Visible.
            if (items.Length == 3)
            {
                return new WorkflowStep()
                {
                    WorkflowStepName = items[0],
                    Displayable = bool.Parse(items[1]),
                    Visible = bool.Parse(items[2])
                };
            }

            // Any other field count, including a single field, is treated as a legacy key.
            if (items.Length != 4)
            {
                return FromLegacy(step);
            }
            else
            {
                return new WorkflowStep()
                {
                    WorkflowStepName = items[1],
                    Displayable = bool.Parse(items[2]),
                    Visible = bool.Parse(items[3])
                };
            }
        }

        /// <summary>
        /// The whole string is compared, ignoring case, with the keys of five legacy steps in turn;
        /// the result is null when none matches.
        /// </summary>
        public static WorkflowStep FromLegacy(string step)
        {
            if (StepsLegacy.StepCnSampleQc.GetAttribute<StepsTypeLegacyAttribute>().Key.Equals(step, StringComparison.OrdinalIgnoreCase))
            {
                return FromLegacy(StepsLegacy.StepCnSampleQc.GetAttribute<StepsTypeLegacyAttribute>());
            }
            else if (StepsLegacy.StepProbesetGenotyping.GetAttribute<StepsTypeLegacyAttribute>().Key.Equals(step, StringComparison.OrdinalIgnoreCase))
            {
                return FromLegacy(StepsLegacy.StepProbesetGenotyping.GetAttribute<StepsTypeLegacyAttribute>());
            }
            else if (StepsLegacy.StepPsSupplemental.GetAttribute<StepsTypeLegacyAttribute>().Key.Equals(step, StringComparison.OrdinalIgnoreCase))
            {
                return FromLegacy(StepsLegacy.StepPsSupplemental.GetAttribute<StepsTypeLegacyAttribute>());
            }
            else if (StepsLegacy.StepSnpQc.GetAttribute<StepsTypeLegacyAttribute>().Key.Equals(step, StringComparison.OrdinalIgnoreCase))
            {
                return FromLegacy(StepsLegacy.StepSnpQc.GetAttribute<StepsTypeLegacyAttribute>());
            }
            else if (StepsLegacy.StepsSampleQc.GetAttribute<StepsTypeLegacyAttribute>().Key.Equals(step, StringComparison.OrdinalIgnoreCase))
            {
                return FromLegacy(StepsLegacy.StepsSampleQc.GetAttribute<StepsTypeLegacyAttribute>());
            }
            else
            {
                return null;
            }
        }

        public static WorkflowStep FromLegacy(StepsLegacy type)
        {
            return FromLegacy(type.GetAttribute<StepsTypeLegacyAttribute>());
        }

        /// <summary>
        /// Only the name is set, so a step built from a legacy key has Displayable and Visible both
        /// false.
        /// </summary>
        private static WorkflowStep FromLegacy(StepsTypeLegacyAttribute type)
        {
            return new WorkflowStep()
            {
                WorkflowStepName = type.Key,
            };
        }

        /// <summary>
        /// True when the name equals the enum value's ToString text, ignoring case.
        /// </summary>
        public bool IsLagacyEqual(WorkflowType type)
        {
            return WorkflowStepName.Equals(type.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (!(obj is WorkflowStep)) return false;

            return WorkflowStepName.Equals((obj as WorkflowStep).WorkflowStepName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// This uses the same case-insensitive rule as Equals, so steps named "Qc" and "QC" are
        /// equal and hash alike; a null name hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return WorkflowStepName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(WorkflowStepName);
        }

        public bool Equals(WorkflowStep other)
        {
            return other != null && WorkflowStepName.Equals((other as WorkflowStep).WorkflowStepName, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The constructor is internal, so the attribute can be applied only within this assembly.
    /// </summary>
    public class StepsTypeLegacyAttribute : Attribute
    {
        internal StepsTypeLegacyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; set; }
    }
}
