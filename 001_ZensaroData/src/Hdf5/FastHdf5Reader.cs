/*
 * Reads HDF5 files through HDF5DotNet handles. It walks the group tree into H5DataGroupInfo nodes
 * and turns datasets into H5TableColumn arrays. One file handle, opened read-only or borrowed in
 * the constructor, is shared by the instance methods; each one opens its own group, dataset, type
 * and space handles and closes them in a finally block. Table reads choose a path by type class
 * and shape: compound records and two-dimensional arrays become one column per member or per
 * second-dimension index, and one-dimensional numeric data is read straight into a typed array. On
 * the buffered path the whole dataset is read once into a byte array, and per-column readers
 * decode each row slice with little- or big-endian converters.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using HDF5DotNet;

namespace Zensaro.Data.Hdf5
{
    /// <summary>
    /// Holds one HDF5 file handle for its lifetime, and instance methods resolve group and dataset
    /// paths against it. The static ReadDataset overload and the byte converters need no instance.
    /// Dispose closes the handle only when this instance opened or was given ownership of it.
    /// </summary>
    public class FastHdf5Reader : IDisposable
    {
        #region private classes and interfaces

        /// <summary>
        /// Common view of one output column, so the row loop in ReadDataset can drive every column
        /// without knowing its element type. ByteOffset is the column's position inside one record
        /// and Size is its width in bytes.
        /// </summary>
        private interface ITableColumnReader
        {
            /// <summary>
            /// Wraps whatever rows have been decoded so far, with RowCount taken from the array
            /// length.
            /// </summary>
            H5TableColumn GetColumnData();
            /// <summary>
            /// Decodes the value for row rowIndex starting at buffer[offset]; the caller has
            /// already added the row's start position and ByteOffset into offset.
            /// </summary>
            void ReadRow(int rowIndex, byte[] buffer, long offset);
            int Size { get; }
            int ByteOffset { get; }
            string Name { get; }
            H5TableColumnType ColType { get; }
            int RowCount { get; }
            /// <summary>
            /// Allocates the row storage and must run before the first ReadRow, which otherwise
            /// writes into a null array.
            /// </summary>
            void Initialize();
        }

        /// <summary>
        /// Stores one column as T[] and fills it one row at a time through a decode delegate chosen
        /// by GetColumnReader, so the row loop needs no type switch.
        /// </summary>
        private class TableColumnReader<T> : ITableColumnReader
        {
            /// <summary>
            /// Null until Initialize, then sized to RowCount, so rowIndex in ReadRow must stay
            /// below RowCount.
            /// </summary>
            private T[] _data;
            /// <summary>
            /// Takes the whole dataset buffer and an absolute byte offset and returns the value
            /// decoded from the bytes at that offset.
            /// </summary>
            private readonly Func<byte[], long, T> _readFunc;

            public H5TableColumnType ColType { get; private set; }

            public int Size { get; private set; }

            public int ByteOffset { get; private set; }

            public string Name { get; private set; }

            public int RowCount { get; private set; }

            public TableColumnReader(int rowCount, string name, int size, int byteOffset, Func<byte[], long, T> readFunc, H5TableColumnType colType)
            {
                RowCount = rowCount;
                Name = name;
                Size = size;
                ByteOffset = byteOffset;
                _readFunc = readFunc;
                ColType = colType;
            }

            public void Initialize()
            {
                _data = new T[RowCount];
            }

            /// <summary>
            /// Passes the array held here and its length as the row count; calling this before
            /// Initialize fails on the null array.
            /// </summary>
            public H5TableColumn GetColumnData()
            {
                return new H5TableColumn(Name, ColType, _data, _data.Length, Size);
            }

            public void ReadRow(int rowIndex, byte[] buffer, long offset)
            {
                _data[rowIndex] = _readFunc(buffer, offset);
            }
        }

        /// <summary>
        /// Snapshot of one compound member's metadata, queried once so the caller can pick a column
        /// type and decoder without keeping the member's type handle open.
        /// </summary>
        private class CompoundTableField
        {
            public readonly string Name;
            public readonly H5T.H5TClass Class;
            public readonly H5T.Sign Sign;
            public readonly H5T.Order Order;
            public readonly int Size;
            /// <summary>
            /// True when the member is a variable-length string, whose record slot holds a pointer
            /// rather than characters.
            /// </summary>
            public readonly bool IsVariableString;
            /// <summary>
            /// Member position inside one record as reported by the library, including any
            /// alignment padding; this is where the member's column is read from.
            /// </summary>
            public readonly int Offset;
            /// <summary>
            /// Sum of the sizes of all earlier members, as passed in by the caller. It equals
            /// Offset only when there is no padding: a 1-byte member followed by a 4-byte member
            /// aligned to 4 gives the second one Offset 4 but ByteOffset 1.
            /// </summary>
            public readonly int ByteOffset;

            /// <summary>
            /// typeID is the compound type and stays open. Only the member type handle obtained
            /// here is closed before returning, even when one of the queries throws.
            /// </summary>
            public CompoundTableField(H5DataTypeId typeID, int fieldIndex, int byteOffset)
            {
                H5DataTypeId fieldTypeID = null;
                try
                {
                    Name = H5T.getMemberName(typeID, fieldIndex);
                    fieldTypeID = H5T.getMemberType(typeID, fieldIndex);
                    Class = H5T.getMemberClass(typeID, fieldIndex);
                    // These defaults apply to strings and every other non-numeric class, whose
                    // sign and byte order are not queried, so those members stay on the
                    // little-endian, signed path.
                    Sign = H5T.Sign.TWOS_COMPLEMENT;
                    Order = H5T.Order.LE;
                    if (Class == H5T.H5TClass.INTEGER)
                    {
                        Sign = H5T.getSign(fieldTypeID);
                        Order = H5T.get_order(fieldTypeID);
                    }
                    else if (Class == H5T.H5TClass.FLOAT)
                    {
                        Order = H5T.get_order(fieldTypeID);
                    }
                    Offset = H5T.getMemberOffset(typeID, fieldIndex);
                    ByteOffset = byteOffset;
                    // Member width in bytes; for a variable-length string this is the pointer
                    // width, 4 or 8.
                    Size = H5T.getSize(fieldTypeID);
                    IsVariableString = H5T.isVariableString(fieldTypeID);
                }
                finally
                {
                    if (fieldTypeID != null)
                        H5T.close(fieldTypeID);
                }

            }
        }

        #endregion

        /// <summary>
        /// When false, Dispose leaves the file handle open for whoever supplied it.
        /// </summary>
        private readonly bool _disposeFileID;
        /// <summary>
        /// Shared by every group and dataset open in this class; an owning Dispose sets it to null.
        /// </summary>
        private H5FileId _fileID;
        private readonly string _filePath;
        /// <summary>
        /// Cache behind RootGroup, filled on first access and never refreshed.
        /// </summary>
        private H5DataGroupInfo _rootGroup;

        public H5FileId HDF5FileID { get { return _fileID; } }

        /// <summary>
        /// Walks the whole group tree on first use and reuses that snapshot afterwards, so
        /// HasDataSet does not see objects added to the file later.
        /// </summary>
        public H5DataGroupInfo RootGroup
        {
            get
            {
                if (_rootGroup == null)
                {
                    _rootGroup = ReadRootGroupInfo();
                }
                return _rootGroup;
            }
        }

        /// <summary>
        /// Opens filePath itself and takes ownership of the handle.
        /// </summary>
        public FastHdf5Reader(string filePath)
            : this(filePath, null, true)
        {

        }

        /// <summary>
        /// With a null fileID the file is opened read-only here. Otherwise the given handle is
        /// used, and filePath serves only in error messages. disposeFileID then decides whether
        /// Dispose closes the handle.
        /// </summary>
        public FastHdf5Reader(string filePath, H5FileId fileID, bool disposeFileID)
        {
            _disposeFileID = disposeFileID;
            _filePath = filePath;
            if (fileID == null)
            {
                _fileID = H5F.open(filePath, H5F.OpenMode.ACC_RDONLY);
            }
            else
            {
                _fileID = fileID;
            }
        }


        /// <summary>
        /// Get all the datagroup and dataset infos in the root "/" group
        /// </summary>
        /// <returns></returns>
        public H5DataGroupInfo ReadRootGroupInfo()
        {
            // Each call builds a fresh tree; the RootGroup property caches one of these trees.
            H5DataGroupInfo rootInfo = new H5DataGroupInfo();
            GetGroupInfo("/", rootInfo);
            return rootInfo;
        }

        /// <summary>
        /// Keeps the original exception as InnerException and prefixes its message with the file
        /// name alone. A path ending in data.h5 gives "An error occurred while reading data.h5:
        /// ..." followed by the original message.
        /// </summary>
        private Exception WrapException(Exception ex)
        {
            return new Exception(
                string.Format("An error occurred while reading {0}: {1}", Path.GetFileName(_filePath), ex.Message), ex);
        }

        /// <summary>
        /// Fills parent from the group at path parentGroup and recurses into each child group, so
        /// the result mirrors the tree depth-first. Datasets and other non-group objects become
        /// leaf nodes that carry only a name, a location and type text.
        /// </summary>
        private void GetGroupInfo(string parentGroup, H5DataGroupInfo parent)
        {
            H5GroupId groupID = null;
            try
            {
                // Every level opens its own group handle and closes it in finally after its
                // children have been walked, so a deep tree holds one open handle per level during
                // the walk.
                groupID = H5G.open(_fileID, parentGroup);
                // Get group information
                var objInfo = H5G.getObjectInfo(groupID, parentGroup, true);
                // For "/" the name stays "/", because GetNameFromGroupString returns the whole
                // string when the slash is the last character.
                parent.Name = GetNameFromGroupString(parentGroup);
                parent.Location = parentGroup;
                parent.TypeInString = objInfo.objectType.ToString();

                // Iterate through the file to see members of the file.
                long numObjs = H5G.getNumObjects(groupID);

                // Objects do not need to be opened to find out their names.
                if (numObjs > 0)
                {
                    // Children are added in the library's index order for this group.
                    for (long i = 0; i < numObjs; i++)
                    {
                        var childInfo = new H5DataGroupInfo();
                        childInfo.Name = H5G.getObjectNameByIndex(groupID, (ulong)i);
                        // Joins paths with exactly one slash: parent "/" plus "raw" gives "/raw",
                        // and parent "/raw" plus "t1" gives "/raw/t1".
                        if ("/" != parentGroup.Substring(parentGroup.Length - 1, 1))
                        {
                            childInfo.Location = parentGroup + "/" + childInfo.Name;
                        }
                        else
                        {
                            childInfo.Location = parentGroup + childInfo.Name;
                        }
                        // Queried by name relative to this group's handle, so the child does not
                        // have to be opened just to learn its type.
                        var childObjInfo = H5G.getObjectInfo(groupID, childInfo.Name, true);
                        childInfo.TypeInString = childObjInfo.objectType.ToString();
                        parent.Children.Add(childInfo);
                        // Only groups are descended into. The recursion passes the child's full
                        // path, which H5G.open resolves against the file handle.
                        if (childObjInfo.objectType == H5GType.GROUP)
                        {
                            GetGroupInfo(childInfo.Location, childInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every nested call wraps as well, so a failure deep in the tree reaches the
                // caller wrapped once for each level above it.
                throw WrapException(ex);
            }
            finally
            {
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        /// <summary>
        /// Gets the last token. 
        /// </summary>
        /// <param name="parentGroup"></param>
        /// <returns></returns>
        private string GetNameFromGroupString(string parentGroup)
        {
            // "/a/b" gives "b". "/" gives "/" because its slash is the last character, and "/a/"
            // is returned whole for the same reason. A string without any slash is returned
            // unchanged.
            int index = parentGroup.LastIndexOf('/');
            if ((index >= 0) && (index < (parentGroup.Length - 1)))
            {
                return parentGroup.Substring(index + 1);
            }
            return parentGroup;
        }



        // DataSet's type class 
        // String data are read into string[] using ReadDataset_String() method.
        public string GetDatasetType(string dataGroupName, string dataSetName)
        {
            H5GroupId groupID = null;
            H5DataSetId datasetID = null;
            H5DataSpaceId dataSpaceID = null;
            H5DataTypeId dataTypeID = null;

            try
            {
                // Open the group and dataset.
                groupID = H5G.open(_fileID, dataGroupName);
                datasetID = H5D.open(groupID, dataSetName);
                dataSpaceID = H5D.getSpace(datasetID);
                dataTypeID = H5D.getType(datasetID);
                var dataTypeClass = H5T.getClass(dataTypeID);
                // Returns the ToString text of the H5TClass enum, so callers compare against enum
                // member names; compound, string and numeric datasets all report only their class.
                return dataTypeClass.ToString();
            }
            catch (Exception ex)
            {
                throw WrapException(ex);
            }
            finally
            {
                if (dataTypeID != null)
                {
                    H5T.close(dataTypeID);
                }
                if (dataSpaceID != null)
                {
                    H5S.close(dataSpaceID);
                }
                if (datasetID != null)
                {
                    H5D.close(datasetID);
                }
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        /// <summary>
        /// Reads the dataset column.
        /// </summary>
        /// <param name="dataGroupName">Name of the data group.</param>
        /// <param name="dataSetName">Name of the data set.</param>
        /// <param name="colName">Name of the col.</param>
        /// <returns></returns>
        public H5TableColumn ReadDatasetColumn(CancellationToken cancelToken, string dataGroupName, string dataSetName, string colName)
        {
            // Passes a one-name filter. For a one-dimensional dataset the single column is named
            // colName whether or not anything matches it; for compound data, colName must equal a
            // member name exactly.
            H5TableColumn[] cols = ReadDataset(cancelToken, dataGroupName, dataSetName, new string[] { colName });
            // Only reached for compound datasets that have no member of that name, because every
            // other shape yields at least one column or throws.
            if (cols.Length == 0)
                throw new Exception(string.Format("The column {0} does not exist. (datagroup={1}, dataset={2})", colName, dataGroupName, dataSetName));
            else
                return cols[0];
        }

        /// <summary>
        /// Reads the complete dataset into a set of objects (e.g. String[], Float[], or Int[]), depending on the type of the dataset.
        /// </summary>
        /// <param name="dataGroupName">Name of a Data Group.</param>
        /// <param name="dataSetName">Name of a Data Set.</param>
        /// <param name="columnsToRead">The columns to read. Should be null NOT to specify.
        /// No FixedLengthString is supported</param>
        /// <returns></returns>
        public H5TableColumn[] ReadDataset(CancellationToken cancelToken, string dataGroupName, string dataSetName, string[] columnsToRead = null)
        {
            // Resolves the group and dataset by name and delegates the reading. Unlike the other
            // public readers here, exceptions pass through without the file-name wrapper.
            H5GroupId groupID = null;
            H5DataSetId datasetID = null;

            try
            {
                // Open the group and dataset.
                groupID = H5G.open(_fileID, dataGroupName);
                datasetID = H5D.open(groupID, dataSetName);
                // The static overload does not close datasetID; this method owns the handle and
                // closes it in finally after the columns are built.
                return ReadDataset(cancelToken, datasetID, columnsToRead);
            }
            finally
            {
                if (datasetID != null)
                {
                    H5D.close(datasetID);
                }
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        /// <summary>
        /// Describes columns (name, type, size and row count) from type metadata alone, passing
        /// null data, so no values are read from the file.
        /// </summary>
        public H5TableColumn[] GetDatasetColumnInfos(string dataGroupName, string dataSetName)
        {
            H5GroupId groupID = null;
            H5DataSetId datasetID = null;
            H5DataTypeId dataTypeID = null;
            H5DataSpaceId dataSpaceID = null;

            try
            {
                // Open the group and dataset.
                groupID = H5G.open(_fileID, dataGroupName);
                datasetID = H5D.open(groupID, dataSetName);

                // Get dataset information.
                dataTypeID = H5D.getType(datasetID);
                dataSpaceID = H5D.getSpace(datasetID);
                // The row count is the first extent only. A second extent does not split the type
                // into columns here, so a two-dimensional dataset is described as one column.
                var dims = (int)H5S.getSimpleExtentDims(dataSpaceID)[0];
                var dataTypeSize = H5T.getSize(dataTypeID);
                var dataTypeClass = H5T.getClass(dataTypeID);
                ITableColumnReader[] colReaders;
                if (dataTypeClass == H5T.H5TClass.COMPOUND)
                {
                    // A null filter keeps every member, in the file's member order.
                    colReaders = GetCompoundColumnReaders(dims, dataTypeID, null);
                    if (colReaders.Length == 0)
                    {
                        return new H5TableColumn[0];
                    }
                }
                else
                {
                    colReaders = new ITableColumnReader[1];
                    var isVariableString = H5T.isVariableString(dataTypeID);
                    H5T.Order order = H5T.Order.LE; // not set
                    H5T.Sign sign = H5T.Sign.TWOS_COMPLEMENT;
                    if (dataTypeClass == H5T.H5TClass.INTEGER)
                    {
                        sign = H5T.getSign(dataTypeID);
                        order = H5T.get_order(dataTypeID);
                    }
                    else if (dataTypeClass == H5T.H5TClass.FLOAT)
                    {
                        order = H5T.get_order(dataTypeID);
                    }
                    var colType = GetColumnType(dataTypeClass, isVariableString, (int)dataTypeSize, sign);
                    // The reader is built only for its metadata and Initialize is never called, so
                    // no row array is allocated. The name is empty because a plain dataset has no
                    // member names.
                    colReaders[0] = GetColumnReader(colType, (int)dataTypeSize, 0, dims, string.Empty, order == H5T.Order.BE);
                }

                // Each reader got RowCount from dims[0], so every returned info reports the
                // dataset's first extent.
                return colReaders.Select(c=>new H5TableColumn(c.Name, c.ColType, null, c.RowCount, c.Size)).ToArray();

            }
            finally
            {
                if (dataSpaceID != null)
                {
                    H5S.close(dataSpaceID);
                }
                if (dataTypeID != null)
                {
                    H5T.close(dataTypeID);
                }
                if (datasetID != null)
                {
                    H5D.close(datasetID);
                }
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        /// <summary>
        /// Reads the dataset.
        /// </summary>
        /// <param name="cancelToken"></param>
        /// <param name="dataSetID">The dataset.</param>
        /// <param name="columnsToRead">The columns to read. Should be null NOT to specify. 
        /// No FixedLengthString is supported</param>
        /// <returns></returns>
        public static H5TableColumn[] ReadDataset(CancellationToken cancelToken, H5DataSetId dataSetID, string[] columnsToRead = null)
        {
            H5DataTypeId dataTypeID = null;
            H5DataSpaceId dataSpaceID = null;

            try
            {
                // Checked before any work starts, again before and after the bulk read, and once
                // per row. Cancellation can therefore stop the call between stages but not inside
                // H5D.read.
                cancelToken.ThrowIfCancellationRequested();
                // Open the group and dataset.
                dataTypeID = H5D.getType(dataSetID);
                // Get dataset information.
                dataSpaceID = H5D.getSpace(dataSetID);
                // dims[0] is used as the row count for every shape; if dims has no entries,
                // indexing dims[0] throws.
                var dims = H5S.getSimpleExtentDims(dataSpaceID);
                var dataLength = (int)dims[0];

                long dataTypeSize = H5T.getSize(dataTypeID);
                // Bytes for the whole dataset in the stored type's layout; for example, 1000 rows
                // of 16-byte records need 16000 bytes.
                var dataTotalSize = dataTypeSize * dataLength;
                var dataTypeClass = H5T.getClass(dataTypeID);
                ITableColumnReader[] colReaders;
                if (dataTypeClass == H5T.H5TClass.COMPOUND)
                {
                    //the dataType is a struct                    
                    colReaders = GetCompoundColumnReaders(dataLength, dataTypeID, columnsToRead);
                    // An empty result means no member name matched the filter, and nothing is read
                    // from the file.
                    if (colReaders.Length == 0)
                    {
                        return new H5TableColumn[0];
                    }
                }
                else
                {
                    // A single column of N rows and an N×1 array are treated the same way.
                    if (dims.Length == 1 || (dims.Length == 2 && dims[1] == 1))
                    {
                        // the dataType is a one dimension column -- normal metrics.
                        colReaders = new ITableColumnReader[1];
                        var isVariableString = H5T.isVariableString(dataTypeID);
                        H5T.Order order = H5T.Order.LE; // not set
                        H5T.Sign sign = H5T.Sign.TWOS_COMPLEMENT;
                        if (dataTypeClass == H5T.H5TClass.INTEGER)
                        {
                            sign = H5T.getSign(dataTypeID);
                            order = H5T.get_order(dataTypeID);
                        }
                        else if (dataTypeClass == H5T.H5TClass.FLOAT)
                        {
                            order = H5T.get_order(dataTypeID);
                        }
                        var colType = GetColumnType(dataTypeClass, isVariableString, (int)dataTypeSize, sign);
                        // For plain data the column name comes from the filter only when exactly
                        // one name was given; otherwise it stays empty.
                        string columnToRead = string.Empty;
                        if(columnsToRead!=null && columnsToRead.Length == 1)
                        {
                            columnToRead = columnsToRead[0];
                        }
                        colReaders[0] = GetColumnReader(colType, (int)dataTypeSize, 0, dataLength, columnToRead, order == H5T.Order.BE);
                        // Numeric types return early. CreateScalarColumn reads them straight into
                        // a typed array, skipping the byte buffer, the row loop and the later
                        // cancellation checks. String types match no case here and continue to the
                        // buffered path below.
                        switch (colReaders[0].ColType)
                        {
                            case H5TableColumnType.Float:
                                return new[] { CreateScalarColumn<float>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.Double:
                                return new[] { CreateScalarColumn<double>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.Short:
                                return new[] { CreateScalarColumn<short>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.Int:
                                return new[] { CreateScalarColumn<int>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.Long:
                                return new[] { CreateScalarColumn<long>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.UShort:
                                return new[] { CreateScalarColumn<ushort>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.UInt:
                                return new[] { CreateScalarColumn<uint>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.ULong:
                                return new[] { CreateScalarColumn<ulong>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.SByte:
                                return new[] { CreateScalarColumn<sbyte>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                            case H5TableColumnType.Byte:
                                return new[] { CreateScalarColumn<byte>(dataSetID, dataTypeID, colReaders[0].Name, colReaders[0].ColType, dataLength, colReaders[0].Size) };
                        }
                    }
                    else if (dims.Length == 2 && dims[1] != 1)
                    {
                        //the dims is a two dimensional array -- probably from a 2d matrix.
                        colReaders = GetTwoDimensionColumnReaders(dataLength, (int)dims[1], dataTypeClass, dataTypeID, (int)dataTypeSize);
                        // From here on, one row is a whole line of the matrix. For dims [100, 3]
                        // of 8-byte doubles, dataTypeSize becomes 24 and dataTotalSize 2400, and
                        // the three readers sit at offsets 0, 8 and 16.
                        dataTypeSize = dataTypeSize * dims[1];
                        dataTotalSize = dataTotalSize * dims[1];
                    }
                    else
                    {
                        // Reached for datasets with three or more dimensions.
                        throw new Exception("Unable to read dataset because the dims or dataTypeClass is not supported.");
                    }
                }

                cancelToken.ThrowIfCancellationRequested();
                var buffer = new byte[dataTotalSize];
                // Reads with the dataset's own type as the memory type, so numeric bytes keep
                // their stored order. That is why big-endian columns are given byte-swapping
                // decoders.
                H5D.read(dataSetID, dataTypeID, new H5Array<byte>(buffer)); // read into the buffer 
                cancelToken.ThrowIfCancellationRequested();
                // Row arrays are allocated only now, after the read has succeeded and cancellation
                // has been checked again.
                foreach (var col in colReaders)
                {
                    col.Initialize();
                }

                //parse the data into TableColumnInfo
                for (int r = 0; r < dataLength; r++)
                {
                    cancelToken.ThrowIfCancellationRequested();
                    // Start of row r inside the buffer. Row 3 of 16-byte records starts at byte
                    // 48, so a member at offset 8 is decoded from byte 56.
                    var baseOffset = (long)r * dataTypeSize;
                    for (int c = 0; c < colReaders.Length; c++)
                    {
                        var tableCol = colReaders[c];
                        tableCol.ReadRow(r, buffer, baseOffset + tableCol.ByteOffset);
                    }
                }

                // One column per reader, in reader order: member order for compound data and
                // second-dimension index order for matrices.
                var tableColumns = new H5TableColumn[colReaders.Length];
                for (int i = 0; i < colReaders.Length; i++)
                {
                    tableColumns[i] = colReaders[i].GetColumnData();
                }

                return tableColumns;
            }
            finally
            {
                // Only the type and space handles are closed here; dataSetID belongs to the
                // caller.
                if (dataSpaceID != null)
                {
                    H5S.close(dataSpaceID);
                }
                if (dataTypeID != null)
                {
                    H5T.close(dataTypeID);
                }
            }
        }


        /// <summary>
        /// Lets the library fill a T[] directly, using the dataset's own type as the memory type,
        /// so T's width must match the stored element width. fieldSize is carried into the column
        /// unchanged.
        /// </summary>
        private static H5TableColumn CreateScalarColumn<T>(H5DataSetId datasetID, H5DataTypeId dataTypeID, string name, H5TableColumnType colType, int rowCount, int fieldSize)
        {
            var tempParent = new T[rowCount];
            H5D.read(datasetID, dataTypeID, new H5Array<T>(tempParent));
            return new H5TableColumn(name, colType, tempParent, rowCount, fieldSize);
        }

        /// <summary>
        /// Reader order follows the file's member order, not the order of columnsToRead. Requested
        /// names that are not members are ignored, and a name repeated in the filter still selects
        /// its member only once.
        /// </summary>
        private static ITableColumnReader[] GetCompoundColumnReaders(int rowCount, H5DataTypeId dataTypeID, string[] columnsToRead)
        {
            //map the data to tableColInfos by their names
            int fieldCount = H5T.getNMembers(dataTypeID);
            // Capacity hint only: the smaller of the member count and the number of requested
            // names.
            var colReaders = new List<ITableColumnReader>(Math.Min(fieldCount, columnsToRead == null ? fieldCount : columnsToRead.Length));
            int byteOffset = 0;
            for (int i = 0; i < fieldCount; i++)
            {
                // Metadata is queried for every member, including members the filter will drop.
                var field = new CompoundTableField(dataTypeID, i, byteOffset);
                // The running total must grow for every member, not only for selected ones.
                // Columns are read at the member's declared offset, which also counts any padding.
                byteOffset = byteOffset + field.Size;
                // Contains on the string array compares names case-sensitively.
                if (columnsToRead == null || columnsToRead.Contains(field.Name))
                {
                    H5TableColumnType fieldType = GetColumnType(field.Class, field.IsVariableString, field.Size,
                                                                  field.Sign);
                    // The column is placed in the record by field.Offset, not by the running
                    // byteOffset. The big-endian flag can only be set for integer and float
                    // members, the only classes whose byte order is queried.
                    colReaders.Add(GetColumnReader(fieldType, field.Size, field.Offset, rowCount, field.Name, field.Order == H5T.Order.BE));

                }
            }
            return colReaders.ToArray();
        }

        /// <summary>
        /// Every column shares the dataset's single element type. Column i is read from i *
        /// fieldSize bytes into each row and is named by its 1-based index as text.
        /// </summary>
        private static ITableColumnReader[] GetTwoDimensionColumnReaders(int rowCount, int colCount, H5T.H5TClass dataTypeClass, H5DataTypeId dataTypeID, int fieldSize)
        {
            var isVariableString = H5T.isVariableString(dataTypeID);
            H5T.Order order = H5T.Order.LE; // not set
            H5T.Sign sign = H5T.Sign.TWOS_COMPLEMENT;
            if (dataTypeClass == H5T.H5TClass.INTEGER)
            {
                sign = H5T.getSign(dataTypeID);
                order = H5T.get_order(dataTypeID);
            }
            else if (dataTypeClass == H5T.H5TClass.FLOAT)
            {
                order = H5T.get_order(dataTypeID);
            }
            var colType = GetColumnType(dataTypeClass, isVariableString, fieldSize, sign);
            var colReaders = new ITableColumnReader[colCount];
            for (int i = 0; i < colCount; i++)
            {
                // With fieldSize 4, for example, column "3" reads bytes 8 to 11 of each row.
                colReaders[i] = GetColumnReader(colType, fieldSize, i * fieldSize, rowCount, (i + 1).ToString(), order == H5T.Order.BE);
            }
            return colReaders;
        }

        /// <summary>
        /// Chooses the decode delegate by column type and byte order. It throws for column types
        /// that have no decoder, and for string columns flagged as big-endian.
        /// </summary>
        private static ITableColumnReader GetColumnReader(H5TableColumnType colType, int fieldSize, int byteOffset, int rowCount, string colName, bool isBigEndian)
        {
            if (!isBigEndian)
            {
                switch (colType)
                {
                    case H5TableColumnType.VariableLengthString:
                        // A variable-length string slot holds a native pointer, so its width picks
                        // 64-bit or 32-bit pointer reading; any other width throws.
                        if (fieldSize == 8)
                            return new TableColumnReader<string>(rowCount, colName, fieldSize, byteOffset, ReadVariableString_64Bit, colType);
                        else if (fieldSize == 4)
                            return new TableColumnReader<string>(rowCount, colName, fieldSize, byteOffset, ReadVariableString_32Bit, colType);
                        else
                            throw new Exception("field size is not 8 or 4 for VariableLengthString");
                    case H5TableColumnType.FixedLengthString:
                        // One scratch array per column reader, reused by the closure below on
                        // every row.
                        byte[] buffer = new byte[fieldSize];
                        Func<byte[], long, string> readFunc = (bytes, offset) =>
                        {
                            for (int j = 0; j < fieldSize; j++)
                            {
                                //copy to the buffer
                                buffer[j] = bytes[offset + j];
                            }
                            // The bytes are decoded as ASCII and cut at the first NUL, so a padded
                            // field "ab\0\0" yields "ab". A full field with no NUL keeps all
                            // fieldSize characters.
                            string fieldValue = Encoding.ASCII.GetString(buffer);
                            return FormatString(fieldValue);
                        };
                        return new TableColumnReader<string>(rowCount, colName, fieldSize, byteOffset, readFunc, colType);
                    case H5TableColumnType.Float:
                        return new TableColumnReader<float>(rowCount, colName, fieldSize, byteOffset, BytesToFloat, colType);
                    case H5TableColumnType.Double:
                        return new TableColumnReader<double>(rowCount, colName, fieldSize, byteOffset, BytesToDouble, colType);
                    case H5TableColumnType.Short:
                        return new TableColumnReader<short>(rowCount, colName, fieldSize, byteOffset, BytesToInt16, colType);
                    case H5TableColumnType.Int:
                        return new TableColumnReader<int>(rowCount, colName, fieldSize, byteOffset, BytesToInt32, colType);
                    case H5TableColumnType.Long:
                        return new TableColumnReader<long>(rowCount, colName, fieldSize, byteOffset, BytesToInt64, colType);
                    case H5TableColumnType.UShort:
                        return new TableColumnReader<ushort>(rowCount, colName, fieldSize, byteOffset, BytesToUInt16, colType);
                    case H5TableColumnType.UInt:
                        return new TableColumnReader<uint>(rowCount, colName, fieldSize, byteOffset, BytesToUInt32, colType);
                    case H5TableColumnType.ULong:
                        return new TableColumnReader<ulong>(rowCount, colName, fieldSize, byteOffset, BytesToUInt64, colType);
                    case H5TableColumnType.SByte:
                        return new TableColumnReader<sbyte>(rowCount, colName, fieldSize, byteOffset, BytesToSByte, colType);
                    case H5TableColumnType.Byte:
                        return new TableColumnReader<byte>(rowCount, colName, fieldSize, byteOffset, BytesToByte, colType);
                    default:
                        throw new Exception("Unknown H5TableColumnType: " + colType.ToString());
                }
            }
            else
            {
                switch (colType)
                {
                    case H5TableColumnType.VariableLengthString:
                    case H5TableColumnType.FixedLengthString:
                        throw new Exception(string.Format("BigEndian is not supported for the col type {0} in this HDF5 reader.", colType));
                    case H5TableColumnType.Float:
                        return new TableColumnReader<float>(rowCount, colName, fieldSize, byteOffset, BytesToFloat_BigEndian, colType);
                    case H5TableColumnType.Double:
                        return new TableColumnReader<double>(rowCount, colName, fieldSize, byteOffset, BytesToDouble_BigEndian, colType);
                    case H5TableColumnType.Short:
                        return new TableColumnReader<short>(rowCount, colName, fieldSize, byteOffset, BytesToInt16_BigEndian, colType);
                    case H5TableColumnType.Int:
                        return new TableColumnReader<int>(rowCount, colName, fieldSize, byteOffset, BytesToInt32_BigEndian, colType);
                    case H5TableColumnType.Long:
                        return new TableColumnReader<long>(rowCount, colName, fieldSize, byteOffset, BytesToInt64_BigEndian, colType);
                    case H5TableColumnType.UShort:
                        return new TableColumnReader<ushort>(rowCount, colName, fieldSize, byteOffset, BytesToUInt16_BigEndian, colType);
                    case H5TableColumnType.UInt:
                        return new TableColumnReader<uint>(rowCount, colName, fieldSize, byteOffset, BytesToUInt32_BigEndian, colType);
                    case H5TableColumnType.ULong:
                        return new TableColumnReader<ulong>(rowCount, colName, fieldSize, byteOffset, BytesToUInt64_BigEndian, colType);
                    case H5TableColumnType.SByte:
                        // A single byte has no byte order, so both branches use the same one-byte
                        // readers.
                        return new TableColumnReader<sbyte>(rowCount, colName, fieldSize, byteOffset, BytesToSByte, colType);
                    case H5TableColumnType.Byte:
                        return new TableColumnReader<byte>(rowCount, colName, fieldSize, byteOffset, BytesToByte, colType);
                    default:
                        throw new Exception("Unknown H5TableColumnType: " + colType.ToString());
                }
            }
        }

        /// <summary>
        /// Reads a 4-byte pointer from the record and copies the NUL-terminated ANSI string it
        /// points to. A zero pointer yields null rather than an empty string.
        /// </summary>
        public static string ReadVariableString_32Bit(byte[] bytes, long offset)
        {
            // The pointer value is decoded with the same 4-byte reader used for integers.
            IntPtr ip = (IntPtr)BytesToInt32(bytes, offset);
            if (ip == IntPtr.Zero)
                return null;
            string s = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ip);
            return FormatString(s);
        }

        /// <summary>
        /// Same as the 32-bit form, but the record slot holds an 8-byte pointer.
        /// </summary>
        public static string ReadVariableString_64Bit(byte[] bytes, long offset)
        {
            IntPtr ip = (IntPtr)BytesToInt64(bytes, offset);
            if (ip == IntPtr.Zero)
                return null;
            string s = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ip);
            return FormatString(s);

        }

        /// <summary>
        /// Returns the text before the first NUL, so "abc\0xyz" gives "abc"; null and empty strings
        /// come back unchanged.
        /// </summary>
        private static string FormatString(string s)
        {
            if (s != null && s.Length > 0)
            {
                int len = s.IndexOf('\0');
                if (len >= 0)
                    return s.Substring(0, len);
            }
            return s;
        }


        #region bytesToType functions

        /// <summary>
        /// The plain converters read host byte order at offsets that are multiples of their width,
        /// and assemble little-endian on a little-endian host otherwise, so both paths agree there.
        /// The _BigEndian converters always assemble most-significant byte first. BytesToByte
        /// simply returns the byte at offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte BytesToByte(byte[] bytes, long offset)
        {
            return bytes[offset];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static sbyte BytesToSByte(byte[] bytes, long offset)
        {
            // Reinterprets the bit pattern, so 0xFF becomes -1.
            return (sbyte)bytes[offset];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe double BytesToDouble(byte[] bytes, long offset)
        {
            long longValue = BytesToInt64(bytes, offset);
            // Reinterprets the 64 bits as a double with no numeric conversion; bits
            // 0x3FF0000000000000 give 1.0.
            return *(double*)(&longValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe float BytesToFloat(byte[] bytes, long offset)
        {
            int intValue = BytesToInt32(bytes, offset);
            // Same reinterpretation for 32 bits; bits 0x3F800000 give 1.0f.
            return *(float*)(&intValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe long BytesToInt64(byte[] bytes, long offset)
        {
            // Indexing bytes[offset] checks only the first byte. The seven bytes after it are read
            // through the pointer, so offset + 8 must not exceed the array length.
            fixed (byte* b0 = &bytes[offset])
            {
                // An offset that is a multiple of 8 takes a single 8-byte load; any other offset
                // assembles the value byte by byte.
                if (offset % 8 == 0)
                {
                    return *(long*)b0;
                }
                else
                {
                    // Copied from BitConverter.ToInt64

                    if (BitConverter.IsLittleEndian)
                    {
                        // On a little-endian host byte 0 is least significant, so bytes 01 00 00
                        // 00 00 00 00 00 give 1 here, the same value the single load gives.
                        int i1 = *(b0) | *(b0 + 1) << 8 | *(b0 + 2) << 16 | *(b0 + 3) << 24;
                        int i2 = *(b0 + 4) | *(b0 + 5) << 8 | *(b0 + 6) << 16 | *(b0 + 7) << 24;

                        // The uint cast stops the low half from being sign-extended. With i1 = -1
                        // and i2 = 0 the result is 4294967295; without the cast the OR would give
                        // -1.
                        return (uint)i1 | ((long)i2 << 32);
                    }
                    else
                    {
                        int i1 = *(b0) << 24 | *(b0 + 1) << 16 | *(b0 + 2) << 8 | *(b0 + 3);
                        int i2 = *(b0 + 4) << 24 | *(b0 + 5) << 16 | *(b0 + 6) << 8 | *(b0 + 7);

                        return (uint)(i2) | ((long)i1 << 32);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe int BytesToInt32(byte[] bytes, long offset)
        {
            fixed (byte* b0 = &bytes[offset])
            {
                // Same pattern at 4-byte width: bytes 2C 01 00 00 at offset 5 give 300 on a
                // little-endian host.
                if (offset % 4 == 0)
                {
                    return *(int*)b0;
                }
                else
                {
                    //copied from BitConverter.ToInt32

                    if (BitConverter.IsLittleEndian)
                    {
                        return *(b0) | *(b0 + 1) << 8 | *(b0 + 2) << 16 | *(b0 + 3) << 24;
                    }
                    else
                    {
                        return *(b0) << 24 | *(b0 + 1) << 16 | *(b0 + 2) << 8 | *(b0 + 3);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe short BytesToInt16(byte[] bytes, long offset)
        {
            fixed (byte* b0 = &bytes[offset])
            {
                // Same pattern at 2-byte width: bytes FF FF give -1 on either path.
                if (offset % 2 == 0)
                {
                    return *(short*)b0;
                }
                else
                {
                    //copied from BitConverter.ToInt16

                    if (BitConverter.IsLittleEndian)
                    {
                        return (short)(*(b0) | *(b0 + 1) << 8);
                    }
                    else
                    {
                        return (short)(*(b0) << 8 | *(b0 + 1));
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong BytesToUInt64(byte[] bytes, long offset)
        {
            // The same eight bytes read as unsigned, so a signed -1 becomes 18446744073709551615.
            return (ulong)BytesToInt64(bytes, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint BytesToUInt32(byte[] bytes, long offset)
        {
            // The same four bytes read as unsigned, so a signed -1 becomes 4294967295.
            return (uint)BytesToInt32(bytes, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort BytesToUInt16(byte[] bytes, long offset)
        {
            return (ushort)BytesToInt16(bytes, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe double BytesToDouble_BigEndian(byte[] bytes, long offset)
        {
            // The bytes are put into host order before the bits are reinterpreted, so big-endian
            // bytes 3F F0 00 00 00 00 00 00 give 1.0.
            long longValue = BytesToInt64_BigEndian(bytes, offset);
            return *(double*)(&longValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe float BytesToFloat_BigEndian(byte[] bytes, long offset)
        {
            int intValue = BytesToInt32_BigEndian(bytes, offset);
            return *(float*)(&intValue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe long BytesToInt64_BigEndian(byte[] bytes, long offset)
        {
            fixed (byte* b0 = &bytes[offset])
            {
                // Bytes 0 to 3 build the high half and bytes 4 to 7 the low half, so 00 00 00 00
                // 00 00 01 02 gives 258.
                int i1 = *(b0) << 24 | *(b0 + 1) << 16 | *(b0 + 2) << 8 | *(b0 + 3);
                int i2 = *(b0 + 4) << 24 | *(b0 + 5) << 16 | *(b0 + 6) << 8 | *(b0 + 7);

                // The uint cast keeps a low half with its top bit set from filling the high 32
                // bits with ones.
                return (uint)(i2) | ((long)i1 << 32);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe int BytesToInt32_BigEndian(byte[] bytes, long offset)
        {
            fixed (byte* b0 = &bytes[offset])
            {
                // Most-significant byte first: 00 00 01 2C gives 300.
                return *(b0) << 24 | *(b0 + 1) << 16 | *(b0 + 2) << 8 | *(b0 + 3);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe short BytesToInt16_BigEndian(byte[] bytes, long offset)
        {
            fixed (byte* b0 = &bytes[offset])
            {
                // Bytes FF FE give -2.
                return (short)(*(b0) << 8 | *(b0 + 1));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong BytesToUInt64_BigEndian(byte[] bytes, long offset)
        {
            return (ulong)BytesToInt64_BigEndian(bytes, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint BytesToUInt32_BigEndian(byte[] bytes, long offset)
        {
            return (uint)BytesToInt32_BigEndian(bytes, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort BytesToUInt16_BigEndian(byte[] bytes, long offset)
        {
            return (ushort)BytesToInt16_BigEndian(bytes, offset);
        }
        #endregion



        /// <summary>
        /// Reads the dataset_ float.
        /// </summary>
        /// <param name="dataGroupName">Name of the data group.</param>
        /// <param name="dataSetName">Name of the data set.</param>
        /// <returns></returns>
        public float[] ReadDataset_Float(string dataGroupName, string dataSetName)
        {
            H5GroupId groupID = null;
            H5DataSetId datasetID = null;
            H5DataSpaceId dataSpaceID = null;
            H5DataTypeId dataTypeID = null;

            try
            {
                // Open the group and dataset.
                groupID = H5G.open(_fileID, dataGroupName);
                datasetID = H5D.open(groupID, dataSetName);
                dataSpaceID = H5D.getSpace(datasetID);
                dataTypeID = H5D.getType(datasetID);

                H5T.H5TClass classType = H5T.getClass(dataTypeID);
                // Only float-class data is accepted. The read below asks for native float, so the
                // library converts the stored width and byte order, and 8-byte values arrive
                // narrowed to float.
                if (classType != H5T.H5TClass.FLOAT)
                {
                    throw new Exception("Expecting Float as H5Tclass but found " + classType.ToString());
                }
                long[] dims = H5S.getSimpleExtentDims(dataSpaceID);
                // Rejects a dataspace with no dimensions. A dataset with dims [0] passes this
                // check and yields an empty array.
                if (dims.Length < 1)
                {
                    throw new Exception(string.Format(
                                            "Expecting dimension's length to be greater than 0. DataGroup={0} DataSet={1}", dataGroupName, dataSetName));
                }

                // For example, dims [10, 4] allocate 40 floats, filled in row-major order.
                float[] data = new float[dims.Aggregate(1L, (a, b) => a * b)];
                // The library converts from the stored float type to the native float. The array
                // holds every element, the product of all extents.
                H5D.read(datasetID, new H5DataTypeId(H5T.H5Type.NATIVE_FLOAT), new H5Array<float>(data)); // read into the float array
                return data;

            }
            catch (Exception ex)
            {
                throw WrapException(ex);
            }
            finally
            {
                if (dataTypeID != null)
                {
                    H5T.close(dataTypeID);
                }
                if (dataSpaceID != null)
                {
                    H5S.close(dataSpaceID);
                }
                if (datasetID != null)
                {
                    H5D.close(datasetID);
                }
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        /// <summary>
        /// Determines whether [has data set] [the specified data group name].
        /// </summary>
        /// <param name="dataGroupName">Name of the data group.</param>
        /// <param name="dataSetName">Name of the data set.</param>
        /// <returns>
        /// 	<c>true</c> if [has data set] [the specified data group name]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasDataSet(string dataGroupName, string dataSetName)
        {
            H5DataGroupInfo parentGroup;

            // Null, empty or "/" all mean the root group itself.
            if (string.IsNullOrEmpty(dataGroupName) || dataGroupName == "/")
            {
                parentGroup = RootGroup;
            }
            else
            {
                // Any other name is compared, ignoring case, with the names of the root's direct
                // children only. A nested path such as "/a/b", or even "/a", therefore finds
                // nothing, and the first match wins.
                parentGroup = RootGroup.Children.FirstOrDefault(g => dataGroupName.Equals(g.Name, StringComparison.OrdinalIgnoreCase));
            }

            // A match needs both the name, ignoring case, and the type text "Dataset" recorded by
            // GetGroupInfo, also ignoring case. A group with the same name does not count.
            return
                parentGroup != null &&
                parentGroup.Children.Any(c => dataSetName.Equals(c.Name, StringComparison.OrdinalIgnoreCase) &&
                    "Dataset".Equals(c.TypeInString, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the dataset_ string.
        /// </summary>
        /// <param name="dataGroupName">Name of the data group.</param>
        /// <param name="dataSetName">Name of the data set.</param>
        /// <returns></returns>
        public string[] ReadDataset_String(string dataGroupName, string dataSetName)
        {
            H5GroupId groupID = null;
            H5DataSetId datasetID = null;
            H5DataSpaceId dataSpaceID = null;
            H5DataTypeId dataTypeID = null;

            try
            {
                // Open the group and dataset.
                groupID = H5G.open(_fileID, dataGroupName);
                datasetID = H5D.open(groupID, dataSetName);
                dataSpaceID = H5D.getSpace(datasetID);
                dataTypeID = H5D.getType(datasetID);

                H5T.H5TClass classType = H5T.getClass(dataTypeID);
                if (classType != H5T.H5TClass.STRING)
                {
                    throw new Exception("Expecting STRING as H5Tclass but found " + classType.ToString());
                }
                // Only fixed-width strings are handled, where each element occupies exactly
                // strLength bytes in the buffer.
                if (H5T.isVariableString(dataTypeID))
                {
                    throw new NotSupportedException("Variable length string data set is not supported yet.");
                }

                // Element width in bytes, including any padding the file keeps after the text.
                int strLength = H5T.getSize(dataTypeID);
                long[] dims = H5S.getSimpleExtentDims(dataSpaceID);
                if (dims.Length != 1)
                {
                    throw new Exception(string.Format(
                                            "Expecting dimension's length to be 1 and not {0}. DataGroup={1} DataSet={2}", dims.Length, dataGroupName, dataSetName));
                }
                long dataLength = dims[0];

                // Read once per dataset; it picks the decoder used for every element in the loop
                // below.
                H5T.CharSet charSet = H5T.get_cset(dataTypeID);

                // Three strings of width 8 need 24 bytes, and string 1 is copied from bytes 8 to
                // 15.
                byte[] rawData = new byte[dataLength * strLength];
                H5D.read(datasetID, dataTypeID, new H5Array<byte>(rawData)); // read into the string array

                string[] data = new string[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    byte[] strBytes = new byte[strLength];

                    Array.Copy(rawData, i * strLength, strBytes, 0, strLength);

                    // The encoding is chosen inside the loop. Any character set other than ASCII
                    // or UTF-8 throws on the first element, while an empty dataset never checks
                    // it.
                    Encoding enc = null;
                    switch (charSet)
                    {
                        case H5T.CharSet.ASCII:
                            {
                                enc = new ASCIIEncoding();
                                break;
                            }
                        case H5T.CharSet.UTF8:
                            {
                                enc = new UTF8Encoding();
                                break;
                            }
                        default:
                            {
                                throw new Exception("Unknown H5T.CharSet - " + charSet.ToString());
                            }
                    }
                    string s = enc.GetString(strBytes);
                    // Cuts at the first NUL, so "id" followed by six NULs becomes "id"; a
                    // space-padded field keeps its spaces.
                    int index = s.IndexOf('\0');
                    if (index >= 0)
                    {
                        s = s.Substring(0, index);
                    }
                    data[i] = s;
                }

                return data;

            }
            catch (Exception ex)
            {
                throw WrapException(ex);
            }
            finally
            {
                if (dataTypeID != null)
                {
                    H5T.close(dataTypeID);
                }
                if (dataSpaceID != null)
                {
                    H5S.close(dataSpaceID);
                }
                if (datasetID != null)
                {
                    H5D.close(datasetID);
                }
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        /// <summary>
        /// Reads the dataset_ int.
        /// </summary>
        /// <param name="dataGroupName">Name of the data group.</param>
        /// <param name="dataSetName">Name of the data set.</param>
        /// <returns></returns>
        public int[] ReadDataset_Int(string dataGroupName, string dataSetName)
        {
            H5GroupId groupID = null;
            H5DataSetId datasetID = null;
            H5DataSpaceId dataSpaceID = null;
            H5DataTypeId dataTypeID = null;

            try
            {
                // Open the group and dataset.
                groupID = H5G.open(_fileID, dataGroupName);
                datasetID = H5D.open(groupID, dataSetName);
                dataSpaceID = H5D.getSpace(datasetID);
                dataTypeID = H5D.getType(datasetID);

                H5T.H5TClass classType = H5T.getClass(dataTypeID);
                // Any integer width or sign passes this check, and the read below asks the library
                // to convert it to native int.
                if (classType != H5T.H5TClass.INTEGER)
                {
                    throw new Exception("Expecting Integer as H5Tclass but found " + classType.ToString());
                }
                long[] dims = H5S.getSimpleExtentDims(dataSpaceID);
                if (dims.Length < 1)
                {
                    throw new Exception(string.Format(
                                            "Expecting dimension's length to be greater than 0. DataGroup={0} DataSet={1}", dataGroupName, dataSetName));
                }

                // For example, dims [5, 2] allocate 10 ints.
                int[] data = new int[dims.Aggregate(1L, (a, b) => a * b)];
                H5D.read(datasetID, new H5DataTypeId(H5T.H5Type.NATIVE_INT), new H5Array<int>(data)); // read into the int array
                return data;

            }
            catch (Exception ex)
            {
                throw WrapException(ex);
            }
            finally
            {
                if (dataTypeID != null)
                {
                    H5T.close(dataTypeID);
                }
                if (dataSpaceID != null)
                {
                    H5S.close(dataSpaceID);
                }
                if (datasetID != null)
                {
                    H5D.close(datasetID);
                }
                if (groupID != null)
                {
                    H5G.close(groupID);
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Closes the handle only when this instance owns it. A close error is ignored and the
            // handle is cleared, so a second call does nothing; a borrowed handle is left
            // untouched.
            if (_fileID != null && _disposeFileID)
            {
                try
                {
                    H5F.close(_fileID);
                }
                catch
                {
                }
                _fileID = null;
            }
        }

        #endregion

        /// <summary>
        /// Maps class, width and sign to a column type. Strings map by whether their length is
        /// variable, floats by width 4 or 8, and integers by width 1, 2, 4 or 8, with Sign.NONE
        /// meaning unsigned. Any other combination throws, such as a 2-byte float, a 3-byte integer
        /// or a compound or enum class.
        /// </summary>
        private static H5TableColumnType GetColumnType(H5T.H5TClass fieldClass, bool isVariableString, int fieldSize, H5T.Sign fieldSign)
        {
            switch (fieldClass)
            {
                case H5T.H5TClass.STRING:
                    return isVariableString ? H5TableColumnType.VariableLengthString : H5TableColumnType.FixedLengthString;

                case H5T.H5TClass.FLOAT:
                    if (fieldSize == 4)
                        return H5TableColumnType.Float;
                    else if (fieldSize == 8)
                        return H5TableColumnType.Double;
                    break;

                case H5T.H5TClass.INTEGER:
                    switch (fieldSize)
                    {
                        case 8:
                            // Any sign value other than NONE is treated as signed.
                            return fieldSign == H5T.Sign.NONE ? H5TableColumnType.ULong : H5TableColumnType.Long;
                        case 4:
                            return fieldSign == H5T.Sign.NONE ? H5TableColumnType.UInt : H5TableColumnType.Int;
                        case 2:
                            return fieldSign == H5T.Sign.NONE ? H5TableColumnType.UShort : H5TableColumnType.Short;
                        case 1:
                            return fieldSign == H5T.Sign.NONE ? H5TableColumnType.Byte : H5TableColumnType.SByte;
                    }
                    break;
            }
            throw new Exception("Unable to determine the corresponding column type for the field class: " + fieldClass.ToString());
        }

    }
}
