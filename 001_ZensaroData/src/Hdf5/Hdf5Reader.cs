using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using HDF5DotNet;

namespace Zensaro.Data.Hdf5
{
    /// <summary>
    /// Base reader of HDF5 files: opens a file read-only, keeps its group tree, tells the file type
    /// from its layout and reads datasets into DataTable and SimpleTable objects. Derived readers
    /// add the parameters of their file kind through InitializeData, RetrieveParameter and
    /// GetAllParameters.
    /// </summary>
    public class Hdf5Reader : IDisposable
    {
        #region Fields

        /// <summary>
        /// Names shown for the integer type codes (0 to 35) of the "type" column in result-file
        /// parameter tables.
        /// </summary>
        protected static readonly string[] AptDtype2string = Enumerable.Range(0, 36).Select(i => "dtype-" + i).ToArray();

        /// <summary>
        /// Empty or null group names are mapped to this location. The root node keeps "/" as its
        /// Name and Location, so HasGroup("/") finds it.
        /// </summary>
        private const string RootGroupLocation = "/";
        private const string ResultFileGroupName = "Dset_IO_HDF5_Gdh";
        private const string ParametersName = "Parameters";

        private H5FileId _h5;
        private GroupInfo _rootGroup;
        protected Hdf5FileType _fileType;
        protected string _fileName;

        #endregion Fields

        #region Properties

        public Hdf5FileType FileType
        {
            get { return _fileType; }
        }

        public string AnnotationFile
        {
            get { return GetParameterValue("annotation-file"); }
        }

        public string ArrayType
        {
            get { return GetParameterValue("zensaro-array-type"); }
        }

        public string JalbeLixVersion
        {
            get { return GetParameterValue("jalbelix-annotation-jalbelix-build"); }
        }

        #endregion Properties

        #region Open and close

        /// <summary>
        /// Opens the file read-only, reads its group tree and sets the file type. Returns false when
        /// the file cannot be opened as HDF5.
        /// </summary>
        public virtual bool Open(string fileName)
        {
            // Any handle from an earlier Open is released first. The type is reset so that a
            // failed open leaves UNKNOWN and no group tree.
            CloseFile();
            _fileType = Hdf5FileType.UNKNOWN;
            _fileName = fileName;
            try
            {
                // When the file is not HDF5 or cannot be opened, the exception is caught and false
                // is returned. _h5 and _rootGroup then stay null, so group lookups find nothing.
                _h5 = H5F.open(fileName, H5F.OpenMode.ACC_RDONLY);
            }
            catch (Exception)
            {
                _h5 = null;
                return false;
            }

            var root = new GroupInfo();
            // The whole tree is read once here. All later lookups use this cached tree, not the
            // file. An exception while walking it reaches the caller of Open.
            GetGroupInfo(RootGroupLocation, ref root);
            _rootGroup = root;
            _fileType = GetFileType(root);
            return true;
        }

        public virtual bool Open(string fileName, ref Hdf5FileType fileType)
        {
            bool result = Open(fileName);
            fileType = _fileType;
            return result;
        }

        public virtual void Close()
        {
            CloseFile();
        }

        public void Dispose()
        {
            Close();
        }

        private void CloseFile()
        {
            if (_h5 != null)
            {
                H5F.close(_h5);
                // Cleared so that a second Close, or Dispose after Close, does nothing.
                _h5 = null;
            }
            _rootGroup = null;
        }

