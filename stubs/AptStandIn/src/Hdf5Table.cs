// Part of the stand-in for the analysis executables (see Program.cs): writing HDF5 files of
// tables (one-dimensional data sets of a compound type) through the HDF5DotNet calls, as the
// programs write their .a5 files. The tests write their HDF5 test data with it too.

using System;
using System.IO;
using System.Linq;
using System.Text;
using HDF5DotNet;

namespace AptStandIn
{
    internal static class Hdf5Table
    {
        /// <summary>
        /// Writes a new HDF5 file, which write fills with groups and tables, under the path and
        /// the other names that Outputs gives a file.
        /// </summary>
        public static void WriteFile(string path, Action<H5FileId> write)
        {
            string temp = Path.Combine(Path.GetTempPath(), "aptstandin-" + Guid.NewGuid().ToString("N") + ".a5");
            H5FileId file = H5F.create(temp, H5F.CreateMode.ACC_TRUNC);
            try
            {
                write(file);
            }
            finally
            {
                H5F.close(file);
            }
            byte[] content = File.ReadAllBytes(temp);
            File.Delete(temp);
            Outputs.WriteBytes(path, content);
        }

        /// <summary>
        /// Writes one table into a file or group. Field kinds: "s&lt;n&gt;" a fixed string of n
        /// bytes (a longer value is cut), "i" a 32-bit integer, "f" a 32-bit float.
        /// </summary>
        public static void WriteTable(H5LocId location, string name, (string Name, string Kind)[] fields, params object[][] rows)
        {
            int Size(string kind) => kind[0] == 's' ? int.Parse(kind.Substring(1)) : 4;
            int rowSize = fields.Sum(f => Size(f.Kind));
            H5DataTypeId type = H5T.create(H5T.CreateClass.COMPOUND, rowSize);
            int offset = 0;
            foreach (var f in fields)
            {
                H5DataTypeId member = f.Kind[0] == 's' ? H5T.copy(new H5DataTypeId(H5T.H5Type.C_S1))
                    : new H5DataTypeId(f.Kind == "i" ? H5T.H5Type.NATIVE_INT : H5T.H5Type.NATIVE_FLOAT);
                if (f.Kind[0] == 's')
                    H5T.setSize(member, Size(f.Kind));
                H5T.insert(type, f.Name, offset, member);
                offset += Size(f.Kind);
            }
            var buffer = new byte[Math.Max(1, rowSize * rows.Length)];
            for (int r = 0; r < rows.Length; r++)
            {
                offset = r * rowSize;
                for (int c = 0; c < fields.Length; c++)
                {
                    string kind = fields[c].Kind;
                    byte[] bytes = kind[0] == 's' ? Encoding.ASCII.GetBytes((string)rows[r][c])
                        : kind == "i" ? BitConverter.GetBytes((int)rows[r][c]) : BitConverter.GetBytes((float)rows[r][c]);
                    Array.Copy(bytes, 0, buffer, offset, Math.Min(bytes.Length, Size(kind)));
                    offset += Size(kind);
                }
            }
            H5DataSpaceId space = H5S.create_simple(1, new long[] { rows.Length });
            H5DataSetId dataSet = H5D.create(location, name, type, space);
            H5D.write(dataSet, type, new H5Array<byte>(buffer));
            H5D.close(dataSet);
            H5S.close(space);
            H5T.close(type);
        }
    }
}
