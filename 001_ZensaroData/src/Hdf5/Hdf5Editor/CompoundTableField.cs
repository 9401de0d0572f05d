/*
 * Reads the description of one member of an HDF5 compound type once, at construction, and keeps it
 * in read-only fields, so callers can find and encode that member inside a packed row buffer
 * without asking the library again.
 */
using HDF5DotNet;

namespace Zensaro.Data.Hdf5.Hdf5Editor
{
    class CompoundTableField
    {
        public readonly string Name;
        public readonly H5DataTypeId FieldID;
        public readonly H5T.H5TClass Class;
        public readonly H5T.Sign Sign;
        public readonly H5T.Order Order;
        public readonly int Precision;
        public readonly int Size;
        public readonly bool IsVariableString;
        public readonly int Offset;

        /// <summary>
        /// Sign and byte order are queried only for integer members, and precision only for float
        /// members; every other member keeps NONE, little-endian and zero.
        /// </summary>
        public CompoundTableField(H5DataTypeId typeID, int fieldIndex)
        {
            Name = H5T.getMemberName(typeID, fieldIndex);
            FieldID = H5T.getMemberType(typeID, fieldIndex);
            Class = H5T.getMemberClass(typeID, fieldIndex);
            Sign = H5T.Sign.NONE;
            Order = H5T.Order.LE;
            Offset = H5T.getMemberOffset(typeID, fieldIndex);

            if (Class == H5T.H5TClass.INTEGER)
            {
                Sign = H5T.getSign(FieldID);
                Order = H5T.get_order(FieldID);
            }
            else if (Class == H5T.H5TClass.FLOAT)
            {
                Precision = H5T.getPrecision(FieldID);
            }

            Size = H5T.getSize(FieldID);
            IsVariableString = H5T.isVariableString(FieldID);
        }
    }
}