        /// <summary>
        /// Result files keep their parameters under Dset_IO_HDF5_Gdh; reference models keep them in
        /// a Parameters group of datasets (APT1) or in one Parameters dataset (APT2).
        /// </summary>
        private static Hdf5FileType GetFileType(GroupInfo root)
        {
            // The result-file group is tested first, so a file that also has a Parameters node is
            // still a result file.
            if (root.Children.Any(c => c.Name == ResultFileGroupName && c.TypeInString == H5GType.GROUP.ToString()))
            {
                return Hdf5FileType.APT2_RESULT;
            }
            GroupInfo parameters = root.Children.FirstOrDefault(c => c.Name == ParametersName);
            if (parameters != null)
            {
                if (parameters.TypeInString == H5GType.DATASET.ToString())
                {
                    return Hdf5FileType.APT2_REF_MODEL;
                }
                if (parameters.TypeInString == H5GType.GROUP.ToString())
                {
                    return Hdf5FileType.APT1_REF_MODEL;
                }
            }
            return Hdf5FileType.UNKNOWN;
        }

        /// <summary>
        /// Reads what a file kind holds beyond its datasets; nothing at this level.
        /// </summary>
        protected virtual void InitializeData()
        {
        }

        #endregion Open and close

        #region Parameters

        protected virtual bool RetrieveParameter(string key, ref object value, string groupName = "")
        {
            value = null;
            return false;
        }

        public virtual List<KeyValuePair<string, string>> GetAllParameters(string groupName = "")
        {
            return new List<KeyValuePair<string, string>>();
        }

        public bool ContainParameter(string key, string groupName = "")
        {
            object value = null;
            return RetrieveParameter(key, ref value, groupName);
        }

        public string GetParameterValue(string key, string groupName = "")
        {
            object value = null;
            // Null is returned both when the key is missing and when its value is null.
            if (RetrieveParameter(key, ref value, groupName) && value != null)
            {
                return value.ToString();
            }
            return null;
        }

        public string GetUuid(string groupName = "")
        {
            return GetParameterValue("guid", groupName);
        }

        #endregion Parameters

        #region Groups

        /// <summary>
        /// Fills info with the group at location and, recursively, everything below it. Groups get
        /// a Children list (empty when they hold nothing); datasets keep Children null.
        /// </summary>
        protected void GetGroupInfo(string location, ref GroupInfo info)
        {
            H5GroupId groupId = null;
            try
            {
                groupId = H5G.open(_h5, location);
                int index = location.LastIndexOf('/');
                // The name is the text after the last '/', e.g. "/a/b" gives "b". For "/" the
                // slash is the last character, so the whole location is kept.
                info.Name = (index >= 0 && index < location.Length - 1) ? location.Substring(index + 1) : location;
                info.Location = location;
                info.TypeInString = H5GType.GROUP.ToString();
                // Set before the children are read, so an empty group has an empty list, not null.
                // CollectGroupNames relies on this.
                info.Children = new List<GroupInfo>();

                long count = H5G.getNumObjects(groupId);
                for (long i = 0; i < count; i++)
                {
                    string name = H5G.getObjectNameByIndex(groupId, (ulong)i);
                    var child = new GroupInfo
                    {
                        Name = name,
                        Location = location.EndsWith("/") ? location + name : location + "/" + name,
                        TypeInString = H5G.getObjectInfo(groupId, name, true).objectType.ToString()
                    };
                    // Only groups are walked. Datasets and other object kinds keep Children null.
                    if (child.TypeInString == H5GType.GROUP.ToString())
                    {
                        GetGroupInfo(child.Location, ref child);
                    }
                    info.Children.Add(child);
                }
            }
            finally
            {
                if (groupId != null)
                {
                    // The group handle is closed even when reading a child throws.
                    H5G.close(groupId);
                }
            }
        }

        /// <summary>
        /// The first node (group or dataset), level by level from the root, whose name or location
        /// is groupName; null when there is none or no file is open.
        /// </summary>
        protected GroupInfo HasGroup(string groupName)
        {
            if (_rootGroup == null)
            {
                return null;
            }
            return HasGroup(_rootGroup, groupName);
        }

