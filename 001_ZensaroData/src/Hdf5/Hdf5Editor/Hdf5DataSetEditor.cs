/*
 * Copies an HDF5 file to a new destination while holding one compound dataset in memory for cell
 * edits. The constructor opens the source read-only and creates or truncates the destination. It
 * reads the chosen dataset into a byte buffer, then copies everything across, with the chosen
 * dataset created but left empty. SetValue encodes a text value into the buffer, and CloseEditor
 * writes the buffer to the destination. Dispose finishes a pending edit, closes both files and
 * only then frees the unmanaged strings that the buffer points to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using HDF5DotNet;

namespace Zensaro.Data.Hdf5.Hdf5Editor
{
    public class Hdf5DataSetEditor : IDisposable
    {
        #region Private Fields (5)


        /// <summary>
        /// Holds the whole source dataset as packed rows; edits land here and reach the destination
        /// file only in CloseEditor.
        /// </summary>
        private byte[] _destDataSetBuffer;
        /// <summary>
        /// Unmanaged string copies whose addresses were placed in the buffer for variable-length
        /// string members; they are freed in Dispose.
        /// </summary>
        private List<IntPtr> _variableStringPointers;
        private Hdf5File _sourceFile;
        private Hdf5File _destFile;
        private Hdf5DataSet _sourceDataSet;
        private Hdf5DataSet _destDataSet;

        #endregion Private Fields 

        #region Constructors (1) 

        public Hdf5DataSetEditor(string sourceFilePath, string destFilePath, string dataSetPath)
        {
            _variableStringPointers = new List<IntPtr>();

            _sourceFile = new Hdf5File(sourceFilePath);
            _destFile = new Hdf5File(destFilePath);

            OpenDataSetForEdit(dataSetPath);
        }

        #endregion Constructors 

        #region Protected Methods (1) 

        /// <summary>
        /// Only one dataset can be edited per editor. The dataset is read from the source before
        /// the copy, and the copy excludes its path, so the destination dataset gets the same type
        /// and extent but no data until CloseEditor writes the buffer.
        /// </summary>
        protected void OpenDataSetForEdit(string dataSetPath)
        {
            if (_destDataSet != null)
            {
                throw new Exception("Hdf5 data set " + _destDataSet.DataSetName + " already opened for edit");
            }

            if (_sourceFile.FileID == null)
            {
                _sourceFile.Open(H5F.OpenMode.ACC_RDONLY);
            }

            if (_destFile.FileID == null)
            {
                _destFile.Create(H5F.CreateMode.ACC_TRUNC);
            }

            _sourceDataSet = _sourceFile.RootGroup.GetDataSet(dataSetPath);

            if (H5T.getClass(_sourceDataSet.TypeID) != H5T.H5TClass.COMPOUND)
            {
                throw new Exception("Only compound table Data Sets are supported for edit.");
            }

            _destDataSetBuffer = _sourceDataSet.Read();

            _destFile.RootGroup.CopyAllDataFrom(_sourceFile.RootGroup, dataSetPath);

            _destDataSet = _destFile.RootGroup.GetDataSet(dataSetPath);
        }
        #endregion Protected Methods 
        #region Public Methods (5) 

        public void CloseEditor()
        {
            if (_destDataSet == null)
            {
                return;
            }

            // Writing the buffer and then clearing both dataset references makes a second call,
            // including the one from Dispose, return at once.
            _destDataSet.Write(_destDataSetBuffer);

            _sourceDataSet = null;
            _destDataSet = null;
        }

        public void SetValue(int rowIndex, int columnIndex, string value)
        {
            // The column index follows the member order of the compound type. A row starts at
            // rowIndex times TypeSize: with a 16-byte row and a member at offset 8, row 3 of that
            // member starts at 3 * 16 + 8 = 56 and spans field.Size bytes.
            CompoundTableField field = _sourceDataSet.GetInfo()[columnIndex];

            byte[] fieldBytes = GetBytes(field.Class, field.Sign, field.Size, field.IsVariableString, value);
            long fieldPointer = 0;
            long destBufferPointer = rowIndex * _sourceDataSet.TypeSize + field.Offset;

            long destSizePointer = destBufferPointer + field.Size;
            
            for (long c = destBufferPointer; c < destSizePointer; c++)
            {
                _destDataSetBuffer[c] = fieldBytes[fieldPointer];
                fieldPointer++;
            }
        }

        /// <summary>
        /// Turns text into the member's raw bytes, chosen by class and size. Parse failures
        /// propagate as exceptions, and a class not handled here throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected byte[] GetBytes(H5T.H5TClass fieldClass,H5T.Sign sign, int size, bool isVariableString, string value)
        {
            switch (fieldClass)
            {
                case H5T.H5TClass.STRING:
                    // A variable-length member stores a pointer. The text is copied into unmanaged
                    // memory as ANSI, and its 64-bit address is written into the 8-byte slot. The
                    // pointer is kept in _variableStringPointers until Dispose frees it.
                    if (isVariableString)
                    {
                        var h5String = new byte[8];
                        try
                        {
                            IntPtr ptr = Marshal.StringToHGlobalAnsi(value);
                            _variableStringPointers.Add(ptr);
                            var lptr = (ptr.ToInt64());
                            unsafe
                            {
                                fixed (byte* ps = h5String)
                                {
                                    *(long*)ps = lptr;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                        return h5String;
                    }
                    else
                    {
                        // Fixed-length strings are ASCII-encoded, then cut to the member size or
                        // padded with zero bytes; "abc" in an 8-byte member gives three character
                        // bytes followed by five zeros.
                        var finalArr = new byte[size];
                        var strArr = System.Text.Encoding.ASCII.GetBytes(value);
                        for (int i = 0; i < Math.Min(strArr.Length, size); i++)
                        {
                            finalArr[i] = strArr[i];
                        }
                        return finalArr;
                    }
                case H5T.H5TClass.TIME:
                    // TIME values are returned as ASCII bytes cut or zero-padded to the member
                    // size.
                    var timeArr = new byte[size];
                    var timeSrc = Encoding.ASCII.GetBytes(value);
                    Array.Copy(timeSrc, timeArr, Math.Min(timeSrc.Length, size));
                    return timeArr;
                case H5T.H5TClass.FLOAT:
                    // A 4-byte float member takes a parsed float; any other size is parsed as a
                    // double, giving 8 bytes.
                    if (size == 4)
                    {
                        return BitConverter.GetBytes(float.Parse(value));
                    }
                    return BitConverter.GetBytes( double.Parse(value));
                case H5T.H5TClass.INTEGER:
                    switch (size)
                    {
                        case 8:
                            // Any sign other than NONE picks the signed parse. So "-1" in a 2-byte
                            // signed member gives two 0xFF bytes, while the unsigned parse rejects
                            // it with an overflow.
                            if (sign != H5T.Sign.NONE)
                            {
                                return BitConverter.GetBytes( long.Parse(value));
                            }
                            return BitConverter.GetBytes( ulong.Parse(value));
                        case 4:
                            if (sign != H5T.Sign.NONE)
                            {
                                return BitConverter.GetBytes( int.Parse(value));
                            }
                            return BitConverter.GetBytes( uint.Parse(value));
                        case 2:
                            if (sign != H5T.Sign.NONE)
                            {
                                return BitConverter.GetBytes( Int16.Parse(value));
                            }
                            return BitConverter.GetBytes( UInt16.Parse(value));
                        case 1:
                            if (sign != H5T.Sign.NONE)
                            {
                                return new[] { (byte)SByte.Parse(value) };
                            }
                            return new[] { Byte.Parse(value) };
                        default:
                            return BitConverter.GetBytes( (long.Parse(value)));
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void Dispose()
        {
            if (_destDataSet != null)
            {
                CloseEditor();
            }
            _sourceFile.Close();
            _destFile.Close();
            foreach (IntPtr intPtr in _variableStringPointers)
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }

        #endregion Public Methods 
    }
}
