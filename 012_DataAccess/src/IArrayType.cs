/*
 * Declares an array type with its name, display name, package, version, path and category. It can
 * be compared and checked for equality with other array types, and it has a list of set aliases
 * plus a method returning an alias set.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace DataAccess
{
    public interface IArrayType : IEquatable<IArrayType>, IComparable<IArrayType>
    {
        string ArrayTypeName { get; set; }

        string DisplayName { get; set; }

        string PackageName { get; set; }

        string Version { get; set; }

        string Path { get; set; }

        string ToString();
        bool Equals(object obj);

        int GetHashCode();

        List<string> ArraySetAliases { get; set; }
        HashSet<string> GetAliases();

        string ArrayCategory { get; set; }
    }
}