        /// <summary>
        /// The search is breadth-first, so a match at a shallower level wins. Among equal depths
        /// the first in child order wins. Since Name is matched as well as Location, a name used in
        /// several groups returns only one of them; a full location is unambiguous.
        /// </summary>
        protected GroupInfo HasGroup(GroupInfo parent, string groupName)
        {
            var queue = new Queue<GroupInfo>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                GroupInfo node = queue.Dequeue();
                if (node.Name == groupName || node.Location == groupName)
                {
                    return node;
                }
                if (node.Children != null)
                {
                    foreach (GroupInfo child in node.Children)
                    {
                        queue.Enqueue(child);
                    }
                }
            }
            return null;
        }

        public bool ContainsDataGroup(string groupName)
        {
            GroupInfo group = HasGroup(groupName);
            return group != null && group.TypeInString == H5GType.GROUP.ToString();
        }

        /// <summary>
        /// Names of all groups below the root.
        /// </summary>
        public List<string> GetAllDataGroups()
        {
            var names = new List<string>();
            if (_rootGroup != null)
            {
                CollectGroupNames(_rootGroup, names);
            }
            return names;
        }

        private static void CollectGroupNames(GroupInfo parent, List<string> names)
        {
            // Children must not be null here. Every group node gets a list in GetGroupInfo.
            foreach (GroupInfo child in parent.Children)
            {
                if (child.TypeInString == H5GType.GROUP.ToString())
                {
                    names.Add(child.Name);
                    CollectGroupNames(child, names);
                }
            }
        }

        /// <summary>
        /// Names of the groups directly inside parentGroup.
        /// </summary>
        public List<string> GetAllSubGroups(string parentGroup)
        {
            // This may match a dataset by name. Its Children is null, so an empty list is
            // returned.
            GroupInfo group = HasGroup(string.IsNullOrEmpty(parentGroup) ? RootGroupLocation : parentGroup);
            if (group == null || group.Children == null)
            {
                return new List<string>();
            }
            return group.Children.Where(c => c.TypeInString == H5GType.GROUP.ToString()).Select(c => c.Name).ToList();
        }

        /// <summary>
        /// Location of the dataset dataSetName directly inside groupName ("/" or empty for the
        /// root); null when there is none.
        /// </summary>
        private string GetDataSetLocation(string groupName, string dataSetName)
        {
            GroupInfo group = HasGroup(string.IsNullOrEmpty(groupName) ? RootGroupLocation : groupName);
            if (group == null || group.Children == null)
            {
                return null;
            }
            // Only direct children are searched. A dataset inside a subgroup of groupName is not
            // found.
            GroupInfo dataSet = group.Children.FirstOrDefault(c => c.Name == dataSetName && c.TypeInString == H5GType.DATASET.ToString());
            return dataSet != null ? dataSet.Location : null;
        }

        #endregion Groups

        #region Data sets

        public int GetDataSetTableRowCount(string groupName, string dataSetName)
        {
            string location = GetDataSetLocation(groupName, dataSetName);
            if (location == null)
            {
                return 0;
            }
            H5DataSetId dataSet = null;
            H5DataSpaceId space = null;
            try
            {
                dataSet = H5D.open(_h5, location);
                space = H5D.getSpace(dataSet);
                long[] dims = H5S.getSimpleExtentDims(space);
                // A scalar dataspace has no dimensions and counts as one row. Otherwise the first
                // dimension is the row count.
                return dims.Length == 0 ? 1 : (int)dims[0];
            }
            finally
            {
                if (space != null)
                {
                    H5S.close(space);
                }
                if (dataSet != null)
                {
                    H5D.close(dataSet);
                }
            }
        }

        /// <summary>
        /// Every dataset in groupName as one table (values as text), including those of its
        /// subgroups when includeChildren is set; null when the group is missing.
        /// </summary>
        public DataSet ReadDataSet(string groupName, bool includeChildren = true)
        {
            GroupInfo group = HasGroup(string.IsNullOrEmpty(groupName) ? RootGroupLocation : groupName);
            if (group == null || group.Children == null)
            {
                return null;
            }
            // DataTableCollection.Add throws on a duplicate table name. Datasets that share a name
            // across subgroups need distinct names from GenerateDataTableName.
            var dataSet = new DataSet(group.Name);
            foreach (GroupInfo info in EnumerateDataSets(group, includeChildren))
            {
                dataSet.Tables.Add(ReadDataSet(info.Location, info.Name));
            }
            return dataSet;
        }

