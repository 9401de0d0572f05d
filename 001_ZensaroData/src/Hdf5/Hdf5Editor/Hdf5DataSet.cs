/*
 * Wraps one dataset inside a group: Open attaches to an existing dataset and Create makes a new
 * one. Both fill the handles, dimensions, member descriptions and byte sizes that Read, Write and
 * Close then rely on. Data moves as raw byte arrays in the file's own type, and compound rows lie
 * back to back at TypeSize bytes each. Only one- and two-dimensional datasets are accepted. Close
 * releases the space, type, native-type and dataset handles and clears DataSetID, so Open can run
 * again.
 */
using System;
using System.Linq;
using HDF5DotNet;

namespace Zensaro.Data.Hdf5.Hdf5Editor
{
    class Hdf5DataSet
    {
        public string DataSetName { get; private set; }
        public Hdf5Group ParentGroup { get; private set; }
        public CompoundTableField[] Fields { get; private set; }
        public H5DataSetId DataSetID { get; private set; }
        public long SpaceSize { get; private set; }
        public long TypeSize { get; private set; }
        public H5DataTypeId NativeType { get; private set; }

        public H5DataTypeId TypeID { get; private set; }

        public H5DataSpaceId SpaceID { get; private set; }
        public long[] Dims { get; private set; }

        public Hdf5DataSet(Hdf5Group parentGroup, string dataSetName)
        {
            DataSetName = dataSetName;
            ParentGroup = parentGroup;
        }

        public void Open()
        {
            // A non-null DataSetID marks the dataset as already open, so a repeated Open returns
            // at once instead of opening a second set of handles.
            if (DataSetID != null)
            {
                return;
            }
            DataSetID = H5D.open(ParentGroup.GroupID, DataSetName);
            SpaceID = H5D.getSpace(DataSetID);
            TypeID = H5D.getType(DataSetID);
            NativeType = H5T.getNativeType(TypeID, H5T.Direction.ASCEND);
            Dims = H5S.getSimpleExtentDims(SpaceID);
            if (Dims.Length > 2)
            {
                throw new Exception(Dims.Length + " dims Data Sets are not supported.");
            }
            // Dims[0] is the row count. SpaceSize uses the full type size, padding included, so
            // 100 rows of 12 bytes give 1200 bytes.
            long count = Dims[0];
            Fields = GetInfo();
            TypeSize = H5T.getSize(TypeID);
            SpaceSize = TypeSize*count;
        }

        /// <summary>
        /// The given type and space handles are stored and later released by Close. Unlike Open,
        /// this makes no check for an already-held dataset.
        /// </summary>
        public void Create(H5DataTypeId typeId, H5DataSpaceId spaceId)
        {
            TypeID = typeId;
            SpaceID = spaceId;
            DataSetID = H5D.create(ParentGroup.GroupID, DataSetName, typeId, SpaceID);
            NativeType = H5T.getNativeType(TypeID, H5T.Direction.ASCEND);
            Dims = H5S.getSimpleExtentDims(SpaceID);
            if (Dims.Length > 2)
            {
                throw new Exception(Dims.Length + " dims Data Sets are not supported.");
            }
            long count = Dims[0];
            Fields = GetInfo();
            TypeSize = H5T.getSize(TypeID);
            SpaceSize = TypeSize * count;
        }

        public void Close()
        {
            if (DataSetID == null)
            {
                return;
            }
            H5S.close(SpaceID);
            H5T.close(TypeID);
            H5T.close(NativeType);
            H5D.close(DataSetID);
            DataSetID = null;
        }

        public byte[] Read()
        {
            // Compound data is read as whole rows: SpaceSize bytes, which is the row count times
            // the full type size.
            if (H5T.getClass(TypeID) == H5T.H5TClass.COMPOUND)
            {
                var datasetValue = new byte[SpaceSize];
                var arr = new H5Array<byte>(datasetValue);
                H5D.read(DataSetID, TypeID, arr);
                return datasetValue;
            }
            if (Dims.Length <= 2)
            {
                long rowElemSize = SpaceSize;
                // For a two-dimensional non-compound dataset the buffer grows by the column count:
                // 10 rows by 3 columns of 4-byte values give 4 * 10 = 40, then 40 * 3 = 120 bytes.
                // A second dimension of 1 adds nothing.
                if (Dims.Length == 2 && Dims[1] != 1)
                {
                    rowElemSize = rowElemSize * Dims[1];
                }
                var data = new byte[rowElemSize];
                H5Array<byte> arr = new H5Array<byte>(data);
                H5D.read(DataSetID, TypeID, arr);
                return data;
            }
            throw new Exception(Dims.Length + " dims Data Sets are not supported.");
        }

        /// <summary>
        /// The buffer is written in the dataset's stored type, so it must already hold rows in that
        /// layout covering the whole extent.
        /// </summary>
        public void Write(byte[] dataSetBuffer)
        {
            var arr = new H5Array<byte>(dataSetBuffer);
            H5D.write(DataSetID, TypeID, arr);
        }

        /// <summary>
        /// Non-compound datasets yield an empty array. For compound ones, the member count comes
        /// from the table info, looked up by name in the parent group, and each member is then
        /// described by its index.
        /// </summary>
        public CompoundTableField[] GetInfo()
        {
            if (H5T.getClass(TypeID) != H5T.H5TClass.COMPOUND)
            {
                return new CompoundTableField[0];
            }
            long fields = H5TB.getTableInfo(ParentGroup.GroupID, DataSetName).nFields;
            var compoundTableInfo = new CompoundTableField[fields];

            for (int i = 0; i < fields; i++)
            {
                var field = new CompoundTableField(TypeID, i);
                compoundTableInfo[i] = field;
            }
            return compoundTableInfo;
        }
    }
}
