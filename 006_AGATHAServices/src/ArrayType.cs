/*
 * Represents one array type loaded from JSON, identified by package name, array name and version:
 * Equals compares those three and the hash derives from them via ToString, while CompareTo sorts
 * by array name only.
 */
using DataAccess;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AGATHA_Services
{
    public class ArrayType : IArrayType, IEquatable<IArrayType>, IComparable<IArrayType>
    {
        [JsonProperty("array_name")]
        public string ArrayTypeName { get; set; }
        [JsonProperty("display_name")]
        public string DisplayName { get; set; }
        [JsonProperty("pkg_name")]
        public string PackageName { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("pairs")]
        public Dictionary<string, string> Pairs { get; set;}
        /// <summary>
        /// Lacking a JsonProperty attribute, this maps to the JSON key "Path".
        /// </summary>
        public string Path { get; set; }
        [JsonProperty("array_set_aliases")]
        public List<string> ArraySetAliases { get; set; }
        [JsonProperty("analysis_category")]
        public string ArrayCategory { get; set; }

        public int CompareTo(IArrayType other)
        {
            if (other != null)
            {
                // Items differing only in package or version compare as 0 here, and any non-null
                // instance sorts after null.
                return ArrayTypeName.CompareTo(other.ArrayTypeName);
            }
            return 1;
        }

        public override string ToString()
        {
            return "Package: " + PackageName + ", ArrayType: " + ArrayTypeName + ", Version: " + Version;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Another IArrayType implementation with matching fields still yields false here.
            ArrayType other = obj as ArrayType;

            return other != null && Equals((IArrayType)other);
        }

        /// <summary>
        /// Equality and the hash both use package, name and version, so equal objects hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public bool Equals(IArrayType other)
        {
            if (other == null)
            {
                return false;
            }

            return this.PackageName.Equals(other.PackageName)
                && string.Equals(this.ArrayTypeName, other.ArrayTypeName)
                && string.Equals(this.Version, other.Version);
        }

        public HashSet<string> GetAliases()
        {
            // A fresh set is built on each call; a null alias list yields just the name, and an
            // alias equal to the name collapses into one entry.
            var r = ArraySetAliases == null ? new HashSet<string>() : new HashSet<string>(ArraySetAliases);
            r.Add(this.ArrayTypeName);
            return r;
        }
    }
}