        public SimpleTableSet ReadDataSetToSimpleTableSet(string groupName, bool includeChildren = true)
        {
            GroupInfo group = HasGroup(string.IsNullOrEmpty(groupName) ? RootGroupLocation : groupName);
            if (group == null || group.Children == null)
            {
                return null;
            }
            var tableSet = new SimpleTableSet();
            foreach (GroupInfo info in EnumerateDataSets(group, includeChildren))
            {
                tableSet.Tables.Add(ToSimpleTable(ReadTable(info.Location, GenerateDataTableName(info.Location, info.Name), true)));
            }
            return tableSet;
        }

        private static IEnumerable<GroupInfo> EnumerateDataSets(GroupInfo group, bool includeChildren)
        {
            // Datasets of a subgroup are yielded at that subgroup's place among its siblings.
            foreach (GroupInfo child in group.Children)
            {
                if (child.TypeInString == H5GType.DATASET.ToString())
                {
                    yield return child;
                }
                else if (includeChildren && child.Children != null)
                {
                    foreach (GroupInfo info in EnumerateDataSets(child, true))
                    {
                        yield return info;
                    }
                }
            }
        }

        /// <summary>
        /// The dataset as a table of text values; null when the group has no such dataset.
        /// </summary>
        public DataTable ReadDataTable(string groupName, string dataSetName)
        {
            string location = GetDataSetLocation(groupName, dataSetName);
            if (location == null)
            {
                return null;
            }
            return ReadDataSet(location, dataSetName);
        }

        /// <summary>
        /// The dataset as a table whose columns keep the stored types; null when the group has no
        /// such dataset.
        /// </summary>
        public DataTable ReadDataTableWithTypes(string groupName, string dataSetName)
        {
            string location = GetDataSetLocation(groupName, dataSetName);
            if (location == null)
            {
                return null;
            }
            return ReadTable(location, GenerateDataTableName(location, dataSetName), true);
        }

        /// <summary>
        /// The dataset with typed values (strings as string, numbers as their stored type); null
        /// when the group has no such dataset.
        /// </summary>
        public SimpleTable ReadDataTableToSimpleTable(string groupName, string dataSetName)
        {
            DataTable table = ReadDataTableWithTypes(groupName, dataSetName);
            return table == null ? null : ToSimpleTable(table);
        }

        private static SimpleTable ToSimpleTable(DataTable table)
        {
            var simpleTable = new SimpleTable(table.TableName);
            foreach (DataColumn column in table.Columns)
            {
                simpleTable.AddColumn(column.ColumnName);
            }
            foreach (DataRow row in table.Rows)
            {
                object[] values = simpleTable.NewRow();
                for (int i = 0; i < values.Length; i++)
                {
                    // DBNull cells, from ToCellValue, become null again.
                    values[i] = row.IsNull(i) ? null : row[i];
                }
                simpleTable.Rows.Add(values);
            }
            return simpleTable;
        }

        /// <summary>
        /// Reads the dataset at location (its full path) into a table of text values, named by
        /// GenerateDataTableName.
        /// </summary>
        protected DataTable ReadDataSet(string location, string dsName)
        {
            return ReadTable(location, GenerateDataTableName(location, dsName), false);
        }

        protected virtual string GenerateDataTableName(string location, string dsName)
        {
            return dsName;
        }

        protected virtual object FormatFieldValue(object val, string fieldName, H5T.H5TClass fieldClass)
        {
            return val;
        }

