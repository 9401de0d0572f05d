namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// A named, typed value of a Calvin data header or data set.
    /// </summary>
    /// <typeparam name="T">The .NET type of the value.</typeparam>
    public class Parameter<T> : IParameter
    {
        public Parameter(string name, CalvinType type, T value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; private set; }

        public CalvinType Type { get; private set; }

        public T Value { get; private set; }

        public object ValueObject
        {
            get { return Value; }
        }

        public string ValueString
        {
            get { return Value == null ? string.Empty : Value.ToString(); }
        }

        public override string ToString()
        {
            return Name + "=" + ValueString;
        }

        public string ToString(char delimiter)
        {
            // A single value: the text from the first delimiter on is cut off.
            string value = ValueString;
            int end = value.IndexOf(delimiter);
            return end < 0 ? value : value.Substring(0, end);
        }
    }

    public class ByteParameter : Parameter<sbyte>, IIntegerParameter
    {
        public ByteParameter(string name, sbyte value) : base(name, CalvinType.Byte, value) { }
        public double NumberValue { get { return Value; } }
        public long IntegerValue { get { return Value; } }
    }

    public class UByteParameter : Parameter<byte>, IIntegerParameter
    {
        public UByteParameter(string name, byte value) : base(name, CalvinType.UByte, value) { }
        public double NumberValue { get { return Value; } }
        public long IntegerValue { get { return Value; } }
    }

    public class ShortParameter : Parameter<short>, IIntegerParameter
    {
        public ShortParameter(string name, short value) : base(name, CalvinType.Short, value) { }
        public double NumberValue { get { return Value; } }
        public long IntegerValue { get { return Value; } }
    }

    public class UShortParameter : Parameter<ushort>, IIntegerParameter
    {
        public UShortParameter(string name, ushort value) : base(name, CalvinType.UShort, value) { }
        public double NumberValue { get { return Value; } }
        public long IntegerValue { get { return Value; } }
    }

    public class IntParameter : Parameter<int>, IIntegerParameter
    {
        public IntParameter(string name, int value) : base(name, CalvinType.Int, value) { }
        public double NumberValue { get { return Value; } }
        public long IntegerValue { get { return Value; } }
    }

    public class UIntParameter : Parameter<uint>, IIntegerParameter
    {
        public UIntParameter(string name, uint value) : base(name, CalvinType.UInt, value) { }
        public double NumberValue { get { return Value; } }
        public long IntegerValue { get { return Value; } }
    }

    public class FloatParameter : Parameter<float>, INumberParameter
    {
        public FloatParameter(string name, float value) : base(name, CalvinType.Float, value) { }
        public double NumberValue { get { return Value; } }
    }

    /// <summary>
    /// A String or WString parameter. Size is the number of bytes the value takes in the file
    /// (two per character for WString); the unused bytes are written as zeros.
    /// </summary>
    public class StringParameter : Parameter<string>
    {
        public StringParameter(string name, CalvinType type, string value, int size) : base(name, type, value)
        {
            Size = size;
        }

        public int Size { get; private set; }
    }
}
