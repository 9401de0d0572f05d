/*
 * Reads a flag byte then an Int64, both always consumed; any flag other than 1 returns null.
 */
using System.IO;

namespace DataAccess.Binary
{
    class LongBinaryValueReader : IBinaryValueReader
    {
        public object ReadValue(BinaryReader reader)
        {
            int hasValue = reader.ReadByte();
            long v = reader.ReadInt64();
            return hasValue == 1 ? v : (long?) null;
        }
    }
}
