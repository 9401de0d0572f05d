// Stand-in for HDF5DotNet's H5S (data spaces), calling the HDF5 C library.
using System;

namespace HDF5DotNet
{
    public static class H5S
    {
        /// <summary>
        /// Only SET and OR are offered here, while the HDF5DotNet enum also names AND, XOR, NOTA
        /// and NOTB.
        /// </summary>
        public enum SelectOperator
        {
            SET = 0,
            OR = 1
        }

        public static unsafe long[] getSimpleExtentDims(H5DataSpaceId spaceId)
        {
            int rank = H5Lib.Check(H5Native.H5Sget_simple_extent_ndims(spaceId.Id), "H5Sget_simple_extent_ndims");
            var dims = new ulong[rank];
            fixed (ulong* p = dims)
            {
                H5Lib.Check(H5Native.H5Sget_simple_extent_dims(spaceId.Id, p, null), "H5Sget_simple_extent_dims");
            }
            return Array.ConvertAll(dims, d => (long)d);
        }

        public static H5DataSpaceId create_simple(int rank, long[] dims)
        {
            return create_simple(rank, dims, null);
        }

        public static unsafe H5DataSpaceId create_simple(int rank, long[] dims, long[] maxDims)
        {
            H5Lib.Init();
            ulong[] d = Array.ConvertAll(dims, x => (ulong)x);
            ulong[] m = maxDims == null ? null : Array.ConvertAll(maxDims, x => (ulong)x);
            fixed (ulong* pd = d)
            fixed (ulong* pm = m)
            {
                return new H5DataSpaceId(H5Lib.Check(H5Native.H5Screate_simple(rank, pd, pm), "H5Screate_simple"));
            }
        }

        public static unsafe void selectHyperslab(H5DataSpaceId spaceId, SelectOperator op, long[] start, long[] count)
        {
            ulong[] s = Array.ConvertAll(start, x => (ulong)x);
            ulong[] c = Array.ConvertAll(count, x => (ulong)x);
            fixed (ulong* ps = s)
            fixed (ulong* pc = c)
            {
                H5Lib.Check(H5Native.H5Sselect_hyperslab(spaceId.Id, (int)op, ps, null, pc, null), "H5Sselect_hyperslab");
            }
        }

        public static void close(H5DataSpaceId spaceId)
        {
            H5Lib.Check(H5Native.H5Sclose(spaceId.Id), "H5Sclose");
        }
    }
}
