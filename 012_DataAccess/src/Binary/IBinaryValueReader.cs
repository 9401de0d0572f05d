/*
 * Reads one column value at the reader's current position, boxed as object.
 */
using System.IO;

namespace DataAccess.Binary
{
    internal interface IBinaryValueReader
    {
        object ReadValue(BinaryReader reader);
    }
}
