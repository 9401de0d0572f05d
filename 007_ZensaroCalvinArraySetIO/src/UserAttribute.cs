/*
 * Holds one named, typed attribute with its namespace, required flag, default value, an ordered
 * list of control items and an ordered list of values, and builds converted copies when the type
 * differs. Every item and value goes in through the two Add methods, which drop null or empty
 * strings, so the copy constructor, Clone, Convert and the bulk helpers all keep that rule. Type
 * accepts only the seven type constants. Convert makes a fresh attribute that has this instance's
 * definition and the other instance's values, parsed with en-US rules and fitted to this type.
 */
using System;
using System.Collections.Generic;
using CalvinUtils;
using System.Globalization;

namespace Zensaro.Calvin.ArraySetIO
{
    /// <summary>
    /// Values and control items are stored as strings whatever the Type; their typed meaning
    /// appears only when Convert parses them.
    /// </summary>
    public class UserAttribute
    {
        public const string STRING = "String";
        public const string INT = "Int";
        public const string FLOAT = "Float";
        public const string DATE = "Date";
        public const string TIME = "Time";
        public const string SINGLE_CONTROL = "SingleControl";
        public const string MULTI_CONTROL = "MultiControl";
        public const string USER_DEFINED_NAMESPACE = "|USER|";

        bool required = false;
        string name = string.Empty;
        /// <summary>
        /// Starts as STRING, and Clear sets it back, so a new or cleared attribute is always a
        /// string attribute.
        /// </summary>
        string type = STRING;
        string defaultValue = string.Empty;
        string nameSpace = string.Empty;

        /// <summary>
        /// Convert fills this list with the matching control items when the target is a control
        /// type.
        /// </summary>
        List<string> userAttributeValues = new List<string>();
        List<string> controlItems = new List<string>();

        public UserAttribute() { }
        /// <summary>
        /// Type goes through the setter, so an unrecognised type string leaves the attribute as
        /// STRING.
        /// </summary>
        public UserAttribute(string name, string type) {
            this.Name = name;
            this.Type = type;
        }

        /// <summary>
        /// Copies the definition through the property setters, then the lists one item at a time,
        /// so the new instance owns separate lists and skips any null or empty entries.
        /// </summary>
        public UserAttribute(UserAttribute value) {
            this.Name = value.Name;
            this.Type = value.Type;
            this.DefaultValue = value.DefaultValue;
            this.NameSpace = value.NameSpace;
            this.Required = value.Required;

            if (this.Type == value.Type) {
                foreach (string s in value.ControlItemIterator) {
                    this.AddControlItem(s);
                }
                foreach (string s in value.UserAttrValueIterator) {
                    this.AddUserAttributeValue(s);
                }
            }
            else if (this.Type == STRING || (this.Type == FLOAT && value.Type == INT)) {
                if (value.UserAttrValueCount > 0)
                    this.AddUserAttributeValue(value.GetUserAttrValue(0));
            }
            else if (this.Type == MULTI_CONTROL || this.Type == SINGLE_CONTROL) {
                string attrVal = (value.UserAttrValueCount > 0) ? value.GetUserAttrValue(0) : string.Empty;
                foreach (string s in this.ControlItemIterator) {
                    if (attrVal == s)
                        this.AddUserAttributeValue(s);
                }
            }
        }

        public string Name {
            get { return name; }
            set { name = IOUtils.GetVal(value); }
        }

        /// <summary>
        /// Throws ApplicationException for a name longer than 64 characters or one containing a
        /// listed character; 64 characters passes and 65 fails. A null name throws
        /// NullReferenceException at the Length check, and an empty name passes both checks.
        /// </summary>
        public static void ValidateUserAttributeName(string name) {

            char[] notAllowedChars = { ':', '*', '?', '\"', '<', '>', '|', '{', '}' };
            if (name.Length > 64)
                throw new ApplicationException(string.Format("Sample Attribute Name '{0}' length cannot be more than 64 characters.", name));

            // IndexOfAny returns -1 when no listed character occurs, so any index of 0 or more
            // rejects the name; for example, "a:b" gives 1.
            int i = name.IndexOfAny(notAllowedChars);
            if (i >= 0) {
                throw new ApplicationException("Sample Attribute Name '" + name + "' cannot contain any of the following characters:\n { } : * ? \" < > |");
            }
        }

