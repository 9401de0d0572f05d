using System;

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// A typed column of a Calvin data set. A row holds the columns one after another, each taking
    /// Size bytes, with values stored big-endian. Two columns are equal when name, type and size
    /// are, so a column made by the caller finds the one read from a file.
    /// </summary>
    /// <typeparam name="T">The .NET type of the column's values.</typeparam>
    public abstract class Column<T> : IColumn
    {
        protected Column(string name, CalvinType type, int size)
        {
            Name = name;
            Type = type;
            Size = size;
        }

        public string Name { get; private set; }

        public CalvinType Type { get; private set; }

        public int Size { get; private set; }

        /// <summary>
        /// Reads the value that starts at index.
        /// </summary>
        public abstract T GetValue(byte[] bytes, int index);

        /// <summary>
        /// Writes the value at index.
        /// </summary>
        public abstract void SetValue(byte[] bytes, int index, T value);

        public object GetValueObject(byte[] bytes)
        {
            return GetValue(bytes, 0);
        }

        public object GetValueObject(byte[] bytes, int index)
        {
            return GetValue(bytes, index);
        }

        public override bool Equals(object obj)
        {
            IColumn other = obj as IColumn;
            return other != null && other.Name == Name && other.Type == Type && other.Size == Size;
        }

        public override int GetHashCode()
        {
            return (Name == null ? 0 : Name.GetHashCode()) ^ ((int)Type << 24) ^ Size;
        }
    }

    public class ByteColumn : Column<sbyte>
    {
        public ByteColumn(string name, int size) : base(name, CalvinType.Byte, size) { }
        public override sbyte GetValue(byte[] bytes, int index) { return bytes.GetCalvinByte(index); }
        public override void SetValue(byte[] bytes, int index, sbyte value) { bytes.SetCalvinByte(index, value); }
    }

    public class UByteColumn : Column<byte>
    {
        public UByteColumn(string name, int size) : base(name, CalvinType.UByte, size) { }
        public override byte GetValue(byte[] bytes, int index) { return bytes.GetCalvinUByte(index); }
        public override void SetValue(byte[] bytes, int index, byte value) { bytes.SetCalvinUByte(index, value); }
    }

    public class ShortColumn : Column<short>
    {
        public ShortColumn(string name, int size) : base(name, CalvinType.Short, size) { }
        public override short GetValue(byte[] bytes, int index) { return bytes.GetCalvinShort(index); }
        public override void SetValue(byte[] bytes, int index, short value) { bytes.SetCalvinShort(index, value); }
    }

    public class UShortColumn : Column<ushort>
    {
        public UShortColumn(string name, int size) : base(name, CalvinType.UShort, size) { }
        public override ushort GetValue(byte[] bytes, int index) { return bytes.GetCalvinUShort(index); }
        public override void SetValue(byte[] bytes, int index, ushort value) { bytes.SetCalvinUShort(index, value); }
    }

    public class IntColumn : Column<int>
    {
        public IntColumn(string name, int size) : base(name, CalvinType.Int, size) { }
        public override int GetValue(byte[] bytes, int index) { return bytes.GetCalvinInt(index); }
        public override void SetValue(byte[] bytes, int index, int value) { bytes.SetCalvinInt(index, value); }
    }

    public class UIntColumn : Column<uint>
    {
        public UIntColumn(string name, int size) : base(name, CalvinType.UInt, size) { }
        public override uint GetValue(byte[] bytes, int index) { return bytes.GetCalvinUInt(index); }
        public override void SetValue(byte[] bytes, int index, uint value) { bytes.SetCalvinUInt(index, value); }
    }

    public class FloatColumn : Column<float>
    {
        public FloatColumn(string name, int size) : base(name, CalvinType.Float, size) { }
        public override float GetValue(byte[] bytes, int index) { return bytes.GetCalvinFloat(index); }
        public override void SetValue(byte[] bytes, int index, float value) { bytes.SetCalvinFloat(index, value); }
    }

    /// <summary>
    /// A String column. Size counts the 4-byte length and the characters, one byte each.
    /// </summary>
    public class StringColumn : Column<string>
    {
        public StringColumn(string name, int size) : base(name, CalvinType.String, size) { }

        public override string GetValue(byte[] bytes, int index) { return bytes.GetCalvinString(index); }

        public override void SetValue(byte[] bytes, int index, string value)
        {
            if (4 + value.Length > Size)
                throw new ArgumentException("String of length " + value.Length + " does not fit column " + Name + " of size " + Size + ".");
            bytes.SetCalvinString(index, value);
        }
    }

    /// <summary>
    /// A WString column. Size counts the 4-byte length and the characters, two bytes each.
    /// </summary>
    public class WStringColumn : Column<string>
    {
        public WStringColumn(string name, int size) : base(name, CalvinType.WString, size) { }

        public override string GetValue(byte[] bytes, int index) { return bytes.GetCalvinWString(index); }

        public override void SetValue(byte[] bytes, int index, string value)
        {
            if (4 + value.Length * 2 > Size)
                throw new ArgumentException("String of length " + value.Length + " does not fit column " + Name + " of size " + Size + ".");
            bytes.SetCalvinWString(index, value);
        }
    }
}
