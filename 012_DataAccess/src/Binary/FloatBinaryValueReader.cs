/*
 * Reads a 4-byte float; a null written by the table writer comes back as NaN.
 */
using System.IO;

namespace DataAccess.Binary
{
    class FloatBinaryValueReader : IBinaryValueReader
    {
        public object ReadValue(BinaryReader reader)
        {
            return reader.ReadSingle();
        }
    }
}