        public string NameSpace {
            get { return nameSpace; }
            set { nameSpace = IOUtils.GetVal(value, false); }
        }

        public string Type {
            get { return type; }
            // The switch has no default branch and compares ordinally, so null, "Bool" or "int" is
            // ignored and the previous type stays.
            set {
                switch (value) {
                    case UserAttribute.STRING:
                        type = value;
                        break;
                    case UserAttribute.INT:
                        type = value;
                        break;
                    case UserAttribute.FLOAT:
                        type = value;
                        break;
                    case UserAttribute.DATE:
                        type = value;
                        break;
                    case UserAttribute.TIME:
                        type = value;
                        break;
                    case UserAttribute.SINGLE_CONTROL:
                        type = value;
                        break;
                    case UserAttribute.MULTI_CONTROL:
                        type = value;
                        break;
                }
            }
        }

        public bool Required {
            get { return required; }
            set { required = value; }
        }

        public string DefaultValue {
            get { return defaultValue; }
            set { defaultValue = IOUtils.GetVal(value); }
        }

        /// <summary>
        /// Null and empty items are skipped without error, duplicates are kept, and insertion order
        /// is preserved.
        /// </summary>
        public void AddControlItem(string item) {
            if(!string.IsNullOrEmpty(item))
                this.controlItems.Add(item);
        }

        public void AddControlItems(List<string> items) {
            foreach (string s in items) {
                AddControlItem(s);
            }
        }

        public void AddControlItems(string[] items) {
            foreach (string s in items) {
                AddControlItem(s);
            }
        }


        /// <summary>
        /// Same rule as for control items: null or empty values are skipped, and duplicates and
        /// order are kept.
        /// </summary>
        public void AddUserAttributeValue(string val) {
            if (!string.IsNullOrEmpty(val))
                this.userAttributeValues.Add(val);
        }

        public void AddUserAttributeValues(List<string> vals) {
            foreach (string s in vals) {
                AddUserAttributeValue(s);
            }
        }

        public void AddUserAttributeValues(string[] vals) {
            foreach (string s in vals) {
                AddUserAttributeValue(s);
            }
        }

        /// <summary>
        /// Appends to the target's existing values rather than replacing them. Passing the same
        /// instance as both arguments adds to the list being enumerated, which throws
        /// InvalidOperationException.
        /// </summary>
        public static void AddUserAttributeValues(UserAttribute toUserAttribute, UserAttribute fromUserAttribute) {
            foreach (string s in fromUserAttribute.UserAttrValueIterator) {
                toUserAttribute.AddUserAttributeValue(s);
            }
        }

        public static void AddControlItems(UserAttribute toUserAttribute, UserAttribute fromUserAttribute) {
            foreach (string s in fromUserAttribute.ControlItemIterator) {
                toUserAttribute.AddControlItem(s);
            }
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive match, unlike the case-insensitive matching that Convert
        /// uses for control types.
        /// </summary>
        public static bool ControlItemsContains(UserAttribute userAttribute, string controlItem) {
            foreach (string s in userAttribute.ControlItemIterator)
                if (s == controlItem)
                    return true;
            return false;
        }

        /// <summary>
        /// The index must be from 0 to ControlItemCount - 1, or the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetControlItem(int index) {
            return controlItems[index];
        }

        public string GetUserAttrValue(int index) {
            return userAttributeValues[index];
        }

        public int ControlItemCount {
            get {
                return controlItems.Count;
            }
        }

