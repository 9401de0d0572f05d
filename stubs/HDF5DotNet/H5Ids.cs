// Stand-in for HDF5DotNet (the .NET wrapper of the HDF5 C library): the id classes, H5Array<T>,
// the exception type and H5P's default template. Each id holds an HDF5 C hid_t.
using System;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    public class H5Exception : Exception
    {
        public H5Exception(string message)
            : base(message)
        {
        }
    }

    public abstract class H5Id
    {
        protected H5Id(long id)
        {
            Id = id;
        }

        public long Id { get; private set; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }

    /// <summary>
    /// A location: a file or a group.
    /// </summary>
    public abstract class H5LocId : H5Id
    {
        protected H5LocId(long id)
            : base(id)
        {
        }
    }

    public class H5FileId : H5LocId
    {
        internal H5FileId(long id)
            : base(id)
        {
        }
    }

    public class H5GroupId : H5LocId
    {
        internal H5GroupId(long id)
            : base(id)
        {
        }
    }

    public class H5DataSetId : H5Id
    {
        internal H5DataSetId(long id)
            : base(id)
        {
        }
    }

    public class H5DataSpaceId : H5Id
    {
        internal H5DataSpaceId(long id)
            : base(id)
        {
        }
    }

    public class H5DataTypeId : H5Id
    {
        internal H5DataTypeId(long id)
            : base(id)
        {
        }

        /// <summary>
        /// One of the library's predefined types; such an id is not closed.
        /// </summary>
        public H5DataTypeId(H5T.H5Type type)
            : base(H5LibTypes.Get(type))
        {
        }
    }

    public class H5PropertyListId : H5Id
    {
        public H5PropertyListId(H5P.Template template)
            : base((long)template)
        {
        }
    }

    public static class H5P
    {
        public enum Template
        {
            DEFAULT = 0
        }
    }

    /// <summary>
    /// Wraps the managed array that HDF5 reads into or writes from; it is pinned for each call.
    /// </summary>
    public class H5Array<T>
    {
        private readonly T[] _data;

        public H5Array(T[] data)
        {
            _data = data;
        }

        internal int Call(Func<IntPtr, int> nativeCall)
        {
            GCHandle handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
            try
            {
                return nativeCall(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }

    internal static class H5LibTypes
    {
        internal static long Get(H5T.H5Type type)
        {
            switch (type)
            {
                case H5T.H5Type.NATIVE_INT:
                    return H5Lib.ReadGlobalId("H5T_NATIVE_INT_g");
                case H5T.H5Type.NATIVE_FLOAT:
                    return H5Lib.ReadGlobalId("H5T_NATIVE_FLOAT_g");
                case H5T.H5Type.NATIVE_DOUBLE:
                    return H5Lib.ReadGlobalId("H5T_NATIVE_DOUBLE_g");
                case H5T.H5Type.C_S1:
                    return H5Lib.ReadGlobalId("H5T_C_S1_g");
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
