// Stand-in for HDF5DotNet's H5G (groups and the objects in them), calling the HDF5 C library.
using System;
using System.Text;

namespace HDF5DotNet
{
    public enum H5GType
    {
        UNKNOWN = -1,
        GROUP = 0,
        DATASET = 1,
        TYPE = 2
    }

    public class ObjectInfo
    {
        public H5GType objectType;

        internal ObjectInfo(H5GType type)
        {
            objectType = type;
        }
    }

    public static class H5G
    {
        private const int H5I_GROUP = 2;
        private const int H5I_DATATYPE = 3;
        private const int H5I_DATASET = 5;

        public static H5GroupId open(H5LocId locId, string name)
        {
            return new H5GroupId(H5Lib.Check(H5Native.H5Gopen2(locId.Id, name, 0), "H5Gopen " + name));
        }

        public static H5GroupId create(H5LocId locId, string name)
        {
            return new H5GroupId(H5Lib.Check(H5Native.H5Gcreate2(locId.Id, name, 0, 0, 0), "H5Gcreate " + name));
        }

        public static void close(H5GroupId groupId)
        {
            H5Lib.Check(H5Native.H5Gclose(groupId.Id), "H5Gclose");
        }

        public static long getNumObjects(H5GroupId groupId)
        {
            H5GInfo info;
            H5Lib.Check(H5Native.H5Gget_info(groupId.Id, out info), "H5Gget_info");
            return (long)info.NLinks;
        }

        /// <summary>
        /// Name of the link at the given position in name order.
        /// </summary>
        public static unsafe string getObjectNameByIndex(H5GroupId groupId, ulong index)
        {
            long length = H5Lib.Check(H5Native.H5Lget_name_by_idx(groupId.Id, ".", 0, 0, index, null, UIntPtr.Zero, 0), "H5Lget_name_by_idx");
            var buffer = new byte[length + 1];
            fixed (byte* p = buffer)
            {
                H5Lib.Check(H5Native.H5Lget_name_by_idx(groupId.Id, ".", 0, 0, index, p, (UIntPtr)buffer.Length, 0), "H5Lget_name_by_idx");
            }
            return Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        /// <summary>
        /// The kind of the object that name leads to (links are always followed).
        /// </summary>
        public static ObjectInfo getObjectInfo(H5GroupId groupId, string name, bool followLink)
        {
            // H5Oopen has to reach the object the name leads to, so a soft link that points at
            // nothing makes this throw H5Exception rather than return an ObjectInfo, whatever
            // followLink says.
            long objectId = H5Lib.Check(H5Native.H5Oopen(groupId.Id, name, 0), "H5Oopen " + name);
            try
            {
                switch (H5Native.H5Iget_type(objectId))
                {
                    case H5I_GROUP:
                        return new ObjectInfo(H5GType.GROUP);
                    case H5I_DATASET:
                        return new ObjectInfo(H5GType.DATASET);
                    case H5I_DATATYPE:
                        return new ObjectInfo(H5GType.TYPE);
                    default:
                        return new ObjectInfo(H5GType.UNKNOWN);
                }
            }
            finally
            {
                H5Native.H5Oclose(objectId);
            }
        }
    }
}