        public int UserAttrValueCount {
            get {
                return userAttributeValues.Count;
            }
        }

        /// <summary>
        /// The iterator reads the live list lazily, so adding or removing values while enumerating
        /// it throws InvalidOperationException.
        /// </summary>
        public IEnumerable<string> UserAttrValueIterator {
            get {
                foreach (string s in userAttributeValues)
                    yield return s;
            }
        }

        public IEnumerable<string> ControlItemIterator {
            get {
                foreach (string s in controlItems)
                    yield return s;
            }
        }

        /// <summary>
        /// Removes only the first equal entry, and a value that is not present is ignored.
        /// </summary>
        public void RemoveAttrValue(string p) {
            this.userAttributeValues.Remove(p);
        }

        public void RemoveControl(string p) {
            this.controlItems.Remove(p);
        }

        /// <summary>
        /// Restores the same state the field initializers give a new instance.
        /// </summary>
        public void Clear() {
            this.name = string.Empty;
            this.type = STRING;
            this.required = false;
            this.defaultValue = string.Empty;
            this.nameSpace = string.Empty;
            this.userAttributeValues.Clear();
            this.controlItems.Clear();
        }

        /// <summary>
        /// The copy is rebuilt through setters and Add methods, so it gets its own lists and later
        /// changes to either object do not affect the other.
        /// </summary>
        public UserAttribute Clone() {
            UserAttribute ua = new UserAttribute();
            ua.Name = this.Name;
            ua.Type = this.Type;
            ua.DefaultValue = this.DefaultValue;
            ua.NameSpace = this.NameSpace;
            ua.Required = this.Required;
            foreach (string s in this.ControlItemIterator)
                ua.AddControlItem(s);
            foreach (string s in this.UserAttrValueIterator)
                ua.AddUserAttributeValue(s);
            return ua;
        }

        #region temp conversion

