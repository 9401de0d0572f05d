/*
 * Holds one table column's name, type, backing array and counts, and returns that array cast to a
 * typed array on request.
 */
using System;

namespace Zensaro.Data.Hdf5
{
    public class H5TableColumn
    {
        public string Name { get; private set; }
        public H5TableColumnType Type { get; private set; }
        public Array Data { get; private set; }
        public int RowCount { get; private set; }
        public int Size { get; private set; }

        public H5TableColumn(string name, H5TableColumnType type, Array data, int rowCount, int size)
        {
            Name = name;
            Type = type;
            Data = data;
            RowCount = rowCount;
            Size = size;
        }

        public T[] GetData<T>()
        {
            // No element conversion happens; the cast throws InvalidCastException unless Data is
            // actually a T[].
            return (T[])Data;
        }
    }
}
