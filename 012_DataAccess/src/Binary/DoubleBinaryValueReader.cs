/*
 * Reads an 8-byte double; a null written by the table writer comes back as NaN.
 */
using System.IO;

namespace DataAccess.Binary
{
    class DoubleBinaryValueReader : IBinaryValueReader
    {
        public object ReadValue(BinaryReader reader)
        {
            return reader.ReadDouble();
        }
    }
}
