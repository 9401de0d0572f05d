// Part of the stand-in for the analysis executables (see Program.cs): writing an HDF5 table (a
// one-dimensional data set of a compound type) through the HDF5DotNet calls, as the programs
// write their .a5 files.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HDF5DotNet;

namespace AptStandIn
{
    internal static class Hdf5Table
    {
        /// <summary>
        /// Writes one table at the root of a new file. A field of size n &gt; 0 is a fixed string
        /// of n bytes, one of size 0 a 32-bit integer.
        /// </summary>
        public static void Write(string path, string dataSetName, (string Name, int Size)[] fields, IEnumerable<object[]> rows)
        {
            var list = rows.ToList();
            int Size((string Name, int Size) f) => f.Size > 0 ? f.Size : 4;
            int rowSize = fields.Sum(Size);
            string temp = Path.Combine(Path.GetTempPath(), "aptstandin-" + Guid.NewGuid().ToString("N") + ".a5");
            H5FileId file = H5F.create(temp, H5F.CreateMode.ACC_TRUNC);
            try
            {
                H5DataTypeId type = H5T.create(H5T.CreateClass.COMPOUND, rowSize);
                int offset = 0;
                foreach (var f in fields)
                {
                    H5DataTypeId member = f.Size > 0 ? H5T.copy(new H5DataTypeId(H5T.H5Type.C_S1)) : new H5DataTypeId(H5T.H5Type.NATIVE_INT);
                    if (f.Size > 0)
                        H5T.setSize(member, f.Size);
                    H5T.insert(type, f.Name, offset, member);
                    offset += Size(f);
                }
                var buffer = new byte[rowSize * list.Count];
                for (int r = 0; r < list.Count; r++)
                {
                    offset = r * rowSize;
                    for (int c = 0; c < fields.Length; c++)
                    {
                        byte[] bytes = fields[c].Size > 0 ? Encoding.ASCII.GetBytes((string)list[r][c]) : BitConverter.GetBytes((int)list[r][c]);
                        Array.Copy(bytes, 0, buffer, offset, Math.Min(bytes.Length, Size(fields[c])));
                        offset += Size(fields[c]);
                    }
                }
                H5DataSpaceId space = H5S.create_simple(1, new long[] { list.Count });
                H5DataSetId dataSet = H5D.create(file, dataSetName, type, space);
                H5D.write(dataSet, type, new H5Array<byte>(buffer));
                H5D.close(dataSet);
                H5S.close(space);
                H5T.close(type);
            }
            finally
            {
                H5F.close(file);
            }
            byte[] content = File.ReadAllBytes(temp);
            File.Delete(temp);
            Outputs.WriteBytes(path, content);
        }
    }
}
