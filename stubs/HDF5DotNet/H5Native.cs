// Stand-in for HDF5DotNet (the .NET wrapper of the HDF5 C library): loading of Debian's HDF5 C
// library (package libhdf5-dev) and the raw C entry points that the stand-in classes call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace HDF5DotNet
{
    /// <summary>
    /// Finds the HDF5 C library (and its high-level library) by trying the names it goes by on
    /// Debian (serial build, any soname), on other Linux systems and on Windows.
    /// </summary>
    internal static class H5Lib
    {
        internal const string Hdf5 = "hdf5";
        internal const string Hdf5Hl = "hdf5_hl";

        private static readonly object _lock = new object();
        private static IntPtr _hdf5Handle;
        private static IntPtr _hdf5HlHandle;
        private static bool _opened;

        // Runs when the assembly loads, before any of the C entry points is bound.
#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void RegisterResolver()
        {
            NativeLibrary.SetDllImportResolver(typeof(H5Lib).Assembly, Resolve);
        }

        private static IntPtr Resolve(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            if (libraryName == Hdf5)
            {
                return Hdf5Handle;
            }
            if (libraryName == Hdf5Hl)
            {
                lock (_lock)
                {
                    if (_hdf5HlHandle == IntPtr.Zero)
                    {
                        // The high-level library needs the main one loaded first.
                        IntPtr main = Hdf5Handle;
                        _hdf5HlHandle = Load(new[] { "libhdf5_serial_hl.so", "libhdf5_hl.so" }, "hdf5_hl.dll");
                    }
                    return _hdf5HlHandle;
                }
            }
            return IntPtr.Zero;
        }

        internal static IntPtr Hdf5Handle
        {
            get
            {
                lock (_lock)
                {
                    if (_hdf5Handle == IntPtr.Zero)
                    {
                        _hdf5Handle = Load(new[] { "libhdf5_serial.so", "libhdf5.so" }, "hdf5.dll");
                    }
                    return _hdf5Handle;
                }
            }
        }

        private static IntPtr Load(string[] linuxNames, string windowsName)
        {
            var candidates = new List<string>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                candidates.Add(windowsName);
            }
            else
            {
                foreach (string dir in LibraryDirectories())
                {
                    foreach (string name in linuxNames)
                    {
                        candidates.Add(Path.Combine(dir, name));
                        // Versioned names (name.NNN) are all that a runtime-only install has.
                        if (Directory.Exists(dir))
                        {
                            string[] versioned = Directory.GetFiles(dir, name + ".*");
                            Array.Sort(versioned, StringComparer.Ordinal);
                            Array.Reverse(versioned);
                            candidates.AddRange(versioned);
                        }
                    }
                }
                candidates.AddRange(linuxNames);
            }

            foreach (string candidate in candidates)
            {
                IntPtr handle;
                if (NativeLibrary.TryLoad(candidate, out handle))
                {
                    return handle;
                }
            }
            throw new DllNotFoundException("The HDF5 C library was not found (install libhdf5-dev). Tried: " +
                                           string.Join(", ", candidates));
        }

        private static IEnumerable<string> LibraryDirectories()
        {
            string triplet;
            switch (RuntimeInformation.ProcessArchitecture)
            {
                case Architecture.X64:
                    triplet = "x86_64-linux-gnu";
                    break;
                case Architecture.Arm64:
                    triplet = "aarch64-linux-gnu";
                    break;
                case Architecture.Arm:
                    triplet = "arm-linux-gnueabihf";
                    break;
                case Architecture.X86:
                    triplet = "i386-linux-gnu";
                    break;
                default:
                    triplet = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant() + "-linux-gnu";
                    break;
            }
            yield return "/usr/lib/" + triplet;
            yield return "/usr/lib/" + triplet + "/hdf5/serial";
            yield return "/usr/lib64";
            yield return "/usr/lib";
            yield return "/usr/local/lib";
        }

        /// <summary>
        /// Initializes the library once and turns off its printing of error stacks: failures come
        /// back as exceptions instead.
        /// </summary>
        internal static void Init()
        {
            if (_opened)
            {
                return;
            }
            lock (_lock)
            {
                if (_opened)
                {
                    return;
                }
                Check(H5Native.H5open(), "H5open");
                H5Native.H5Eset_auto2(0, IntPtr.Zero, IntPtr.Zero);
                _opened = true;
            }
        }

        /// <summary>
        /// Reads one of the library's predefined type ids, which are global variables named
        /// like H5T_NATIVE_INT_g.
        /// </summary>
        internal static long ReadGlobalId(string symbol)
        {
            Init();
            IntPtr address = NativeLibrary.GetExport(Hdf5Handle, symbol);
            return Marshal.ReadInt64(address);
        }

        internal static int Check(int status, string what)
        {
            if (status < 0)
            {
                throw new H5Exception(what + " failed.");
            }
            return status;
        }

        internal static long Check(long id, string what)
        {
            if (id < 0)
            {
                throw new H5Exception(what + " failed.");
            }
            return id;
        }
    }

    /// <summary>
    /// The HDF5 C functions called by the stand-in (HDF5 1.10 and later: hid_t is 64-bit).
    /// </summary>
    internal static unsafe class H5Native
    {
        // H5 and H5E
        [DllImport(H5Lib.Hdf5)] internal static extern int H5open();
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Eset_auto2(long estack, IntPtr func, IntPtr clientData);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5free_memory(IntPtr mem);

        // H5F
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Fopen([MarshalAs(UnmanagedType.LPUTF8Str)] string name, uint flags, long faplId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Fcreate([MarshalAs(UnmanagedType.LPUTF8Str)] string name, uint flags, long fcplId, long faplId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Fclose(long fileId);

        // H5G, H5L, H5O, H5I
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Gopen2(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, long gaplId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Gcreate2(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, long lcplId, long gcplId, long gaplId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Gclose(long groupId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Gget_info(long groupId, out H5GInfo info);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Lget_name_by_idx(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string groupName, int indexType, int order, ulong n, byte* name, UIntPtr size, long laplId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Oopen(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, long laplId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Oclose(long objectId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Iget_type(long id);

        // H5D
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Dopen2(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, long daplId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Dcreate2(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, long typeId, long spaceId, long lcplId, long dcplId, long daplId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Dget_space(long datasetId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Dget_type(long datasetId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Dread(long datasetId, long memTypeId, long memSpaceId, long fileSpaceId, long xferPlistId, IntPtr buffer);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Dwrite(long datasetId, long memTypeId, long memSpaceId, long fileSpaceId, long xferPlistId, IntPtr buffer);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Dclose(long datasetId);

        // H5S
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Sget_simple_extent_ndims(long spaceId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Sget_simple_extent_dims(long spaceId, ulong* dims, ulong* maxDims);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Screate_simple(int rank, ulong* dims, ulong* maxDims);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Sselect_hyperslab(long spaceId, int op, ulong* start, ulong* stride, ulong* count, ulong* block);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Sclose(long spaceId);

        // H5T
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tget_class(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern UIntPtr H5Tget_size(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tset_size(long typeId, UIntPtr size);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tget_sign(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tget_order(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern UIntPtr H5Tget_precision(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tis_variable_str(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tget_cset(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tget_nmembers(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern IntPtr H5Tget_member_name(long typeId, uint memberNo);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Tget_member_type(long typeId, uint memberNo);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tget_member_class(long typeId, uint memberNo);
        [DllImport(H5Lib.Hdf5)] internal static extern UIntPtr H5Tget_member_offset(long typeId, uint memberNo);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Tget_native_type(long typeId, int direction);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Tcopy(long typeId);
        [DllImport(H5Lib.Hdf5)] internal static extern long H5Tcreate(int typeClass, UIntPtr size);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tinsert(long parentId, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, UIntPtr offset, long memberId);
        [DllImport(H5Lib.Hdf5)] internal static extern int H5Tclose(long typeId);

        // H5TB (high-level library)
        [DllImport(H5Lib.Hdf5Hl)] internal static extern int H5TBget_table_info(long locId, [MarshalAs(UnmanagedType.LPUTF8Str)] string tableName, out ulong nFields, out ulong nRecords);
    }

    /// <summary>
    /// H5G_info_t.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct H5GInfo
    {
        public int StorageType;
        public ulong NLinks;
        public long MaxCorder;
        public byte Mounted;
    }
}
