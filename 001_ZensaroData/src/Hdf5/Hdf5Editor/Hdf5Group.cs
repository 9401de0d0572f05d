/*
 * Mirrors the group tree of an open file as objects. LoadChildren walks the file recursively,
 * opening each child group and registering each dataset by name without opening it. GetGroup and
 * GetDataSet resolve slash-separated paths through these dictionaries, and a dataset is opened
 * only when GetDataSet finds it. CopyAllDataFrom rebuilds a loaded source tree under this group,
 * creating every group and dataset and copying data except along one excluded path. Close releases
 * datasets, then child groups, then this group's handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HDF5DotNet;

namespace Zensaro.Data.Hdf5.Hdf5Editor
{
    class Hdf5Group
    {
        private readonly Hdf5File _hdf5File;
        public Hdf5Group ParentGroup { get; private set; }
        public string Name { get; private set; }
        public H5GroupId GroupID { get; private set; }

        public Dictionary<string, Hdf5Group> Groups { get; private set; }
        public Dictionary<string,Hdf5DataSet> DataSets { get; private set; }

        public  Hdf5Group(Hdf5File hdf5File, string name, Hdf5Group parent)
        {
            Name = name;
            ParentGroup = parent;
            _hdf5File = hdf5File;
        }

        /// <summary>
        /// A root group has no parent, so its location is the file handle; a child opens by name
        /// under its parent's handle, which must already be open.
        /// </summary>
        public void Open()
        {
            H5LocId locId = (ParentGroup != null) ? ParentGroup.GroupID : null;
            if (locId == null)
            {
                locId = _hdf5File.FileID;
            }
            GroupID = H5G.open(locId, Name);
        }

        public void Create()
        {
            H5LocId locId = (ParentGroup != null) ? ParentGroup.GroupID : null;
            if (locId == null)
            {
                locId = _hdf5File.FileID;
            }
            GroupID = H5G.create(locId, Name);
        }

        /// <summary>
        /// Children are loaded on first use. "a/b/data" splits into ["a","b","data"]; the leading
        /// parts are walked as groups and the last part is looked up as a dataset.
        /// </summary>
        public Hdf5DataSet GetDataSet(string dataSetPath)
        {
            if (DataSets == null)
            {
                LoadChildren();
            }
            // Paths are relative to this group: a leading slash makes Split yield an empty first
            // segment, which matches no child group, so the lookup throws.
            return GetDataSet(dataSetPath.Split(Hdf5File.PATH_SEPARATOR));
        }

        public Hdf5Group GetGroup(string groupPath)
        {
            if (Groups == null)
            {
                LoadChildren();
            }
            return GetGroup(groupPath.Split(Hdf5File.PATH_SEPARATOR));
        }

        /// <summary>
        /// An empty array returns this group itself. Each step consumes one segment, and an unknown
        /// name throws with that segment and the current group's name.
        /// </summary>
        public Hdf5Group GetGroup(string[] groupPath)
        {
            if (!groupPath.Any())
            {
                return this;
            }
            Hdf5Group child;

            Groups.TryGetValue(groupPath[0], out child);

            if (child == null)
            {
                throw new System.Exception("Not a valid path for child group. Path: " + groupPath[0] + ", Group:"+Name);
            }
            if (groupPath.Length == 1)
            {
                return child;
            }

            return child.GetGroup(groupPath.Skip(1).ToArray());
        }

        public Hdf5DataSet GetDataSet(string[] dataSetPath)
        {
            if (!dataSetPath.Any())
            {
                throw new System.Exception("Empty dataset path. Group:"+ Name);
            }

            Hdf5Group child;

            // A missing final name returns null instead of throwing, while a missing group along
            // the way throws.
            if (dataSetPath.Length == 1)
            {
                Hdf5DataSet dataSet;
                DataSets.TryGetValue(dataSetPath[0], out dataSet);
                if (dataSet != null)
                    dataSet.Open();
                return dataSet;
            }

            Groups.TryGetValue(dataSetPath[0], out child);

            if (child == null)
            {
                throw new System.Exception("Not a valid path for child group. Path: " + dataSetPath[0] + ", Group:" + Name);
            }

            return child.GetDataSet(dataSetPath.Skip(1).ToArray());
        }

        /// <summary>
        /// Replaces both dictionaries with new ones and fills them from the file by index. Every
        /// subgroup is opened and loaded recursively, so one call on the root loads the whole tree.
        /// Objects that are neither groups nor datasets are skipped.
        /// </summary>
        public void LoadChildren()
        {
            DataSets = new Dictionary<string, Hdf5DataSet>();
            Groups = new Dictionary<string, Hdf5Group>();

            long infoNum = H5G.getNumObjects(GroupID);

            for (int i = 0; i < infoNum; i++)
            {
                string name = H5G.getObjectNameByIndex(GroupID, (ulong)i);
                var info = H5G.getObjectInfo(GroupID, name, true);
                if (info.objectType == H5GType.GROUP)
                {
                    var groupChild = new Hdf5Group(_hdf5File, name, this);
                    groupChild.Open();
                    Groups.Add(name, groupChild);

                    groupChild.LoadChildren();
                }
                else if (info.objectType == H5GType.DATASET)
                {
                    DataSets.Add(name, new Hdf5DataSet(this, name));
                }
            }
        }

        public void CopyAllDataFrom(Hdf5Group sourceGroup, string excludeDataSetPath = null)
        {
            CopyAllDataFrom(sourceGroup, (excludeDataSetPath != null) ? excludeDataSetPath.Split(Hdf5File.PATH_SEPARATOR) : null);
        }

        /// <summary>
        /// The exclusion path is consumed one segment per level: ["a","data"] passes ["data"] into
        /// the copy of group "a". There, "data" becomes the dataset whose contents are not written.
        /// A one-element path names a dataset directly in this group.
        /// </summary>
        public void CopyAllDataFrom(Hdf5Group sourceGroup, string[] excludeDataSetPath)
        {
            if (DataSets == null)
            {
                DataSets = new Dictionary<string, Hdf5DataSet>();
            }
            if (Groups == null)
            {
                Groups = new Dictionary<string, Hdf5Group>();
            }

            string excludeGroupName = null;
            string excludeDataSetName = null;
            string[] subExcludePath = null;
            if (excludeDataSetPath != null && excludeDataSetPath.Any())
            {
                if (excludeDataSetPath.Length >= 2)
                {
                    excludeGroupName = excludeDataSetPath[0];
                    subExcludePath = excludeDataSetPath.Skip(1).ToArray();
                }
                else
                {
                    excludeDataSetName = excludeDataSetPath[0];
                }
            }

            // The source tree must already be loaded, since its Groups and DataSets dictionaries
            // are read directly. A name already present in this group's dictionaries makes Add
            // throw.
            foreach (var srcGroup in sourceGroup.Groups.Values)
            {
                var destGroup = new Hdf5Group(_hdf5File, srcGroup.Name, this);
                destGroup.Create();
                Groups.Add(srcGroup.Name, destGroup);
                destGroup.CopyAllDataFrom(srcGroup, (srcGroup.Name == excludeGroupName) ? subExcludePath : null);
            }

            // Each source dataset is opened, and its copy gets a copied type and a new simple
            // space with the same dimensions, both then held by the new dataset. The excluded
            // dataset is still created, just left unwritten.
            foreach (var srcDataSet in sourceGroup.DataSets.Values)
            {
                srcDataSet.Open();
                var destDataSet = new Hdf5DataSet(this, srcDataSet.DataSetName);
                var destTypeId = H5T.copy(srcDataSet.TypeID);
                var destSpaceId = H5S.create_simple(srcDataSet.Dims.Length, srcDataSet.Dims);
                destDataSet.Create(destTypeId, destSpaceId);
                if (srcDataSet.DataSetName != excludeDataSetName)
                {
                    destDataSet.Write(srcDataSet.Read());
                }
                DataSets.Add(srcDataSet.DataSetName, destDataSet);
            }
        }

        /// <summary>
        /// Datasets close first, then child groups, and this group's handle last; a dataset that
        /// was never opened returns from Close at once.
        /// </summary>
        public void Close()
        {
            if (DataSets != null)
            {
                foreach (Hdf5DataSet dataset in DataSets.Values)
                {
                    dataset.Close();
                }
            }

            if (Groups != null)
            {
                foreach (Hdf5Group childGroup in Groups.Values)
                {
                    childGroup.Close();
                }
            }

            if (GroupID != null)
            {
                H5G.close(GroupID);
            }
            GroupID = null;
        }
    }
}
