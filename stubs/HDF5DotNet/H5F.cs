// Stand-in for HDF5DotNet's H5F (files), calling the HDF5 C library.
namespace HDF5DotNet
{
    public static class H5F
    {
        public enum OpenMode : uint
        {
            ACC_RDONLY = 0,
            ACC_RDWR = 1
        }

        public enum CreateMode : uint
        {
            ACC_TRUNC = 2,
            ACC_EXCL = 4
        }

        public static H5FileId open(string filename, OpenMode mode)
        {
            H5Lib.Init();
            return new H5FileId(H5Lib.Check(H5Native.H5Fopen(filename, (uint)mode, 0), "H5Fopen " + filename));
        }

        public static H5FileId create(string filename, CreateMode mode)
        {
            H5Lib.Init();
            return new H5FileId(H5Lib.Check(H5Native.H5Fcreate(filename, (uint)mode, 0, 0), "H5Fcreate " + filename));
        }

        public static void close(H5FileId fileId)
        {
            H5Lib.Check(H5Native.H5Fclose(fileId.Id), "H5Fclose");
        }
    }
}
