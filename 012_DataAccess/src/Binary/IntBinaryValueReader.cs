/*
 * Reads a flag byte then an Int32, both always consumed; any flag other than 1 returns null.
 */
using System.IO;

namespace DataAccess.Binary
{
    class IntBinaryValueReader : IBinaryValueReader
    {
        public object ReadValue(BinaryReader reader)
        {
            int hasValue = reader.ReadByte();
            int v = reader.ReadInt32();
            return hasValue == 1 ? v : (int?) null;
        }
    }
}
