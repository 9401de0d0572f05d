// Stand-in for HDF5DotNet's H5D (datasets), calling the HDF5 C library.
namespace HDF5DotNet
{
    public static class H5D
    {
        public static H5DataSetId open(H5LocId locId, string name)
        {
            return new H5DataSetId(H5Lib.Check(H5Native.H5Dopen2(locId.Id, name, 0), "H5Dopen " + name));
        }

        public static H5DataSetId create(H5LocId locId, string name, H5DataTypeId typeId, H5DataSpaceId spaceId)
        {
            return new H5DataSetId(H5Lib.Check(H5Native.H5Dcreate2(locId.Id, name, typeId.Id, spaceId.Id, 0, 0, 0), "H5Dcreate " + name));
        }

        public static H5DataSpaceId getSpace(H5DataSetId dataSetId)
        {
            return new H5DataSpaceId(H5Lib.Check(H5Native.H5Dget_space(dataSetId.Id), "H5Dget_space"));
        }

        public static H5DataTypeId getType(H5DataSetId dataSetId)
        {
            return new H5DataTypeId(H5Lib.Check(H5Native.H5Dget_type(dataSetId.Id), "H5Dget_type"));
        }

        /// <summary>
        /// Reads the whole dataset, converted to the given memory type.
        /// </summary>
        public static void read<T>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<T> data)
        {
            H5Lib.Check(data.Call(p => H5Native.H5Dread(dataSetId.Id, memTypeId.Id, 0, 0, 0, p)), "H5Dread");
        }

        /// <summary>
        /// Reads the selection of the file space into the memory space.
        /// </summary>
        public static void read<T>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5DataSpaceId memSpaceId,
                                   H5DataSpaceId fileSpaceId, H5PropertyListId xferPropListId, H5Array<T> data)
        {
            H5Lib.Check(data.Call(p => H5Native.H5Dread(dataSetId.Id, memTypeId.Id, memSpaceId.Id, fileSpaceId.Id, xferPropListId.Id, p)), "H5Dread");
        }

        /// <summary>
        /// Writes the whole dataset from memory of the given type.
        /// </summary>
        public static void write<T>(H5DataSetId dataSetId, H5DataTypeId memTypeId, H5Array<T> data)
        {
            H5Lib.Check(data.Call(p => H5Native.H5Dwrite(dataSetId.Id, memTypeId.Id, 0, 0, 0, p)), "H5Dwrite");
        }

        public static void close(H5DataSetId dataSetId)
        {
            H5Lib.Check(H5Native.H5Dclose(dataSetId.Id), "H5Dclose");
        }
    }
}