        /// <summary>
        /// Compound datasets give one column per member; other datasets give one column per
        /// element of the second dimension ("0", "1", ...), or a single column named after the
        /// dataset when they have one dimension.
        /// </summary>
        private DataTable ReadTable(string location, string tableName, bool keepTypes)
        {
            var table = new DataTable(tableName);
            H5DataSetId dataSet = null;
            H5DataTypeId dataType = null;
            H5DataTypeId nativeType = null;
            H5DataSpaceId space = null;
            try
            {
                dataSet = H5D.open(_h5, location);
                dataType = H5D.getType(dataSet);
                space = H5D.getSpace(dataSet);
                nativeType = H5T.getNativeType(dataType, H5T.Direction.ASCEND);

                H5T.H5TClass typeClass = H5T.getClass(dataType);
                long[] dims = H5S.getSimpleExtentDims(space);
                long cnt = CalculateCnt(dims);
                int size = H5T.getSize(nativeType);

                if (typeClass == H5T.H5TClass.COMPOUND)
                {
                    // Compound datasets of any rank are read as cnt records of size bytes each.
                    ReadCompoundTable(ref table, location, _h5, dataSet, size, size * cnt, dataType, cnt, keepTypes);
                    return table;
                }
                // Checked after the compound case, so the rank limit applies only to non-compound
                // data.
                if (dims.Length > 2)
                {
                    throw new Exception(dims.Length + " dims Data Sets are not supported.");
                }

                long rows = dims.Length == 0 ? 1 : dims[0];
                // Example: dims {3, 4} give 3 rows, columns "0" to "3", and 12 elements.
                int columns = dims.Length == 2 ? (int)dims[1] : 1;
                bool isVarString = H5T.isVariableString(dataType);
                H5T.Sign sign = (typeClass == H5T.H5TClass.INTEGER) ? H5T.getSign(nativeType) : H5T.Sign.NONE;
                Type columnType = keepTypes ? GetTypeFromH5TClass(typeClass, sign, size) : typeof(string);
                string singleName = location.Substring(location.LastIndexOf('/') + 1);
                for (int c = 0; c < columns; c++)
                {
                    table.Columns.Add(dims.Length == 2 ? c.ToString("D") : singleName, columnType);
                }

                // Element (r, c) starts at (r * columns + c) * size. With size 4 and 4 columns,
                // (1, 2) starts at 24.
                var buffer = new byte[size * cnt];
                // The data is read in the native type, so the bytes are already in machine order.
                // NativeOrder is passed below, which means no bytes are reversed.
                H5D.read(dataSet, nativeType, new H5Array<byte>(buffer));
                // One array is reused for every cell. BytesToVal reads it at once and keeps no
                // reference to it.
                var value = new byte[size];
                for (long r = 0; r < rows; r++)
                {
                    DataRow row = table.NewRow();
                    for (int c = 0; c < columns; c++)
                    {
                        MyCopy(buffer, (int)((r * columns + c) * size), size, value);
                        row[c] = ToCellValue(BytesToVal(typeClass, isVarString, value, table.Columns[c].ColumnName, sign, NativeOrder), keepTypes);
                    }
                    table.Rows.Add(row);
                }
                return table;
            }
            finally
            {
                // Handles are released in finally, so they are also freed when the rank check
                // throws.
                if (nativeType != null)
                {
                    H5T.close(nativeType);
                }
                if (dataType != null)
                {
                    H5T.close(dataType);
                }
                if (space != null)
                {
                    H5S.close(space);
                }
                if (dataSet != null)
                {
                    H5D.close(dataSet);
                }
            }
        }

        private static H5T.Order NativeOrder
        {
            get { return BitConverter.IsLittleEndian ? H5T.Order.LE : H5T.Order.BE; }
        }

        private static object ToCellValue(object value, bool keepTypes)
        {
            // A null value, such as a null variable-length string, is stored as DBNull.
            if (value == null)
            {
                return DBNull.Value;
            }
            // The invariant culture keeps the text independent of the locale, e.g. 1.5 always
            // gives "1.5".
            return keepTypes ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Number of elements in a space of the given dimensions (1 for a scalar space).
        /// </summary>
        protected long CalculateCnt(long[] dims)
        {
            // A scalar space (no dimensions) gives 1. Any zero dimension gives 0 records.
            long cnt = 1;
            foreach (long d in dims)
            {
                cnt *= d;
            }
            return cnt;
        }

