using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Zensaro.Data;
using Zensaro.Data.Hdf5;
using DataAccess.Hdf5;
using HDF5DotNet;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    /// <summary>
    /// Reads HDF5 datasets for segment tables, reaching into base-class private members by
    /// reflection where the base exposes no public path.
    /// </summary>
    internal class Hdf5SegmentCopyNumberReader : Hdf5Reader, IHdf5SegmentCopyNumberReader
    {
        /**
         * Get all of the object names under a data group.
         * If pass 'false' to 'withChildren' parameter, it only collects the first layer object
         **/
        public List<string> GetAllDataGroups(string groupName, bool withChildren = true)
        {
            // Null rather than an empty list signals "no group name given"; callers must check for
            // null.
            if (string.IsNullOrEmpty(groupName))
                return null;

            var root = new GroupInfo();
            base.GetGroupInfo("/", ref root);

            // find the group of the name
            var theGroup = base.HasGroup(root, groupName);
            
            // collect all of the group and sub-groups
            var allDataGrpNames = new List<string>();
            if (theGroup != null)
            {
                // Only DATASET nodes are collected; GROUP nodes are walked but their own names are
                // not added.
                IterateDataGroupNames(theGroup, ref allDataGrpNames, withChildren);
                return allDataGrpNames;
            }

            // A missing group also yields null, so null covers both "no name" and "not found".
            return null;
        }

        private void IterateDataGroupNames(GroupInfo parentGrp, ref List<string> grpNames, bool withChildren = true)
        {
            if (parentGrp.TypeInString == "DATASET")
                grpNames.Add(parentGrp.Name);

            // With withChildren false, only the direct DATASET children of a GROUP start are
            // collected.
            if (parentGrp.TypeInString == "GROUP" && parentGrp.Children != null)
            {
                foreach (var grp in parentGrp.Children)
                {
                    if (withChildren)
                        IterateDataGroupNames(grp, ref grpNames, true);
                    else if (grp.TypeInString == "DATASET")
                        grpNames.Add(grp.Name);
                }
            }
        }

        /// <summary>
        /// Get private field from TDT reader class
        /// </summary>
        /// <typeparam name="T"> the type of the return value </typeparam>
        /// <param name="name"> the name of the private field </param>
        protected T GetPrivateField<T>(string name) where T : class
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Lookup is on Hdf5Reader, not the runtime type, so fields declared in subclasses are
            // not found; IgnoreCase lets the name differ in case.
            var field = typeof(Hdf5Reader).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.IgnoreCase);
            // Returns null both when the field is absent and when its value is not a T.
            return field?.GetValue(this) as T;
        }

        protected T GetPrivateMethod<T>(string name, params object[] methodParameters) where T : class
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // GetMethod throws AmbiguousMatchException if the base declares overloads of this
            // name.
            var method = typeof(Hdf5Reader).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.IgnoreCase);
            // Null here can mean a missing method, a null result or a result that is not a T.
            return method?.Invoke(this, methodParameters) as T;
        }

        /// <summary>
        /// Read a data set with specified columns only
        /// </summary>
        /// <param name="columnIndexes"> Read only the columns with the index specified in this <see cref="List{T}"/>,
        /// If pass an empty <see cref="List{T}"/> or all of the indexes are out of range, returns an empty <see cref="DataTable"/>. </param>
        public DataTable ReadDataSetWithSpecifiesColumns(string groupName, string dataSetName, List<int> columnIndexes)
        {
            if (string.IsNullOrEmpty(groupName))
                groupName = "/";

            // all the subgroup under parent group
            var parentGrp = base.HasGroup(groupName);
            // Null means the group is missing or has no children.
            if (parentGrp?.Children == null)
                return null;

            // find the matched dataset group
            var grp = parentGrp.Children.FirstOrDefault(info => info.TypeInString == "DATASET" && info.Name == dataSetName);
            if (grp == null)
                return null;

            var location = grp.Location;

            // The open file handle lives in a private base field, so a rename of that field in the
            // base makes this method return null.
            var h5 = GetPrivateField<H5FileId>("_h5");
            if (h5 == null)
                return null;

            var tdt = new DataTable(dataSetName);

            H5DataSetId dataSet = null;
            H5DataTypeId dataTypeId = null;
            H5DataSpaceId spaceId = null;
            H5DataTypeId nativeTypeId = null;

            try
            {
                dataSet = H5D.open(h5, location);
                dataTypeId = H5D.getType(dataSet);
                spaceId = H5D.getSpace(dataSet);
                // The native type is used both for sizing elements and for the read, so file byte
                // order does not leak into the buffer.
                nativeTypeId = H5T.getNativeType(dataTypeId, H5T.Direction.ASCEND);

                var chtype = H5T.getClass(dataTypeId);
                var dims = H5S.getSimpleExtentDims(spaceId);
                // Compound tables ignore columnIndexes and are read whole by the base reader.
                if (chtype == H5T.H5TClass.COMPOUND)
                {
                    var cnt = base.CalculateCnt(dims);
                    var mySize = H5T.getSize(nativeTypeId);
                    var totalSize = mySize * cnt;

                    base.ReadCompoundTable(ref tdt, location, h5, dataSet, mySize, totalSize, dataTypeId, cnt);
                    return tdt;
                }

                // One-dimensional data also ignores columnIndexes and goes through the ordinary
                // table reader.
                if (dims.Length == 1)
                {
                    tdt = base.ReadDataTable(groupName, dataSetName);
                    return tdt;
                }

                if (dims.Length > 2)
                    return null;

                // only read '1 x N' table now
                long total = 1;
                foreach (var d in dims)
                    total *= d;

                int size = H5T.getSize(nativeTypeId);
                var isVarString = H5T.isVariableString(dataTypeId);

                // buffer for entire dataset
                var len = size * dims[1];

                // The CLR column type comes from a private base method; every selected column gets
                // this same type.
                var theClrType = GetPrivateMethod<Type>("GetTypeFromH5TClass", chtype, H5T.Sign.NONE, size);

                // columns to be read
                var columns = new List<(int index, string columnName)>(columnIndexes.Count);
                // Columns are added in file order, not in the order of columnIndexes, and indexes
                // outside 0..dims[1]-1 are silently dropped.
                for (var i = 0; i < dims[1]; ++i)
                {
                    if (columnIndexes.Contains(i))
                    {
                        var columnName = i.ToString("D");
                        tdt.Columns.Add(columnName, theClrType);
                        columns.Add((i, columnName));
                    }
                }

                var zeroP = new H5PropertyListId(H5P.Template.DEFAULT);
                var buffer = new byte[len];
                var value = new byte[size];

                // Hyperslab count: one row by all columns; only the start changes per row.
                var offset = new long[] { 1, dims[1] };

                for (var r = 0; r < dims[0]; r++)
                {
                    DataRow tempRow = tdt.NewRow();

                    // slave space
                    var slavespace = H5S.create_simple(1, new long[] { dims[1] },
                                                    new long[] { dims[1] });

                    var newOffset = new long[] { r, 0 };

                    // SET replaces the previous selection so each read takes exactly row r.
                    H5S.selectHyperslab(spaceId, H5S.SelectOperator.SET, newOffset, offset);

                    HDF5DotNet.H5D.read<byte>(dataSet, nativeTypeId, slavespace,
                            spaceId, zeroP,
                            new H5Array<byte>(buffer));

                    foreach (var c in columns)
                    {
                        // Column c starts at c.index * size within the row buffer, e.g. column 3
                        // of 8-byte values starts at byte 24.
                        base.MyCopy(buffer, c.index * size, size, value);
                        tempRow[c.columnName] = base.BytesToVal(chtype, isVarString, value,
                            "", H5T.Sign.NONE, H5T.Order.LE);
                    }

                    tdt.Rows.Add(tempRow);

                    // The memory space is created per row and must be closed each pass to avoid
                    // leaking HDF5 handles.
                    if (slavespace != null)
                        H5S.close(slavespace);
                }

                return tdt;
            }
            finally 
            {
                // Handles are released in reverse order of opening; each is checked because an
                // earlier open may have thrown.
                if (nativeTypeId != null)
                    H5T.close(nativeTypeId);

                if (dataTypeId != null)
                    H5T.close(dataTypeId);

                if (spaceId != null)
                    H5S.close(spaceId);

                if (dataSet != null)
                    H5D.close(dataSet);
            }
        }
    }
}
