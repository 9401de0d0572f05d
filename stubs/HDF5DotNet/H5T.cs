// Stand-in for HDF5DotNet's H5T (data types), calling the HDF5 C library. The enums carry the C
// library's values.
using System;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    public static class H5T
    {
        public enum H5TClass
        {
            NO_CLASS = -1,
            INTEGER = 0,
            FLOAT = 1,
            TIME = 2,
            STRING = 3,
            BITFIELD = 4,
            OPAQUE = 5,
            COMPOUND = 6,
            REFERENCE = 7,
            ENUM = 8,
            VLEN = 9,
            ARRAY = 10
        }

        public enum CreateClass
        {
            OPAQUE = 5,
            COMPOUND = 6,
            ENUM = 8
        }

        public enum Sign
        {
            NONE = 0,
            TWOS_COMPLEMENT = 1
        }

        public enum Order
        {
            LE = 0,
            BE = 1,
            VAX = 2,
            MIXED = 3,
            NONE = 4
        }

        public enum CharSet
        {
            ASCII = 0,
            UTF8 = 1
        }

        public enum Direction
        {
            DEFAULT = 0,
            ASCEND = 1,
            DESCEND = 2
        }

        /// <summary>
        /// Predefined types, read from the library's global ids.
        /// </summary>
        public enum H5Type
        {
            /// <summary>
            /// Only four predefined types exist in this stub, while HDF5DotNet's H5Type names many
            /// more.
            /// </summary>
            NATIVE_INT,
            NATIVE_FLOAT,
            NATIVE_DOUBLE,
            C_S1
        }

        public static H5TClass getClass(H5DataTypeId typeId)
        {
            return (H5TClass)H5Lib.Check(H5Native.H5Tget_class(typeId.Id), "H5Tget_class");
        }

        public static int getSize(H5DataTypeId typeId)
        {
            ulong size = (ulong)H5Native.H5Tget_size(typeId.Id);
            if (size == 0)
            {
                throw new H5Exception("H5Tget_size failed.");
            }
            return (int)size;
        }

        public static void setSize(H5DataTypeId typeId, int size)
        {
            H5Lib.Check(H5Native.H5Tset_size(typeId.Id, (UIntPtr)size), "H5Tset_size");
        }

        public static Sign getSign(H5DataTypeId typeId)
        {
            return (Sign)H5Lib.Check(H5Native.H5Tget_sign(typeId.Id), "H5Tget_sign");
        }

        public static Order get_order(H5DataTypeId typeId)
        {
            return (Order)H5Lib.Check(H5Native.H5Tget_order(typeId.Id), "H5Tget_order");
        }

        public static int getPrecision(H5DataTypeId typeId)
        {
            ulong precision = (ulong)H5Native.H5Tget_precision(typeId.Id);
            if (precision == 0)
            {
                throw new H5Exception("H5Tget_precision failed.");
            }
            return (int)precision;
        }

        public static bool isVariableString(H5DataTypeId typeId)
        {
            return H5Lib.Check(H5Native.H5Tis_variable_str(typeId.Id), "H5Tis_variable_str") > 0;
        }

        public static CharSet get_cset(H5DataTypeId typeId)
        {
            return (CharSet)H5Lib.Check(H5Native.H5Tget_cset(typeId.Id), "H5Tget_cset");
        }

        public static int getNMembers(H5DataTypeId typeId)
        {
            return H5Lib.Check(H5Native.H5Tget_nmembers(typeId.Id), "H5Tget_nmembers");
        }

        public static string getMemberName(H5DataTypeId typeId, int index)
        {
            IntPtr name = H5Native.H5Tget_member_name(typeId.Id, (uint)index);
            if (name == IntPtr.Zero)
            {
                throw new H5Exception("H5Tget_member_name failed.");
            }
            try
            {
                return Marshal.PtrToStringUTF8(name);
            }
            finally
            {
                H5Native.H5free_memory(name);
            }
        }

        public static H5DataTypeId getMemberType(H5DataTypeId typeId, int index)
        {
            return new H5DataTypeId(H5Lib.Check(H5Native.H5Tget_member_type(typeId.Id, (uint)index), "H5Tget_member_type"));
        }

        public static H5TClass getMemberClass(H5DataTypeId typeId, int index)
        {
            return (H5TClass)H5Lib.Check(H5Native.H5Tget_member_class(typeId.Id, (uint)index), "H5Tget_member_class");
        }

        public static int getMemberOffset(H5DataTypeId typeId, int index)
        {
            return (int)(ulong)H5Native.H5Tget_member_offset(typeId.Id, (uint)index);
        }

        public static H5DataTypeId getNativeType(H5DataTypeId typeId, Direction direction)
        {
            return new H5DataTypeId(H5Lib.Check(H5Native.H5Tget_native_type(typeId.Id, (int)direction), "H5Tget_native_type"));
        }

        public static H5DataTypeId copy(H5DataTypeId typeId)
        {
            H5Lib.Init();
            return new H5DataTypeId(H5Lib.Check(H5Native.H5Tcopy(typeId.Id), "H5Tcopy"));
        }

        public static H5DataTypeId create(CreateClass typeClass, int size)
        {
            H5Lib.Init();
            return new H5DataTypeId(H5Lib.Check(H5Native.H5Tcreate((int)typeClass, (UIntPtr)size), "H5Tcreate"));
        }

        public static void insert(H5DataTypeId typeId, string name, int offset, H5DataTypeId fieldTypeId)
        {
            H5Lib.Check(H5Native.H5Tinsert(typeId.Id, name, (UIntPtr)offset, fieldTypeId.Id), "H5Tinsert " + name);
        }

        public static void close(H5DataTypeId typeId)
        {
            H5Lib.Check(H5Native.H5Tclose(typeId.Id), "H5Tclose");
        }
    }
}
