using System;
using System.Linq;
using System.Text;
using HDF5DotNet;

namespace AGATHA.Tests
{
    /// <summary>Test data: HDF5 compound tables written as an HDF5 writer does, through the HDF5 API.</summary>
    internal static class Hdf5TestTables
    {
        // Field kinds: "s<n>" fixed string of n bytes, "i" 32-bit int, "f" 32-bit float.
        public static void WriteTable(H5LocId loc, string name, (string Name, string Kind)[] fields, params object[][] rows)
        {
            int Size(string kind) => kind[0] == 's' ? int.Parse(kind.Substring(1)) : 4;
            int rowSize = fields.Sum(f => Size(f.Kind));
            var type = H5T.create(H5T.CreateClass.COMPOUND, rowSize);
            int offset = 0;
            foreach (var f in fields)
            {
                H5DataTypeId member = f.Kind[0] == 's' ? H5T.copy(new H5DataTypeId(H5T.H5Type.C_S1))
                    : new H5DataTypeId(f.Kind == "i" ? H5T.H5Type.NATIVE_INT : H5T.H5Type.NATIVE_FLOAT);
                if (f.Kind[0] == 's') H5T.setSize(member, Size(f.Kind));
                H5T.insert(type, f.Name, offset, member);
                offset += Size(f.Kind);
            }
            var buffer = new byte[Math.Max(1, rowSize * rows.Length)];
            for (int r = 0; r < rows.Length; r++)
            {
                offset = r * rowSize;
                for (int c = 0; c < fields.Length; c++)
                {
                    byte[] bytes = fields[c].Kind[0] == 's' ? Encoding.ASCII.GetBytes((string)rows[r][c])
                        : fields[c].Kind == "i" ? BitConverter.GetBytes((int)rows[r][c]) : BitConverter.GetBytes((float)rows[r][c]);
                    Array.Copy(bytes, 0, buffer, offset, bytes.Length);
                    offset += Size(fields[c].Kind);
                }
            }
            var space = H5S.create_simple(1, new long[] { rows.Length });
            var dataSet = H5D.create(loc, name, type, space);
            H5D.write(dataSet, type, new H5Array<byte>(buffer));
            H5D.close(dataSet);
            H5S.close(space);
            H5T.close(type);
        }
    }
}
