/*
 * Holds one HDF5 file handle and its root group. Open attaches to an existing file and Create
 * makes one; each then opens the root group "/" under the new handle. Close shuts the group tree
 * before the file handle. A second Open or Create while a handle is held throws.
 */
using HDF5DotNet;

namespace Zensaro.Data.Hdf5.Hdf5Editor
{
    class Hdf5File
    {
        public const char PATH_SEPARATOR = '/';

        public string FilePath { get; private set; }

        public H5FileId FileID { get; private set; }

        public Hdf5Group RootGroup { get; private set; }

        public Hdf5File(string filePath)
        {
            FilePath = filePath;
        }

        public void Open(H5F.OpenMode mode)
        {
            if (FileID != null)
            {
                throw new System.Exception("Hdf file " + FilePath + " already opened");
            }
            FileID = H5F.open(FilePath, mode);

            RootGroup = new Hdf5Group(this, PATH_SEPARATOR.ToString(), null);

            RootGroup.Open();
        }

        public void Create(H5F.CreateMode mode)
        {
            if (FileID != null)
            {
                throw new System.Exception("Hdf file " + FilePath + " already opened");
            }
            FileID = H5F.create(FilePath, mode);

            RootGroup = new Hdf5Group(this, PATH_SEPARATOR.ToString(), null);

            RootGroup.Open();
        }

        /// <summary>
        /// FileID is cleared so the object can be opened again; RootGroup keeps its last value.
        /// </summary>
        public void Close()
        {
            if (RootGroup != null)
            {
                RootGroup.Close();
            }
            if (FileID != null)
            {
                H5F.close(FileID);
            }
            FileID = null;
        }
    }
}
