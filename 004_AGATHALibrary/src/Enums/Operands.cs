/*
 * Tags each OperandEnum member with its comparison symbol through OperandAttribute, and
 * OperatorHelper converts between a member and that symbol in both directions by reading the
 * attribute with the GetAttribute helper from DataAccess.
 */
using System;
using System.Linq;
using DataAccess;

namespace AGATHA_Library.Enums
{
    public class OperandAttribute : Attribute
    {
        internal OperandAttribute(string description, bool enabled = true)
        {
            Description = description;
            Enabled = enabled;
        }

        public string Description { get; private set; }
        public bool Enabled { get; private set; }
    }

    public enum OperandEnum
    {
        [Operand("<")]
        LessThan,
        [Operand(">")]
        GreaterThan,
        [Operand("=")]
        EqualTo,
        [Operand("≤")]
        LessThanEqualTo,
        [Operand("≥")]
        GreaterThanEqualTo,
        [Operand("≠")]
        NotEqualTo,
    }

    public class OperatorHelper
    {
        public static string FromOperand(OperandEnum op)
        {
            var res = op.GetAttribute<OperandAttribute>();
            return res.Description;
        }

        public static OperandEnum FromDescription(string description)
        {
            // Null or empty text falls back to NotEqualTo, just like text that matches no symbol.
            if (string.IsNullOrEmpty(description)) return OperandEnum.NotEqualTo;

            // Members are scanned in declaration order, and the first whose symbol equals the text
            // under ordinal, case-sensitive comparison is returned.
            foreach (var val in ((OperandEnum[])Enum.GetValues(typeof(OperandEnum)))
                .Where(op => op.GetAttribute<OperandAttribute>().Description.Equals(description)))
            {
                return val;
            }
            return OperandEnum.NotEqualTo;
        }
    }
}