        /// <summary>
        /// Returns a new attribute and changes neither input. Any parse failure is swallowed, which
        /// leaves the result with no values.
        /// </summary>
        public UserAttribute Convert(UserAttribute value) {
            UserAttribute ua;
            if (this.Type == value.Type) {
                ua = this.Clone();
                // Clone also copied this instance's own values, so they are cleared here and only
                // values taken from the argument remain.
                ua.RemoveAllAttrValues();

                List<string> vals;
                // Control items act as a filter: each item of this instance that equals some value
                // in the argument is kept once, in control-item order, case-sensitive. For
                // example, items A,B,C and values C,A,X give A,C.
                if (this.ControlItemCount > 0) {
                    vals = new List<string>();
                    foreach (string c in this.ControlItemIterator) {
                        foreach (string v in value.UserAttrValueIterator) {
                            if (c == v) {
                                vals.Add(c);
                                break;
                            }
                        }
                    }
                }
                else {
                    // Without control items, all of the argument's values are copied unparsed into
                    // the result's own list.
                    vals = value.userAttributeValues;
                }
                ua.AddUserAttributeValues(vals);
            }
            else {
                ua = new UserAttribute();
                ua.Name = this.Name;
                ua.Type = this.Type;
                ua.DefaultValue = this.DefaultValue;
                ua.NameSpace = this.NameSpace;
                ua.Required = this.Required;
                // A control target with no items falls through to the else branch, which has no
                // case for control types, so the result gets no values.
                if ((ua.Type == MULTI_CONTROL || ua.Type == SINGLE_CONTROL) && this.ControlItemCount > 0) {
                    List<string> vals = new List<string>();
                    // Only the first value is converted from STRING, INT, FLOAT or DATE sources,
                    // while control or TIME sources offer every value as a candidate.
                    if (value.UserAttrValueCount > 0) {
                        try {
                            if (value.Type == STRING)
                                vals.Add(value.GetUserAttrValue(0));
                            else if (value.Type == INT) {
                                CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                // Parsing and then calling ToString normalises the text, so "007"
                                // becomes "7" and can match a control item "7".
                                int v = int.Parse(value.GetUserAttrValue(0),culture);
                                vals.Add(v.ToString());
                            }
                            else if (value.Type == FLOAT) {
                                CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                decimal v = decimal.Parse(value.GetUserAttrValue(0), culture);
                                vals.Add(v.ToString());
                            }
                            else if (value.Type == DATE) {
                                CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                DateTime v = DateTime.Parse(value.GetUserAttrValue(0),culture);
                                vals.Add(v.ToShortDateString());
                            }
                            else {
                                vals.AddRange(value.userAttributeValues);
                            }
                        }
                        catch {
                        }
                    }
                    // Every control item is copied, and each one is added as a value once for each
                    // case-insensitive match in vals; for example, source "high" selects item
                    // "High".
                    foreach (string s in this.ControlItemIterator) {
                        ua.AddControlItem(s);
                        foreach (string v in vals) {
                            if (v.ToLower() == s.ToLower()) {
                                ua.AddUserAttributeValue(s);
                            }
                        }
                    }
                }
                else {
                    // Non-control targets convert only the first value; TIME targets have no
                    // branch below and end with no value.
                    if (value.UserAttrValueCount > 0) {
                        try {
                            if (ua.Type == STRING) {
                                if (value.Type == INT) {
                                    CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                    int v = int.Parse(value.GetUserAttrValue(0), culture);
                                    ua.AddUserAttributeValue(v.ToString());
                                }
                                else if (value.Type == FLOAT) {
                                    CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                    decimal v = decimal.Parse(value.GetUserAttrValue(0), culture);
                                    ua.AddUserAttributeValue(v.ToString());
                                }
                                else if (value.Type == DATE) {
                                    CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                    DateTime v = DateTime.Parse(value.GetUserAttrValue(0), culture);
                                    ua.AddUserAttributeValue(v.ToShortDateString());
                                }
                                else
                                    ua.AddUserAttributeValue(value.GetUserAttrValue(0));
                            }
                            else if (ua.Type == INT) {
                                if (value.Type == FLOAT) {
                                    CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                    decimal v = decimal.Parse(value.GetUserAttrValue(0), culture);
                                    // The cast truncates toward zero, so "3.7" gives 3 and "-3.7"
                                    // gives -3. A decimal outside the int range throws
                                    // OverflowException, which the catch swallows.
                                    int k = (int)v;
                                    ua.AddUserAttributeValue(k.ToString());
                                }
                                else {
                                    // Any other source, including STRING, must hold a whole
                                    // number: "3.5" or "abc" throws FormatException and no value
                                    // is added.
                                    CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                    int v = int.Parse(value.GetUserAttrValue(0), culture);
                                    ua.AddUserAttributeValue(v.ToString());
                                }
                            }
                            else if (ua.Type == FLOAT) {
                                CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                decimal v = decimal.Parse(value.GetUserAttrValue(0), culture);
                                ua.AddUserAttributeValue(v.ToString());
                            }
                            else if (ua.Type == DATE) {
                                CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                                DateTime v = DateTime.Parse(value.GetUserAttrValue(0), culture);
                                // The date is parsed with en-US rules, so "03/04/2020" is March 4,
                                // and is then written back with ToShortDateString.
                                ua.AddUserAttributeValue(v.ToShortDateString());
                            }
                        }
                        catch {
                        }
                    }
                }
            }
            return ua;
        }
        #endregion

        /// <summary>
        /// Walks from the last index down so each index read is still valid. Remove drops the first
        /// equal entry, which may sit earlier, but the count still falls by one per pass, so the
        /// list ends empty even when it holds duplicates.
        /// </summary>
        public void RemoveAllAttrValues() {
            for (int i = this.UserAttrValueCount - 1; i >= 0; i--)
                RemoveAttrValue(this.GetUserAttrValue(i));
        }
    }
}
