using HDF5DotNet;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// Constants relevant to Calvin Files (CEL, CHP, CDF, QCC, PGF, etc.)
    /// </summary>
    public static class Calvin
    {
	/// <summary>
	/// The magic number is a file format identifier that is used
	/// to identify a properly formatted Calvin File.
	/// </summary>
	public const int MAGIC_NUMBER = (byte)';';

	/// <summary>
	/// The file format version number.
	/// </summary>
	public const byte FILE_FORMAT = 1;

	/// <summary>
	/// Calvin encodes strings using a 1-byte character encoding.
	/// To be compatible with the rest of the world, the encoding used is ISO-8859-1.
	/// </summary>
	public static readonly Encoding STRING_ENCODING = Encoding.GetEncoding("iso-8859-1");

	/// <summary>
	/// Wide strings are encoded using a 2-byte character encoding.
	/// Calvin's default encoding is big endian UTF-16.
	/// </summary>
	public static readonly Encoding WSTRING_ENCODING = Encoding.BigEndianUnicode;

	/// <summary>
	/// MIME Type for an 8-bit signed integer.
	/// </summary>
	public static readonly string BYTE_MIME_TYPE = "text/x-calvin-integer-8";

	/// <summary>
	/// MIME Type for an 8-bit unsigned integer.
	/// </summary>
	public static readonly string UBYTE_MIME_TYPE = "text/x-calvin-unsigned-integer-8";

	/// <summary>
	/// MIME Type for a 16-bit signed integer.
	/// </summary>
	public static readonly string SHORT_MIME_TYPE = "text/x-calvin-integer-16";

	/// <summary>
	/// MIME Type for a 16-bit unsigned integer.
	/// </summary>
	public static readonly string USHORT_MIME_TYPE = "text/x-calvin-unsigned-integer-16";

	/// <summary>
	/// MIME Type for a 32-bit signed integer.
	/// </summary>
	public static readonly string INT_MIME_TYPE = "text/x-calvin-integer-32";

	/// <summary>
	/// MIME Type for a 32-bit unsigned integer.
	/// </summary>
	public static readonly string UINT_MIME_TYPE = "text/x-calvin-unsigned-integer-32";

	/// <summary>
	/// MIME Type for a single-precision floating point value.
	/// </summary>
	public static readonly string FLOAT_MIME_TYPE = "text/x-calvin-float";

	/// <summary>
	/// MIME Type for a string.
	/// </summary>
	public static readonly string STRING_MIME_TYPE = "text/ascii";

	/// <summary>
	/// MIME Type for a wide string.
	/// </summary>
	public static readonly string WSTRING_MIME_TYPE = "text/plain";

	/// <summary>
	/// A mapping from MIME type to CalvinType.
	/// </summary>
	private static IDictionary<string, CalvinType> MIME_CALVIN_TYPES;

	static Calvin()
	{
	    // Every CalvinType except unrecognized values has an entry, so ToCalvinType and ToMIMEType
	    // are inverses for the nine known types.
	    MIME_CALVIN_TYPES = new Dictionary<string, CalvinType>();
	    MIME_CALVIN_TYPES[BYTE_MIME_TYPE] = CalvinType.Byte;
	    MIME_CALVIN_TYPES[UBYTE_MIME_TYPE] = CalvinType.UByte;
	    MIME_CALVIN_TYPES[SHORT_MIME_TYPE] = CalvinType.Short;
	    MIME_CALVIN_TYPES[USHORT_MIME_TYPE] = CalvinType.UShort;
	    MIME_CALVIN_TYPES[INT_MIME_TYPE] = CalvinType.Int;
	    MIME_CALVIN_TYPES[UINT_MIME_TYPE] = CalvinType.UInt;
	    MIME_CALVIN_TYPES[FLOAT_MIME_TYPE] = CalvinType.Float;
	    MIME_CALVIN_TYPES[STRING_MIME_TYPE] = CalvinType.String;
	    MIME_CALVIN_TYPES[WSTRING_MIME_TYPE] = CalvinType.WString;
	}

	/// <summary>
	/// Gets an 8-bit signed integer by parsing the byte array assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>An 8-bit signed integer.</returns>
	public static sbyte GetCalvinByte(this byte[] bytes)
	{
	    return bytes.GetCalvinByte(0);
	}

	/// <summary>
	/// Gets an 8-bit signed integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>An 8-bit signed integer.</returns>
	public static sbyte GetCalvinByte(this byte[] bytes, int index)
	{
	    return (sbyte)bytes[index];
	}

	/// <summary>
	/// Gets an 8-bit unsigned integer by parsing the byte array assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>An 8-bit unsigned integer.</returns>
	public static byte GetCalvinUByte(this byte[] bytes)
	{
	    return bytes.GetCalvinUByte(0);
	}

	/// <summary>
	/// Gets an 8-bit unsigned integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>An 8-bit unsigned integer.</returns>
	public static byte GetCalvinUByte(this byte[] bytes, int index)
	{
	    return bytes[index];
	}

	/// <summary>
	/// Gets a 16-bit signed integer by parsing the byte array assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A 16-bit signed integer.</returns>
	public static short GetCalvinShort(this byte[] bytes)
	{
	    return bytes.GetCalvinShort(0);
	}

	/// <summary>
	/// Gets a 16-bit signed integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A 16-bit signed integer.</returns>
	public static short GetCalvinShort(this byte[] bytes, int index)
	{
	    return bytes.GetCalvinShort(index, true);
	}

	/// <summary>
	/// Gets a 16-bit signed integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="maintainInput">True to preserve the order of the input parameter, False to reuse the input parameter without reordering.</param>
	/// <returns>A 16-bit signed integer.</returns>
	public static short GetCalvinShort(this byte[] bytes, int index, bool maintainInput)
	{
	    // This reverses the bytes in the caller's array in place. Until the finally block runs,
	    // the array holds the little-endian form of the value.
	    if (BitConverter.IsLittleEndian)
	    {
		Data.Reverse<byte>(bytes, index, 2);
	    }
	    // The finally block restores the input even if ToInt16 throws, for example when index + 2
	    // is past the end of the array.
	    try
	    {
		return BitConverter.ToInt16(bytes, index);
	    }
	    finally
	    {
		// When maintainInput is false, the caller's array is left with these 2 bytes reversed, so
		// reading the same position a second time gives a different value.
		if (maintainInput && BitConverter.IsLittleEndian)
		{
		    Data.Reverse<byte>(bytes, index, 2);
		}
	    }
	}

	/// <summary>
	/// Gets a 16-bit unsigned integer by parsing the byte array assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A 16-bit unsigned integer.</returns>
	public static ushort GetCalvinUShort(this byte[] bytes)
	{
	    return bytes.GetCalvinUShort(0);
	}

	/// <summary>
	/// Gets a 16-bit unsigned integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A 16-bit unsigned integer.</returns>
	public static ushort GetCalvinUShort(this byte[] bytes, int index)
	{
	    return bytes.GetCalvinUShort(index, true);
	}

	/// <summary>
	/// Gets a 16-bit unsigned integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="maintainInput">True to preserve the order of the input parameter, False to reuse the input parameter without reordering.</param>
	/// <returns>A 16-bit unsigned integer.</returns>
	public static ushort GetCalvinUShort(this byte[] bytes, int index, bool maintainInput)
	{
	    if (BitConverter.IsLittleEndian)
	    {
		Data.Reverse<byte>(bytes, index, 2);
	    }
	    try
	    {
		return BitConverter.ToUInt16(bytes, index);
	    }
	    finally
	    {
		if (maintainInput && BitConverter.IsLittleEndian)
		{
		    Data.Reverse<byte>(bytes, index, 2);
		}
	    }
	}

	/// <summary>
	/// Gets a 32-bit signed integer by parsing the byte array assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A 32-bit signed integer.</returns>
	public static int GetCalvinInt(this byte[] bytes)
	{
	    return bytes.GetCalvinInt(0);
	}

	/// <summary>
	/// Gets a 32-bit signed integer by parsing the byte array 
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A 32-bit signed integer.</returns>
	public static int GetCalvinInt(this byte[] bytes, int index)
	{
	    return bytes.GetCalvinInt(index, true);
	}

	/// <summary>
	/// Gets a 32-bit signed integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="maintainInput">True to preserve the order of the input parameter, False to reuse the input parameter without reordering.</param>
	/// <returns>A 32-bit signed integer.</returns>
	public static int GetCalvinInt(this byte[] bytes, int index, bool maintainInput)
	{
	    // This works in place on 4 bytes at index. With maintainInput false the array stays
	    // reversed, so a repeated read of the same bytes gives a different result.
	    if (BitConverter.IsLittleEndian)
	    {
		Data.Reverse<byte>(bytes, index, 4);
	    }
	    try
	    {
		return BitConverter.ToInt32(bytes, index);
	    }
	    finally
	    {
		if (maintainInput && BitConverter.IsLittleEndian)
		{
		    Data.Reverse<byte>(bytes, index, 4);
		}
	    }
	}

	/// <summary>
	/// Gets a 32-bit unsigned integer by parsing the byte array assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A 32-bit unsigned integer.</returns>
	public static uint GetCalvinUInt(this byte[] bytes)
	{
	    return bytes.GetCalvinUInt(0);
	}

	/// <summary>
	/// Gets a 32-bit unsigned integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A 32-bit unsigned integer.</returns>
	public static uint GetCalvinUInt(this byte[] bytes, int index)
	{
	    return bytes.GetCalvinUInt(index, true);
	}

	/// <summary>
	/// Gets a 32-bit unsigned integer by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="maintainInput">True to preserve the order of the input parameter, False to reuse the input parameter without reordering.</param>
	/// <returns>A 32-bit unsigned integer.</returns>
	public static uint GetCalvinUInt(this byte[] bytes, int index, bool maintainInput)
	{
	    if (BitConverter.IsLittleEndian)
	    {
		Data.Reverse<byte>(bytes, index, 4);
	    }
	    try
	    {
		return BitConverter.ToUInt32(bytes, index);
	    }
	    finally
	    {
		if (maintainInput && BitConverter.IsLittleEndian)
		{
		    Data.Reverse<byte>(bytes, index, 4);
		}
	    }
	}

	/// <summary>
	/// Gets an single-precision floating point number by parsing the byte array
	/// assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A single-precision floating point number.</returns>
	public static float GetCalvinFloat(this byte[] bytes)
	{
	    return bytes.GetCalvinFloat(0);
	}

	/// <summary>
	/// Gets an single-precision floating point number by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A single-precision floating point number.</returns>
	public static float GetCalvinFloat(this byte[] bytes, int index)
	{
	    return bytes.GetCalvinFloat(index, true);
	}

	/// <summary>
	/// Gets an single-precision floating point number by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="maintainInput">True to preserve the order of the input parameter, False to reuse the input parameter without reordering.</param>
	/// <returns>A single-precision floating point number.</returns>
	public static float GetCalvinFloat(this byte[] bytes, int index, bool maintainInput)
	{
	    if (BitConverter.IsLittleEndian)
	    {
		Data.Reverse<byte>(bytes, index, 4);
	    }
	    try
	    {
		return BitConverter.ToSingle(bytes, index);
	    }
	    finally
	    {
		if (maintainInput && BitConverter.IsLittleEndian)
		{
		    Data.Reverse<byte>(bytes, index, 4);
		}
	    }
	}

	/// <summary>
	/// Gets a String by parsing the byte array
	/// assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A string.</returns>
	public static string GetCalvinString(this byte[] bytes)
	{
	    return bytes.GetCalvinString(0);
	}

	/// <summary>
	/// Gets a string by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A string.</returns>
	public static string GetCalvinString(this byte[] bytes, int index)
	{
	    // The string is stored as a big-endian 4-byte byte count followed by that many ISO-8859-1
	    // bytes. For example, 00 00 00 02 41 42 reads as "AB".
	    int length = bytes.GetCalvinInt(index);
	    if (length < 0)
	    {
		throw new ArgumentException("Invalid string size: " + length);
	    }
	    // The length prefix takes 4 bytes, so the characters start at index + 4.
	    return bytes.GetCalvinStringContents(index + 4, length);
	}

	/// <summary>
	/// Gets a string from an array of bytes
	/// by assuming that the byte array only contains the contents of a string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A string.</returns>
	public static string GetCalvinStringContents(this byte[] bytes)
	{
	    return bytes.GetCalvinStringContents(0, bytes.Length);
	}

	/// <summary>
	/// Gets a string from an array of bytes
	/// by assuming that the byte array only contains the contents of a string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="count">The length of the String to parse.</param>
	/// <returns>A string.</returns>
	public static string GetCalvinStringContents(this byte[] bytes, int index, int count)
	{
	    // FromCString is applied to the decoded text, so the returned string can be shorter than
	    // count.
	    return STRING_ENCODING.GetString(bytes, index, count).FromCString();
	}

	/// <summary>
	/// Gets a wide string by parsing the byte array
	/// assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A wide string.</returns>
	public static string GetCalvinWString(this byte[] bytes)
	{
	    return bytes.GetCalvinWString(0);
	}

	/// <summary>
	/// Gets a wide string by parsing the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <returns>A wide string.</returns>
	public static string GetCalvinWString(this byte[] bytes, int index)
	{
	    // For wide strings the prefix counts characters, not bytes. Each UTF-16 character takes 2
	    // bytes, so a length of 3 covers 6 bytes.
	    int length = bytes.GetCalvinInt(index);
	    if (length < 0)
	    {
		throw new ArgumentException("Invalid string size: " + length);
	    }
	    // length * 2 can overflow int for a very large prefix read from a file.
	    return bytes.GetCalvinWStringContents(index + 4, length * 2);
	}

	/// <summary>
	/// Gets a wide string from an array of bytes
	/// by assuming that the byte array only contains the contents of a string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <returns>A wide string.</returns>
	public static string GetCalvinWStringContents(this byte[] bytes)
	{
	    return bytes.GetCalvinWStringContents(0, bytes.Length);
	}

	/// <summary>
	/// Gets a wide string from an array of bytes
	/// by assuming that the byte array only contains the contents of a string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="count">The length of the String to parse.</param>
	/// <returns>A wide string.</returns>
	public static string GetCalvinWStringContents(this byte[] bytes, int index, int count)
	{
	    return WSTRING_ENCODING.GetString(bytes, index, count).FromCString();
	}

	/// <summary>
	/// Sets an 8-bit unsigned integer by writing the value into the byte array assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">An 8-bit signed integer.</param>
	public static void SetCalvinByte(this byte[] bytes, sbyte value)
	{
	    bytes.SetCalvinByte(0, value);
	}

	/// <summary>
	/// Sets an 8-bit unsigned integer by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">An 8-bit signed integer.</param>
	public static void SetCalvinByte(this byte[] bytes, int index, sbyte value)
	{
	    bytes[index] = (byte)value;
	}

	/// <summary>
	/// Sets an 8-bit unsigned integer by writing the value into the byte array assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">An 8-bit unsigned integer.</param>
	public static void SetCalvinUByte(this byte[] bytes, byte value)
	{
	    bytes.SetCalvinUByte(0, value);
	}

	/// <summary>
	/// Sets an 8-bit unsigned integer by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">An 8-bit unsigned integer.</param>
	public static void SetCalvinUByte(this byte[] bytes, int index, byte value)
	{
	    bytes[index] = value;
	}

	/// <summary>
	/// Sets a 16-bit signed integer by writing the value into the byte array assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A 16-bit signed integer.</param>
	public static void SetCalvinShort(this byte[] bytes, short value)
	{
	    bytes.SetCalvinShort(0, value);
	}

	/// <summary>
	/// Sets a 16-bit signed integer by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A 16-bit signed integer.</param>
	public static void SetCalvinShort(this byte[] bytes, int index, short value)
	{
	    // GetBytes returns machine order, so on little-endian machines the bytes are reversed to
	    // write the value big-endian. For example, 0x0102 is written as 01 02.
	    byte[] result = BitConverter.GetBytes(value);
	    if (BitConverter.IsLittleEndian)
	    {
		Array.Reverse(result);
	    }
	    Array.Copy(result, 0, bytes, index, result.Length);
	}

	/// <summary>
	/// Sets a 16-bit unsigned integer by writing the value into the byte array assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A 16-bit unsigned integer.</param>
	public static void SetCalvinUShort(this byte[] bytes, ushort value)
	{
	    bytes.SetCalvinUShort(0, value);
	}

	/// <summary>
	/// Sets a 16-bit unsigned integer by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A 16-bit unsigned integer.</param>
	public static void SetCalvinUShort(this byte[] bytes, int index, ushort value)
	{
	    byte[] result = BitConverter.GetBytes(value);
	    if (BitConverter.IsLittleEndian)
	    {
		Array.Reverse(result);
	    }
	    Array.Copy(result, 0, bytes, index, result.Length);
	}

	/// <summary>
	/// Sets a 32-bit signed integer by writing the value into the byte array assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A 32-bit signed integer.</param>
	public static void SetCalvinInt(this byte[] bytes, int value)
	{
	    bytes.SetCalvinInt(0, value);
	}

	/// <summary>
	/// Sets a 32-bit signed integer by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A 32-bit signed integer.</param>
	public static void SetCalvinInt(this byte[] bytes, int index, int value)
	{
	    // For example, the value 1 is written as 00 00 00 01 at bytes[index] through bytes[index +
	    // 3].
	    byte[] result = BitConverter.GetBytes(value);
	    if (BitConverter.IsLittleEndian)
	    {
		Array.Reverse(result);
	    }
	    Array.Copy(result, 0, bytes, index, result.Length);
	}

	/// <summary>
	/// Sets a 32-bit unsigned integer by writing the value into the byte array assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A 32-bit unsigned integer.</param>
	public static void SetCalvinUInt(this byte[] bytes, uint value)
	{
	    bytes.SetCalvinUInt(0, value);
	}

	/// <summary>
	/// Sets a 32-bit unsigned integer by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A 32-bit unsigned integer.</param>
	public static void SetCalvinUInt(this byte[] bytes, int index, uint value)
	{
	    byte[] result = BitConverter.GetBytes(value);
	    if (BitConverter.IsLittleEndian)
	    {
		Array.Reverse(result);
	    }
	    Array.Copy(result, 0, bytes, index, result.Length);
	}

	/// <summary>
	/// Sets an single-precision floating point number by writing the value into the byte array
	/// assuming Big Endian Order (MSB first).
	/// The index is assumed to be 0.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">An single-precision floating point number.</param>
	public static void SetCalvinFloat(this byte[] bytes, float value)
	{
	    bytes.SetCalvinFloat(0, value);
	}

	/// <summary>
	/// Sets an single-precision floating point number by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">An single-precision floating point number.</param>
	public static void SetCalvinFloat(this byte[] bytes, int index, float value)
	{
	    byte[] result = BitConverter.GetBytes(value);
	    if (BitConverter.IsLittleEndian)
	    {
		Array.Reverse(result);
	    }
	    Array.Copy(result, 0, bytes, index, result.Length);
	}

	/// <summary>
	/// Sets a String by writing the value into the byte array
	/// assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A string.</param>
	public static void SetCalvinString(this byte[] bytes, string value)
	{
	    bytes.SetCalvinString(0, value);
	}

	/// <summary>
	/// Sets a string by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A string.</param>
	public static void SetCalvinString(this byte[] bytes, int index, string value)
	{
	    // The prefix is value.Length in chars, which matches the byte count only because
	    // ISO-8859-1 uses one byte per char. The array needs at least index + 4 + value.Length
	    // bytes.
	    bytes.SetCalvinInt(index, value.Length);
	    bytes.SetCalvinStringContents(index + 4, value);
	}

	/// <summary>
	/// Sets a string into an array of bytes
	/// by assuming that the byte array only contains the contents of a string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A string.</param>
	public static void SetCalvinStringContents(this byte[] bytes, string value)
	{
	    bytes.SetCalvinStringContents(0, value);
	}

	/// <summary>
	/// Sets a string into an array of bytes
	/// by assuming that the byte array only contains the contents of a string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A string.</param>
	public static void SetCalvinStringContents(this byte[] bytes, int index, string value)
	{
	    // Characters outside ISO-8859-1 are written as the encoding's fallback character, so
	    // reading them back does not give the original text.
	    STRING_ENCODING.GetBytes(value, 0, value.Length, bytes, index);
	}

	/// <summary>
	/// Sets a wide string by writing the value into the byte array
	/// assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A wide string.</param>
	public static void SetCalvinWString(this byte[] bytes, string value)
	{
	    bytes.SetCalvinWString(0, value);
	}

	/// <summary>
	/// Sets a wide string by writing the value into the byte array
	/// at the given index assuming Big Endian Order (MSB first).
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A wide string.</param>
	public static void SetCalvinWString(this byte[] bytes, int index, string value)
	{
	    // The prefix counts UTF-16 chars, and the contents take value.Length * 2 bytes after it,
	    // so the array needs index + 4 + 2 * value.Length bytes.
	    bytes.SetCalvinInt(index, value.Length);
	    bytes.SetCalvinWStringContents(index + 4, value);
	}

	/// <summary>
	/// Sets a wide string into an array of bytes
	/// by assuming that the byte array only contains the contents of a wide string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="value">A wide string.</param>
	public static void SetCalvinWStringContents(this byte[] bytes, string value)
	{
	    bytes.SetCalvinWStringContents(0, value);
	}

	/// <summary>
	/// Sets a wide string into an array of bytes
	/// by assuming that the byte array only contains the contents of a wide string
	/// without the length Int that normally precedes it.
	/// </summary>
	/// <param name="bytes">An array of bytes.</param>
	/// <param name="index">The index at which to parse.</param>
	/// <param name="value">A wide string.</param>
	public static void SetCalvinWStringContents(this byte[] bytes, int index, string value)
	{
	    WSTRING_ENCODING.GetBytes(value, 0, value.Length, bytes, index);
	}

	/// <summary>
	/// Parses a MIME-Type into a CalvinType enumeration constant
	/// or throws a System.ArgumentException if the MIME type is not recognized.
	/// </summary>
	/// <param name="mimeType">A MIME-Type.</param>
	/// <exception cref="System.ArgumentException">If the MIME type is not recognized.</exception>
	/// <returns>A Calvin Type constant corresponding to the given MIME-Type.</returns>
	public static CalvinType ToCalvinType(this string mimeType)
	{
	    try
	    {
		// The lookup is an exact, case-sensitive key match, and a null mimeType throws
		// ArgumentNullException instead of the ArgumentException below.
		return MIME_CALVIN_TYPES[mimeType];
	    }
	    catch (KeyNotFoundException e)
	    {
		// The KeyNotFoundException is wrapped so callers see one exception type for unknown MIME
		// types, with the original kept as the inner exception.
		throw new ArgumentException("Unrecognized MIME type: " + mimeType, e);
	    }
	}

	/// <summary>
	/// Returns the Type instance corresponding to the given Calvin Type
	/// or throws a System.NotImplementedException if the Calvin Type is not recognized.
	/// </summary>
	/// <param name="calvinType">A Calvin Type.</param>
	/// <exception cref="System.NotImplementedException">If the Calvin Type is not recognized.</exception>
	/// <returns>A Type instance corresponding to the Calvin Type.</returns>
	public static Type ToType(this CalvinType calvinType)
	{
	    switch (calvinType)
	    {
		case CalvinType.Byte: return typeof(sbyte);
		case CalvinType.UByte: return typeof(byte);
		case CalvinType.Short: return typeof(short);
		case CalvinType.UShort: return typeof(ushort);
		case CalvinType.Int: return typeof(int);
		case CalvinType.UInt: return typeof(uint);
		case CalvinType.Float: return typeof(float);
		case CalvinType.String: return typeof(String);
		case CalvinType.WString: return typeof(String);
		default: throw new NotImplementedException("Unrecognized Calvin type: " + calvinType);
	    }
	}

	/// <summary>
	/// Returns the MIME-Type corresponding to the given Calvin Type
	/// or throws a System.NotImplementedException if the Calvin Type is not recognized.
	/// </summary>
	/// <param name="calvinType">A Calvin Type.</param>
	/// <exception cref="System.NotImplementedException">If the Calvin Type is not recognized.</exception>
	/// <returns>A MIME-Type corresponding to the given Calvin Type.</returns>
	public static string ToMIMEType(this CalvinType calvinType)
	{
	    switch (calvinType)
	    {
		case CalvinType.Byte: return BYTE_MIME_TYPE;
		case CalvinType.UByte: return UBYTE_MIME_TYPE;
		case CalvinType.Short: return SHORT_MIME_TYPE;
		case CalvinType.UShort: return USHORT_MIME_TYPE;
		case CalvinType.Int: return INT_MIME_TYPE;
		case CalvinType.UInt: return UINT_MIME_TYPE;
		case CalvinType.Float: return FLOAT_MIME_TYPE;
		case CalvinType.String: return STRING_MIME_TYPE;
		case CalvinType.WString: return WSTRING_MIME_TYPE;
		default: throw new NotImplementedException("Unrecognized Calvin type: " + calvinType);
	    }
	}

	/// <summary>
	/// Returns the size in bytes of the given Calvin Type
	/// or throws a System.NotImplementedException if the Calvin Type is not recognized.
	/// </summary>
	/// <param name="calvinType">A Calvin Type.</param>
	/// <exception cref="System.NotImplementedException">If the Calvin Type is not recognized.</exception>
	/// <returns>The size in bytes of the given Calvin Type.</returns>
	public static int GetCalvinSize(this CalvinType calvinType)
	{
	    switch (calvinType)
	    {
		case CalvinType.Byte:
		case CalvinType.UByte:
		    return 1;
		case CalvinType.Short:
		case CalvinType.UShort:
		    return 2;
		case CalvinType.Int:
		case CalvinType.UInt:
		    return 4;
		case CalvinType.Float:
		    return 4;
		case CalvinType.String:
		case CalvinType.WString:
		    // Strings have no fixed size because their length comes from their 4-byte prefix, so 0
		    // here means variable length, not empty.
		    return 0;
		default: throw new NotImplementedException("Unrecognized Calvin type: " + calvinType);
	    }
	}

	/// <summary>
	/// Gets the array of values corresponding to the given column
	/// from the given dictionary mapping columns to value arrays.
	/// Does not enforce that the column and the key have the
	/// same name and the key and values array have the same length.
	/// </summary>
	/// <param name="columnValuesDictionary">A mapping of Columns to unwrapped value arrays.</param>
	/// <param name="column">A Column.</param>
	/// <typeparam name="T">The type of the value stored in the column.</typeparam>
	/// <returns>An unwrapped array of values corresponding to the column.</returns>
	public static T[] GetColumnValues<T>(this IDictionary<IColumn, Array> columnValuesDictionary, Column<T> column)
	{
	    // The cast throws InvalidCastException if the stored array is not T[], and the lookup
	    // throws KeyNotFoundException if the column is missing.
	    return (T[])columnValuesDictionary[column];
	}
    }

    /// <summary>
    /// An object representation of Calvin Data.
    /// </summary>
    public class CalvinData
    {
	/// <summary>
	/// The collection of data header levels contained in this CalvinData.
	/// </summary>
	public DataHeaderLevelAccessor DataHeaderLevels { get; private set; }

	/// <summary>
	/// The outermost data header.
	/// </summary>
	public DataHeader DataHeader { get; private set; }

	/// <summary>
	/// The collection of data groups contained in this CalvinData.
	/// </summary>
	public DataGroupAccessor DataGroups { get; private set; }

	/// <summary>
	/// Creates an empty CalvinData with the given data type identifier
	/// and current values for the file identifier, creation date time, and locale.
	/// The created CalvinData will not contain any DataHeaderLevels or DataGroups.
	/// </summary>
	/// <param name="dataTypeIdentifier">A data type identifier.</param>
	public CalvinData(string dataTypeIdentifier)
	    : this(new DataHeader(dataTypeIdentifier), new DataGroup[0])
	{
	}

	/// <summary>
	/// Creates an empty CalvinData with the given data type identifier,
	/// file identifier, creation date time, and locale.
	/// The created CalvinData will not contain any DataHeaderLevels or DataGroups.
	/// </summary>
	/// <param name="dataTypeIdentifier">A data type identifier.</param>
	/// <param name="fileIdentifier">A file identifier.</param>
	/// <param name="creationDateTime">A creation date/time string.</param>
	/// <param name="locale">A locale.</param>
	public CalvinData(string dataTypeIdentifier, string fileIdentifier, string creationDateTime, string locale)
	    : this(new DataHeader(dataTypeIdentifier, fileIdentifier, creationDateTime, locale), new DataGroup[0])
	{
	}

	/// <summary>
	/// Creates a CalvinData with the given DataHeader and DataGroups.
	/// </summary>
	/// <param name="dataHeader">The outermost DataHeader.</param>
	/// <param name="dataGroups">The outermost DataGroups.</param>
	public CalvinData(DataHeader dataHeader, IEnumerable<DataGroup> dataGroups)
	{
	    if (dataHeader == null)
	    {
		// The message string is passed as the paramName argument of ArgumentNullException.
		throw new ArgumentNullException("Data header cannot be null.");
	    }
	    this.DataHeader = dataHeader;

	    // The accessor holds a reference to this instance, so a DataHeader set here is the one it
	    // reads from.
	    DataHeaderLevels = new DataHeaderLevelAccessor(this);
	    // The groups are copied into a new list, so later changes to the passed-in sequence do not
	    // affect this instance.
	    DataGroups = new DataGroupAccessor(dataGroups);
	}

	/// <summary>
	/// A collection of data header levels 
	/// that enables easy access based upon index or
	/// data type identifier.
	/// </summary>
	public class DataHeaderLevelAccessor
	{
	    /// <summary>
	    /// The CalvinData containing the data header levels accessed.
	    /// </summary>
	    private readonly CalvinData data;

	    /// <summary>
	    /// Constructs a new DataHeaderLevel colleciton given the CalvinData
	    /// that contains it.
	    /// </summary>
	    /// <param name="data">The CalvinData containing the data header levels accessed.</param>
	    public DataHeaderLevelAccessor(CalvinData data)
	    {
		if (data == null)
		{
		    throw new ArgumentNullException("Data cannot be null.");
		}
		this.data = data;
	    }

	    /// <summary>
	    /// Gets the data header at the given index where the DataHeader with index 0
	    /// is the outermost DataHeader and the DataHeader with index Size is the
	    /// innermost DataHeader.
	    /// </summary>
	    /// <param name="index">The index of the DataHeader.</param>
	    public DataHeader this[int index]
	    {
		// The index is passed through to the header's own level collection, so range checks and
		// lookup behavior come from there.
		get { return data.DataHeader.DataHeaderLevels[index]; }
	    }

	    /// <summary>
	    /// Gets the data header with the given data type identifier, if such
	    /// as data header exists in the CalvinData.
	    /// </summary>
	    /// <param name="dataTypeIdentifier">The data type identifier to get.</param>
	    public DataHeader this[string dataTypeIdentifier]
	    {
		get { return data.DataHeader.DataHeaderLevels[dataTypeIdentifier]; }
	    }
	}

	/// <summary>
	/// A collection of data groups
	/// that enables easy access based upon data group name.
	/// </summary>
	public class DataGroupAccessor : List<DataGroup>
	{
	    /// <summary>
	    /// Constructs a new DataGroupAccessor given the DataGroups that
	    /// compose it.
	    /// </summary>
	    /// <param name="dataGroups">The DataGroups that compose the new DataGroupAccessor.</param>
	    public DataGroupAccessor(IEnumerable<DataGroup> dataGroups)
		: base(dataGroups)
	    {
	    }

	    /// <summary>
	    /// Gets the data group having the given name
	    /// or throws a KeyNotFoundException if no such
	    /// data group can be found.
	    /// </summary>
	    /// <param name="dataGroupName">The name of a DataGroup.</param>
	    /// <exception cref="KeyNotFoundException">If no such data group can be found.</exception>
	    public DataGroup this[string dataGroupName]
	    {
		get
		{
		    DataGroup result;
		    if (!TryGet(dataGroupName, out result))
		    {
			throw new KeyNotFoundException("No data group found with name: " + dataGroupName);
		    }
		    return result;
		}
	    }

	    /// <summary>
	    /// Tries to get the data group having the given name.
	    /// 
	    /// More verbose/reliable than the array operator.
	    /// </summary>
	    /// <param name="dataGroupName">The name of a DataGroup.</param>
	    /// <param name="dataGroup">The DataGroup if one is found having the given name; Null if one is not found.</param>
	    /// <returns>True if a data group having the given name is found; False otherwise.</returns>
	    public bool TryGet(string dataGroupName, out DataGroup dataGroup)
	    {
		if (dataGroupName == null)
		{
		    throw new ArgumentNullException("Data group name cannot be null.");
		}
		// This is a linear search by exact, case-sensitive name, and the first match wins when
		// names repeat.
		foreach (DataGroup dg in this)
		{
		    if (dg.Name == dataGroupName)
		    {
			dataGroup = dg;
			return true;
		    }
		}
		dataGroup = null;
		return false;
	    }

	    /// <summary>
	    /// Removes the first instance of a data group having the given name
	    /// from this collection and returns True; otherwise, returns False.
	    /// </summary>
	    /// <param name="dataGroupName">The name of a data group.</param>
	    /// <returns>True if a matching data group is found and removed; False otherwise.</returns>
	    public bool Remove(string dataGroupName)
	    {
		if (dataGroupName == null)
		{
		    throw new ArgumentNullException("Data group name cannot be null.");
		}
		// Returning from inside the loop straight after base.Remove means the enumerator is never
		// advanced after the list changes, so no InvalidOperationException is thrown.
		foreach (DataGroup dg in this)
		{
		    if (dg.Name == dataGroupName)
		    {
			// Only the first group with a matching name is removed. Later groups with the same
			// name stay in the list.
			return base.Remove(dg);
		    }
		}
		return false;
	    }
	}
    }

    /// <summary>
    /// Provides static methods for all generic implementations 
    /// of IColumn. They are labeled as a "fast read" method
    /// because they do NOT maintain the input parameters.
    /// </summary>
    public static class CalvinFastReadColumn
    {
	/// <summary>
	/// Creates an instance of IColumn with the given name and Calvin type.
	/// </summary>
	/// <param name="name">The name of the column.</param>
	/// <param name="type">The Calvin type of the column.</param>
	/// <param name="size">The size of the column.</param>
	/// <returns>An instance of IColumn with the given name and Calvin type.</returns>
	public static IColumn GetFastReadColumn(string name, CalvinType type, int size)
	{
	    // Only String and WString return readers that are not the "fast" kind, and those
	    // constructors take no CalvinType.
	    switch (type)
	    {
		case CalvinType.Byte:
		    return new FastSByteColumn(name, type, size);
		case CalvinType.UByte:
		    return new FastByteColumn(name, type, size);
		case CalvinType.WString:
		    return new WStringColumn(name, size);
		case CalvinType.String:
		    return new StringColumn(name, size);
		case CalvinType.Float:
		    return new FastFloatColumn(name, type, size);
		case CalvinType.Int:
		    return new FastIntColumn(name, type, size);
		case CalvinType.UInt:
		    return new FastUIntColumn(name, type, size);
		case CalvinType.Short:
		    return new FastShortColumn(name, type, size);
		case CalvinType.UShort:
		    return new FastUShortColumn(name, type, size);
		default:
		    throw new NotImplementedException("Unrecognized column Calvin type: " + type);
	    }
	}

	/// <summary>
	/// Parses the first byte out of the byte array at the given offset
	/// and returns it as an unsigned integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>An unsigned 8-bit integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static byte BytesToByte(byte[] bytes, int offset)
	{
	    return bytes[offset];
	}

	/// <summary>
	/// Parses the first byte out of the byte array at the given offset
	/// and returns it as a signed integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A signed 8-bit integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static sbyte BytesToSByte(byte[] bytes, int offset)
	{
	    return (sbyte)bytes[offset];
	}

	/// <summary>
	/// Parses the first eight bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 64-bit double.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A double-precision float.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static double BytesToDouble(byte[] bytes, int offset)
	{
	    long value = BytesToInt64(bytes, offset);
	    // This reinterprets the 64 bits as an IEEE double with no numeric conversion.
	    return *((double*)&value);
	}

	/// <summary>
	/// Parses the first four bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a single-precision float.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A single-precision float.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static float BytesToFloat(byte[] bytes, int offset)
	{
	    int value = BytesToInt32(bytes, offset);
	    // This reinterprets the 32 bits as an IEEE float. A plain cast would convert the number
	    // instead of keeping its bits.
	    return *(float*)&value;
	}

	/// <summary>
	/// Parses the first eight bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 64-bit signed integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A 64-bit signed integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static long BytesToInt64(byte[] bytes, int offset)
	{
	    // The fixed statement checks the start index only. The caller must make sure offset + 8
	    // does not run past the end of the array, because the pointer reads below are not
	    // bounds-checked.
	    fixed (byte* ptr = &bytes[offset])
	    {
		// This is an aligned fast path that tests only the offset within the array, not the real
		// memory address. It returns the bytes in machine order, the same result as the byte path
		// below.
		if (offset % 8 == 0)
		{
		    // return 8-byte word
		    return *((long*)ptr);
		}

		// 64-bit value path when alignment not met

		if (BitConverter.IsLittleEndian)
		{
		    // On a little-endian machine the bytes are assembled least significant first. For
		    // example, 01 00 00 00 00 00 00 00 gives 1.
		    int lo = ptr[0] | ptr[1] << 8 | ptr[2] << 16 | ptr[3] << 24;
		    int hi = ptr[4] | ptr[5] << 8 | ptr[6] << 16 | ptr[7] << 24;
		    // The (uint) cast keeps the sign bit of lo from spreading into the high 32 bits when
		    // the two halves are combined.
		    return (uint)lo | ((long)hi) << 32;
		}
		else
		{
		    int hi = ptr[0] << 24 | ptr[1] << 16 | ptr[2] << 8 | ptr[3];
		    int lo = ptr[4] << 24 | ptr[5] << 16 | ptr[6] << 8 | ptr[7];
		    return (uint)lo | ((long)hi) << 32;
		}
	    }
	}

	/// <summary>
	/// Parses the first four bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 32-bit signed integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A 32-bit signed integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static int BytesToInt32(byte[] bytes, int offset)
	{
	    // The caller must make sure offset + 4 is within the array. Only bytes[offset] is
	    // bounds-checked by fixed.
	    fixed (byte* ptr = &bytes[offset])
	    {
		// The fast path and the byte path both return the value in machine byte order, so the
		// value read does not depend on alignment.
		if (offset % 4 == 0)
		{
		    // return 4-byte word
		    return *((int*)ptr);
		}

		// byte path
		if (BitConverter.IsLittleEndian)
		{
		    return *ptr | ptr[1] << 8 | ptr[2] << 16 | ptr[3] << 24;
		}
		else
		{
		    return *ptr << 24 | ptr[1] << 16 | ptr[2] << 8 | ptr[3];
		}
	    }
	}

	/// <summary>
	/// Parses the first two bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 16-bit signed integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A 16-bit signed integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static short BytesToInt16(byte[] bytes, int offset)
	{
	    // The caller must make sure offset + 2 is within the array.
	    fixed (byte* ptr = &bytes[offset])
	    {
		if (offset % 2 == 0)
		{
		    // return 2-byte word
		    return *((short*)ptr);
		}

		// byte path
		if (BitConverter.IsLittleEndian)
		{
		    return (short)(*ptr | ptr[1] << 8);
		}
		else
		{
		    return (short)(*ptr << 8 | ptr[1]);
		}
	    }
	}

	/// <summary>
	/// Parses the first eight bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 64-bit unsigned integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A 64-bit unsigned integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong BytesToUInt64(byte[] bytes, int offset)
	{
	    return (ulong)BytesToInt64(bytes, offset);
	}

	/// <summary>
	/// Parses the first four bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 32-bit unsigned integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A 32-bit unsigned integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint BytesToUInt32(byte[] bytes, int offset)
	{
	    return (uint)BytesToInt32(bytes, offset);
	}

	/// <summary>
	/// Parses the first two bytes out of the byte array at the given offset
	/// in the machine's byte order and returns as a 16-bit unsigned integer.
	/// </summary>
	/// <param name="bytes">The byte array to parse.</param>
	/// <param name="offset">The offset at which to parse.</param>
	/// <returns>A 16-bit unsigned integer.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort BytesToUInt16(byte[] bytes, int offset)
	{
	    return (ushort)BytesToInt16(bytes, offset);
	}

	/// <summary>
	/// Same as BytesToDouble(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static double BytesToDouble_BigEndian(byte[] bytes, int offset)
	{
	    long value = BytesToInt64_BigEndian(bytes, offset);
	    return *((double*)&value);
	}

	/// <summary>
	/// Same as BytesToFloat(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static float BytesToFloat_BigEndian(byte[] bytes, int offset)
	{
	    // The bit pattern is read big-endian and then reinterpreted. For example, 3F 80 00 00
	    // gives 1.0f.
	    int value = BytesToInt32_BigEndian(bytes, offset);
	    return *(float*)&value;
	}

	/// <summary>
	/// Same as BytesToInt64(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static long BytesToInt64_BigEndian(byte[] bytes, int offset)
	{
	    fixed (byte* ptr = &bytes[offset])
	    {
		// The bytes are always read most significant first, whatever the machine order is. For
		// example, 00 00 00 01 00 00 00 02 gives hi = 1 and lo = 2, which is 0x0000000100000002.
		int hi = ptr[0] << 24 | ptr[1] << 16 | ptr[2] << 8 | ptr[3];
		int lo = ptr[4] << 24 | ptr[5] << 16 | ptr[6] << 8 | ptr[7];
		// The (uint) cast on lo stops sign extension when bit 31 of the low half is set.
		return (uint)lo | ((long)hi) << 32;
	    }
	}

	/// <summary>
	/// Same as BytesToInt32(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static int BytesToInt32_BigEndian(byte[] bytes, int offset)
	{
	    fixed (byte* ptr = &bytes[offset])
	    {
		// Assembling the value with shifts makes the result independent of machine order. For
		// example, 00 00 01 00 gives 256.
		return (*ptr << 24 | ptr[1] << 16 | ptr[2] << 8 | ptr[3]);
	    }
	}

	/// <summary>
	/// Same as BytesToInt16(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public unsafe static short BytesToInt16_BigEndian(byte[] bytes, int offset)
	{
	    fixed (byte* ptr = &bytes[offset])
	    {
		// For example, the bytes FF FE give (short)0xFFFE, which is -2.
		return (short)(*ptr << 8 | ptr[1]);
	    }
	}

	/// <summary>
	/// Same as BytesToUInt64(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ulong BytesToUInt64_BigEndian(byte[] bytes, int offset)
	{
	    return (ulong)BytesToInt64_BigEndian(bytes, offset);
	}

	/// <summary>
	/// Same as BytesToUInt32(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static uint BytesToUInt32_BigEndian(byte[] bytes, int offset)
	{
	    return (uint)BytesToInt32_BigEndian(bytes, offset);
	}

	/// <summary>
	/// Same as BytesToUInt16(byte[], int) but assumes that the byte array
	/// is arranged in Big Endian Order (MSB first).
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ushort BytesToUInt16_BigEndian(byte[] bytes, int offset)
	{
	    return (ushort)BytesToInt16_BigEndian(bytes, offset);
	}

	private class FastSByteColumn : Column<sbyte>
	{
	    public FastSByteColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }

	    public override sbyte GetValue(byte[] bytes, int index)
	    {
		// A single byte has no byte order, so the value is read directly with no conversion.
		return (sbyte)bytes[index];
	    }

	    public override void SetValue(byte[] bytes, int index, sbyte value)
	    {
		bytes[index] = (byte)value;
	    }
	}

	private class FastByteColumn : Column<byte>
	{
	    public FastByteColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }
	    public override byte GetValue(byte[] bytes, int index)
	    {
		return bytes[index];
	    }

	    public override void SetValue(byte[] bytes, int index, byte value)
	    {
		bytes[index] = value;
	    }
	}

	private class FastFloatColumn : Column<float>
	{
	    public FastFloatColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }

	    public override float GetValue(byte[] bytes, int index)
	    {
		// This reads big-endian without changing the array. The setter still goes through the
		// Calvin extension methods.
		return CalvinFastReadColumn.BytesToFloat_BigEndian(bytes, index);
	    }

	    public override void SetValue(byte[] bytes, int index, float value)
	    {
		bytes.SetCalvinFloat(index, value);
	    }
	}

	private class FastIntColumn : Column<int>
	{
	    public FastIntColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }
	    public override int GetValue(byte[] bytes, int index)
	    {
		return CalvinFastReadColumn.BytesToInt32_BigEndian(bytes, index);
	    }

	    public override void SetValue(byte[] bytes, int index, int value)
	    {
		bytes.SetCalvinInt(index, value);
	    }
	}

	private class FastUIntColumn : Column<uint>
	{
	    public FastUIntColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }

	    public override uint GetValue(byte[] bytes, int index)
	    {
		return CalvinFastReadColumn.BytesToUInt32_BigEndian(bytes, index);
	    }

	    public override void SetValue(byte[] bytes, int index, uint value)
	    {
		bytes.SetCalvinUInt(index, value);
	    }
	}

	private class FastShortColumn : Column<short>
	{
	    public FastShortColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }

	    public override short GetValue(byte[] bytes, int index)
	    {
		return CalvinFastReadColumn.BytesToInt16_BigEndian(bytes, index);
	    }

	    public override void SetValue(byte[] bytes, int index, short value)
	    {
		bytes.SetCalvinShort(index, value);
	    }
	}

	private class FastUShortColumn : Column<ushort>
	{
	    public FastUShortColumn(string name, CalvinType type, int size)
		: base(name, type, size)
	    {
	    }
	    public override ushort GetValue(byte[] bytes, int index)
	    {
		return CalvinFastReadColumn.BytesToUInt16_BigEndian(bytes, index);
	    }

	    public override void SetValue(byte[] bytes, int index, ushort value)
	    {
		bytes.SetCalvinUShort(index, value);
	    }
	}
    }

    /// <summary>
    /// Provides static methods for manipulating Calvin Files.
    /// </summary>
    public static class CalvinFile
    {
        /// <summary>
	/// Compacts a Calvin File by copying it to a temporary file from System.IO.Path.GetTempFileName()
	/// and then writing its data header and data groups back out to the original file.
        /// </summary>
        /// <param name="filename">The path of the Calvin File to compact.</param>
        public static void Compact(string filename)
        {
            // The original file is truncated by FileMode.Create below, so every read must come
            // from this copy; the copy is taken first so the source bytes survive the rewrite.
            string tempFilename = Path.GetTempFileName();

            // Overwrite is true because GetTempFileName has already created an empty file at this
            // path, and the copy would fail without it.
            File.Copy(filename, tempFilename, true);

            using (FileStream tempFile = new FileStream(tempFilename, FileMode.Open, FileAccess.Read))
            {

                // FileMode.Create truncates the original file before anything is read from it, so
                // from here on the temporary copy is the only full source of the data.
                using (FileStream file2 = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {

                    // This sets a static flag, so it affects every CalvinProcessor in the process,
                    // not only the ones used here.
                    CalvinProcessor.IsBufferPooled = true;

                    CalvinData cd;
                    // The processor reads from the temporary copy, and its DataHeader is reused
                    // unchanged as the header of the rewritten file.
                    CalvinProcessor processor = CalvinProcessor.OpenCalvinData(tempFile, out cd);
                    CalvinProcessor newProcessor = CalvinProcessor.CreateCalvinData(file2, cd.DataHeader);

                    // Only the data groups the processor copies reach the new file, so any bytes
                    // in the old file outside the header and those groups are dropped.
                    processor.CopyDataGroups(newProcessor);
                }
            }

            // This runs only if everything above succeeded. If an exception is thrown, the
            // temporary copy stays on disk and still holds the data that was in the original file.
            File.Delete(tempFilename);
        }
    }
}
