/*
 * Turns a stored Int32 string index back into text, using a table that maps each column name to an
 * index-to-string map, keyed by the column name given at construction.
 */
using System.Collections.Generic;
using System.IO;

namespace DataAccess.Binary
{
    internal class StringBinaryValueReader : IBinaryValueReader
    {
        private readonly Dictionary<string, Dictionary<int, string>> _stringTable;
        private readonly string _columnName;

        public StringBinaryValueReader(
            Dictionary<string, Dictionary<int, string>> stringTable,
            string columnName
            )
        {
            _stringTable = stringTable;
            _columnName = columnName;
        }

        public object ReadValue(BinaryReader reader)
        {
            int stringIndex = reader.ReadInt32();

            // -1 marks a null value; a column or index missing from the table makes the dictionary
            // lookup throw KeyNotFoundException.
            return stringIndex == -1 ? (string) null : _stringTable[_columnName][stringIndex];
        }
    }
}