        /// <summary>
        /// Adds one column per compound member to table and one row per record. The records are
        /// read in the native layout of dataTypeId, whose size is typeSize; totalSize is the size
        /// of all cnt records.
        /// </summary>
        protected void ReadCompoundTable(ref DataTable table, string location, H5FileId h5, H5DataSetId dataSet,
                                         int typeSize, long totalSize, H5DataTypeId dataTypeId, long cnt, bool keepTypes = false)
        {
            H5DataTypeId nativeType = null;
            try
            {
                // The native type is used so member offsets and sizes match the memory layout that
                // H5D.read fills. typeSize must be this type's size for r * typeSize to step from
                // record to record.
                nativeType = H5T.getNativeType(dataTypeId, H5T.Direction.ASCEND);
                int memberCount = H5T.getNMembers(nativeType);
                var names = new string[memberCount];
                var classes = new H5T.H5TClass[memberCount];
                var offsets = new int[memberCount];
                var sizes = new int[memberCount];
                var signs = new H5T.Sign[memberCount];
                var varStrings = new bool[memberCount];
                for (int i = 0; i < memberCount; i++)
                {
                    H5DataTypeId memberType = H5T.getMemberType(nativeType, i);
                    try
                    {
                        names[i] = H5T.getMemberName(nativeType, i);
                        classes[i] = H5T.getMemberClass(nativeType, i);
                        offsets[i] = H5T.getMemberOffset(nativeType, i);
                        sizes[i] = H5T.getSize(memberType);
                        signs[i] = classes[i] == H5T.H5TClass.INTEGER ? H5T.getSign(memberType) : H5T.Sign.NONE;
                        varStrings[i] = H5T.isVariableString(memberType);
                    }
                    finally
                    {
                        H5T.close(memberType);
                    }
                    // Columns are added in member order, so row[i] belongs to member i.
                    table.Columns.Add(names[i], keepTypes ? GetTypeFromH5TClass(classes[i], signs[i], sizes[i]) : typeof(string));
                }

                var buffer = new byte[totalSize];
                H5D.read(dataSet, nativeType, new H5Array<byte>(buffer));

                for (long r = 0; r < cnt; r++)
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < memberCount; i++)
                    {
                        // A fresh array is made for each cell because member sizes differ.
                        var value = new byte[sizes[i]];
                        MyCopy(buffer, (int)(r * typeSize + offsets[i]), sizes[i], value);
                        row[i] = ToCellValue(BytesToVal(classes[i], varStrings[i], value, names[i], signs[i], NativeOrder), keepTypes);
                    }
                    table.Rows.Add(row);
                }
            }
            finally
            {
                if (nativeType != null)
                {
                    H5T.close(nativeType);
                }
            }
        }

        /// <summary>
        /// The CLR type that BytesToVal gives for a value of this class, sign and byte size.
        /// </summary>
        private Type GetTypeFromH5TClass(H5T.H5TClass typeClass, H5T.Sign sign, int size)
        {
            // NONE means unsigned. Non-integer classes also get NONE, but it is only used for
            // integers. These types must match what BytesToVal returns: a DataRow cell rejects a
            // value its column type cannot store.
            bool unsigned = sign == H5T.Sign.NONE;
            switch (typeClass)
            {
                case H5T.H5TClass.INTEGER:
                    switch (size)
                    {
                        case 1:
                            return unsigned ? typeof(byte) : typeof(sbyte);
                        case 2:
                            return unsigned ? typeof(ushort) : typeof(short);
                        case 4:
                            return unsigned ? typeof(uint) : typeof(int);
                        case 8:
                            return unsigned ? typeof(ulong) : typeof(long);
                    }
                    break;
                case H5T.H5TClass.FLOAT:
                    if (size == 4)
                    {
                        return typeof(float);
                    }
                    if (size == 8)
                    {
                        return typeof(double);
                    }
                    break;
            }
            // Integers and floats of other sizes, and all other classes, give string columns to
            // match the hex or text values of BytesToVal.
            return typeof(string);
        }

        /// <summary>
        /// Copies size bytes of source, from offset on, to the start of destination.
        /// </summary>
        protected void MyCopy(byte[] source, int offset, int size, byte[] destination)
        {
            Buffer.BlockCopy(source, offset, destination, 0, size);
        }

        /// <summary>
        /// Turns the bytes of one value into an object (see GetTypeFromH5TClass for its type) and
        /// passes it through FormatFieldValue. Variable-length strings hold a pointer to the text;
        /// fixed-length text ends at the first NUL; values of other classes become hex text.
        /// </summary>
        protected object BytesToVal(H5T.H5TClass typeClass, bool isVarString, byte[] value, string fieldName, H5T.Sign sign, H5T.Order order)
        {
            object val;
            bool unsigned = sign == H5T.Sign.NONE;
            byte[] bytes = value;
            // Bytes are reversed only for numbers in a foreign byte order. They are cloned so the
            // caller's array stays unchanged.
            if ((typeClass == H5T.H5TClass.INTEGER || typeClass == H5T.H5TClass.FLOAT) && order != NativeOrder)
            {
                bytes = (byte[])value.Clone();
                Array.Reverse(bytes);
            }

            switch (typeClass)
            {
                case H5T.H5TClass.INTEGER:
                    switch (bytes.Length)
                    {
                        case 1:
                            val = unsigned ? (object)bytes[0] : (sbyte)bytes[0];
                            break;
                        case 2:
                            val = unsigned ? (object)BitConverter.ToUInt16(bytes, 0) : BitConverter.ToInt16(bytes, 0);
                            break;
                        case 4:
                            val = unsigned ? (object)BitConverter.ToUInt32(bytes, 0) : BitConverter.ToInt32(bytes, 0);
                            break;
                        case 8:
                            val = unsigned ? (object)BitConverter.ToUInt64(bytes, 0) : BitConverter.ToInt64(bytes, 0);
                            break;
                        default:
                            val = BitConverter.ToString(bytes);
                            break;
                    }
                    break;
                case H5T.H5TClass.FLOAT:
                    if (bytes.Length == 4)
                    {
                        val = BitConverter.ToSingle(bytes, 0);
                    }
                    else if (bytes.Length == 8)
                    {
                        val = BitConverter.ToDouble(bytes, 0);
                    }
                    else
                    {
                        val = BitConverter.ToString(bytes);
                    }
                    break;
                case H5T.H5TClass.STRING:
                    if (isVarString)
                    {
                        // The pointer width follows the value size: 8 bytes means a 64-bit
                        // pointer, otherwise 32-bit.
                        var pointer = (IntPtr)(bytes.Length == 8 ? BitConverter.ToInt64(bytes, 0) : BitConverter.ToInt32(bytes, 0));
                        // A null pointer gives null, which the table stores as DBNull.
                        val = pointer == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(pointer);
                    }
                    else
                    {
                        // Fixed-length text ends at the first NUL, or uses the whole buffer if
                        // there is none. For example, bytes 'a' 'b' 0 0 give "ab".
                        int length = Array.IndexOf(bytes, (byte)0);
                        val = Encoding.UTF8.GetString(bytes, 0, length >= 0 ? length : bytes.Length);
                    }
                    break;
                default:
                    // Enum, bitfield, opaque and other classes become hex text such as "0A-FF".
                    val = BitConverter.ToString(bytes);
                    break;
            }
            // Every value passes through FormatFieldValue. When types are kept, its result must
            // still fit the column type.
            return FormatFieldValue(val, fieldName, typeClass);
        }

        #endregion Data sets
    }
}
