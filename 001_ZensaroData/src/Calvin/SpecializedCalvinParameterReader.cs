using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections.Generic;

namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This class reads parameters and the file identifier from a stream
   /// containing a calvin formatted file.
   /// </summary>
   public static class SpecializedCalvinParameterReader
   {
      /// <summary>
      /// This method finds and return the value of a specified CalvinParameter.
      ///
      /// NOTE: It assumes that the parameter with the specified name was the last
      /// one accessed even if the stream position has changed since it was returned. If that parameter name does not match
      /// the name of the parameter at the current position it does a new search for the first
      /// parameter with that name starting at the beginning of the stream.
      /// </summary>
      /// <param name="stream">The stream containing the calvin formatted file.</param>
      /// <param name="parameterName"></param>
      /// <param name="parameter">The value of the parameter</param>
      /// <returns></returns>
      public static bool FindParameter(Stream stream, string parameterName, out IParameter parameter)
      {
         // Any exception from parsing, including a truncated or malformed header, clears the cache
         // and reports "not found" rather than propagating.
         try
         {
            // The cache is a single static slot shared by all streams, so a cached hit is only
            // trusted after re-reading the bytes at the stored position.
            if (_cachedParameter == null || _cachedParameter.Parameter.Name != parameterName)
            {
               _cachedParameter = null;
               if (stream.Position != 0L)
               {
                  // A full search always starts over from the magic signature at offset zero,
                  // because the parser walks the header sequentially.
                  stream.Position = 0L;
               }
               CachedParameter cachedParameter;
               if (FindParameter_NonCached(stream, parameterName, out cachedParameter))
               {
                  _cachedParameter = cachedParameter;
                  parameter = _cachedParameter.Parameter;
                  return true;
               }
               else
               {
                  parameter = null;
                  return false;
               }
            }
            else // there was a cached parameter
            {
               // seek on next parameter to compare with the cached parameter
               stream.Seek(_cachedParameter.Position, SeekOrigin.Begin);
               // The cached position points at the parameter's name size field; the comparison
               // re-reads name, type and value so a changed value is picked up.
               if (CompareNextParameterWithCachedParameter(stream, out parameter, _cachedParameter))
               {
                  return true;
               }
               else
               {
                  // The recursive call starts with an empty cache, so it takes the full-search
                  // branch and recurses at most once.
                  _cachedParameter = null;
                  return FindParameter(stream, parameterName, out parameter);
               }
            }
         }
         catch (Exception)
         {
            _cachedParameter = null;
            parameter = null;
            return false;
         }
      }

      /// <summary>
      /// Reads the file identifier string that follows the signature, the 8 byte header and the
      /// first header string. The stream is rewound first, so the caller's position is lost.
      /// </summary>
      public static bool GetFileIdentifier(Stream stream, out string fileIdentifier)
      {
         try
         {
            if (stream.Position != 0L)
            {
               stream.Position = 0L;
            }

            // read the 2 byte magic signature
            if (ReadUByte_Static(stream) != ';')
            {
               fileIdentifier = null;
               return false;
            }
            if (ReadUByte_Static(stream) != 1)
            {
               fileIdentifier = null;
               return false;
            }
            // read the 8 byte header
            ReadInt_Static(stream);  // header size
            // Both header words are read only to advance the stream; their values are not checked.
            ReadUInt_Static(stream);  // offset to layout header

            // read magicNumber/headerString here
            ReadString_Static(stream);

            // read the fileIdentifier
            fileIdentifier = ReadString_Static(stream);
            return true;
         }
         catch (Exception)
         {
            fileIdentifier = null;
            return false;
         }
      }

      /// <summary>
      /// This class contains a CalvinParameter and data about where that
      /// parameter was found in a stream so future searches for the
      /// parameter are faster.
      ///
      /// Future searches look for the expected position of the parameter
      /// in the stream. If the name matches it quickly returns the 
      /// parameter value. If not it starts a new search at the beginning
      /// of the stream.
      ///
      /// The speed comes from the assumption that the calling application
      /// is going to make repeated calls to look at a specific parameter.
      /// </summary>
      private class CachedParameter
      {
         public readonly IParameter
            Parameter;
         public readonly long Position;
         public readonly int NameSize;
         public CachedParameter(IParameter parameter, int nameSize, long position)
         {
            Parameter = parameter;
            NameSize = nameSize;
            Position = position;
         }
      }

      /// <summary>
      /// The last parameter found, used to access the expected
      /// parameter position and test whether the next
      /// parameter has the specified name and parameter.
      /// 
      /// If not we will restart the hunt for the parameter.
      /// 
      /// The design assumes that the duplicate calls will
      /// be made to access the same parameter many times
      /// in a row.
      /// </summary>
      private static CachedParameter _cachedParameter;

      private static byte ReadUByte_Static(Stream stream)
      {
         // All primitive reads share one static 4 byte buffer, so these helpers are not safe to
         // call from several threads at once.
         Data.ReadAll(stream, _primitiveValueBuffer_Static, 0, 1);
         return Calvin.GetCalvinUByte(_primitiveValueBuffer_Static);
      }
      private static int ReadInt_Static(Stream stream)
      {
         Data.ReadAll(stream, _primitiveValueBuffer_Static, 0, 4);
         return Calvin.GetCalvinInt(_primitiveValueBuffer_Static, 0, false);
      }
      private static UInt32 ReadUInt_Static(Stream stream)
      {
         Data.ReadAll(stream, _primitiveValueBuffer_Static, 0, 4);
         return Calvin.GetCalvinUInt(_primitiveValueBuffer_Static, 0, false);
      }

      /// <summary>
      /// Only seekable streams can be checked; a non-seekable stream relies on the read itself
      /// failing on short data.
      /// </summary>
      private static void CheckRemainingLength(Stream stream, long byteCount)
      {
         // Rejects sizes larger than the bytes left, so a corrupt length fails before a large
         // array is allocated.
         if (stream.CanSeek && byteCount > stream.Length - stream.Position)
         {
            throw new InvalidDataException("Size " + byteCount + " exceeds the remaining stream length.");
         }
      }

      private static string ReadString_Static(Stream stream)
      {
         int sizeInBytes = ReadInt_Static(stream);
         if (sizeInBytes < 0)
         {
            throw new InvalidDataException("Invalid string size: " + sizeInBytes);
         }
         CheckRemainingLength(stream, sizeInBytes);
         var stringValueBytes = new byte[sizeInBytes];
         Data.ReadAll(stream, stringValueBytes, 0, stringValueBytes.Length);
         return Calvin.GetCalvinStringContents(stringValueBytes);
      }

      private static string ReadWString_Static(Stream stream)
      {
         // The length counts two-byte characters, so for example 5 means 10 bytes follow.
         int sizeInWChars = ReadInt_Static(stream);
         if (sizeInWChars < 0)
         {
            throw new InvalidDataException("Invalid string size: " + sizeInWChars);
         }
         // Above int.MaxValue / 2 the byte count sizeInWChars * 2 would overflow int.
         if (sizeInWChars > int.MaxValue / 2)
         {
            throw new InvalidDataException("Calvin WSTRING size " + sizeInWChars + " not supported.");
         }
         CheckRemainingLength(stream, (long)sizeInWChars * 2);

         var wstringValueBytes = new byte[sizeInWChars * 2];
         Data.ReadAll(stream, wstringValueBytes, 0, wstringValueBytes.Length);
         return Calvin.GetCalvinWStringContents(wstringValueBytes);
      }

      private static bool CompareNextParameterWithCachedParameter(
         Stream stream,
         out IParameter parameter,
         CachedParameter cachedParameter)
      {
         // A name size mismatch is a cheap early rejection before any name bytes are read.
         int nameSize = ReadInt_Static(stream);
         if (nameSize != cachedParameter.NameSize)
         {
            parameter = null;
            return false;
         }

         // read the parameter name
         CheckRemainingLength(stream, (long)nameSize * 2);
         var nameBuffer = new byte[nameSize * 2];
         Data.ReadAll(stream, nameBuffer, 0, nameBuffer.Length);
         var name = Calvin.GetCalvinWStringContents(nameBuffer);

         // if it does not match fail!
         if (name != cachedParameter.Parameter.Name)
         {
            parameter = null;
            return false;
         }

         int valueSize = ReadInt_Static(stream);
         if (valueSize < 0)
         {
            throw new InvalidDataException("Invalid parameter size: " + valueSize);
         }
         CheckRemainingLength(stream, valueSize);

         var valueBuffer = new byte[valueSize];
         if (valueSize > 0)
         {
            Data.ReadAll(stream, valueBuffer, 0, valueBuffer.Length);
         }
         else if (valueSize < 0)
         {
            throw new InvalidDataException("Invalid parameter size: " + valueSize);
         }

         string paramTypeName = ReadWString_Static(stream);

         CalvinType type;
         try
         {
            type = Calvin.ToCalvinType(paramTypeName);
         }
         catch (ArgumentException ex)
         {
            throw new InvalidDataException(ex.Message, ex);
         }

         // Same name but a different type also counts as a miss, since the cached parameter's type
         // would no longer describe the value.
         if (type != cachedParameter.Parameter.Type)
         {
            parameter = null;
            return false;
         }

         // The value buffer must hold at least the fixed size of its type before the numeric
         // decoders read from offset 0.
         if (valueSize < Calvin.GetCalvinSize(type))
         {
            throw new InvalidDataException("Invalid size " + valueSize + " for parameter value type " + paramTypeName + ".");
         }
         switch (type)
         {
            case CalvinType.Byte:
               // Byte and Short values are decoded as a 4 byte int and narrowed; Convert throws
               // OverflowException if the stored value is out of range, which FindParameter turns
               // into a failed lookup.
               parameter = new ByteParameter(name, Convert.ToSByte(Calvin.GetCalvinInt(valueBuffer, 0, false)));
               break;
            case CalvinType.UByte:
               parameter = new UByteParameter(name, Convert.ToByte(Calvin.GetCalvinUInt(valueBuffer, 0, false)));
               break;
            case CalvinType.Short:
               parameter = new ShortParameter(name, Convert.ToInt16(Calvin.GetCalvinInt(valueBuffer, 0, false)));
               break;
            case CalvinType.UShort:
               parameter = new UShortParameter(name, Convert.ToUInt16(Calvin.GetCalvinUInt(valueBuffer, 0, false)));
               break;
            case CalvinType.Int:
               parameter = new IntParameter(name, Calvin.GetCalvinInt(valueBuffer, 0, false));
               break;
            case CalvinType.UInt:
               parameter = new UIntParameter(name, Calvin.GetCalvinUInt(valueBuffer, 0, false));
               break;
            case CalvinType.Float:
               parameter = new FloatParameter(name, Calvin.GetCalvinFloat(valueBuffer, 0, false));
               break;
            case CalvinType.String:
               parameter = new StringParameter(name, type, Calvin.GetCalvinStringContents(valueBuffer), valueSize);
               break;
            case CalvinType.WString:
               parameter = new StringParameter(name, type, Calvin.GetCalvinWStringContents(valueBuffer), valueSize);
               break;
            default:
               throw new NotImplementedException("Unrecognized Calvin type: " + type);
         }
         return true;
      }

      private static CachedParameter ReadParameter_Static(Stream stream)
      {
         // The position is taken before the name size, which is where
         // CompareNextParameterWithCachedParameter expects to start reading.
         long position = stream.Position;

         int nameSize = ReadInt_Static(stream);
         if (nameSize < 0)
         {
            throw new InvalidDataException("Invalid parameter name size: " + nameSize);
         }
         // Guards the nameSize * 2 byte count against int overflow.
         if (nameSize > int.MaxValue / 2)
         {
            throw new InvalidDataException("Calvin parameter name size " + nameSize + " not supported.");
         }
         CheckRemainingLength(stream, (long)nameSize * 2);
         var nameBuffer = new byte[nameSize * 2];
         Data.ReadAll(stream, nameBuffer, 0, nameBuffer.Length);
         var name = Calvin.GetCalvinWStringContents(nameBuffer);

         int valueSize = ReadInt_Static(stream);
         if (valueSize < 0)
         {
            throw new InvalidDataException("Invalid parameter size: " + valueSize);
         }
         CheckRemainingLength(stream, valueSize);

         var valueBuffer = new byte[valueSize];
         if (valueSize > 0)
         {
            Data.ReadAll(stream, valueBuffer, 0, valueBuffer.Length);
         }
         else if (valueSize < 0)
         {
            throw new InvalidDataException("Invalid parameter size: " + valueSize);
         }

         string paramTypeName = ReadWString_Static(stream);

         CalvinType type;
         try
         {
            type = Calvin.ToCalvinType(paramTypeName);
         }
         catch (ArgumentException ex)
         {
            throw new InvalidDataException(ex.Message, ex);
         }
         // Same minimum-size rule as in the cached comparison, checked before decoding.
         if (valueSize < Calvin.GetCalvinSize(type))
         {
            throw new InvalidDataException("Invalid size " + valueSize + " for parameter value type " + paramTypeName + ".");
         }

         switch (type)
         {
            case CalvinType.Byte:
               return new CachedParameter(new ByteParameter(name, Convert.ToSByte(Calvin.GetCalvinInt(valueBuffer, 0, false))), nameSize, position);
            case CalvinType.UByte:
               return new CachedParameter(new UByteParameter(name, Convert.ToByte(Calvin.GetCalvinUInt(valueBuffer, 0, false))), nameSize, position);
            case CalvinType.Short:
               return new CachedParameter(new ShortParameter(name, Convert.ToInt16(Calvin.GetCalvinInt(valueBuffer, 0, false))), nameSize, position);
            case CalvinType.UShort:
               return new CachedParameter(new UShortParameter(name, Convert.ToUInt16(Calvin.GetCalvinUInt(valueBuffer, 0, false))), nameSize, position);
            case CalvinType.Int:
               return new CachedParameter(new IntParameter(name, Calvin.GetCalvinInt(valueBuffer, 0, false)), nameSize, position);
            case CalvinType.UInt:
               return new CachedParameter(new UIntParameter(name, Calvin.GetCalvinUInt(valueBuffer, 0, false)), nameSize, position);
            case CalvinType.Float:
               return new CachedParameter(new FloatParameter(name, Calvin.GetCalvinFloat(valueBuffer, 0, false)), nameSize, position);
            case CalvinType.String:
               return new CachedParameter(new StringParameter(name, type, Calvin.GetCalvinStringContents(valueBuffer), valueSize), nameSize, position);
            case CalvinType.WString:
               return new CachedParameter(new StringParameter(name, type, Calvin.GetCalvinWStringContents(valueBuffer), valueSize), nameSize, position);
         }
         // Reached only if CalvinType gains a member this switch does not handle.
         throw new NotImplementedException("Unrecognized Calvin type: " + type);
      }

      /// <summary>
      /// Find the first parameter with the specified name.
      ///
      /// This search reads only the top parameters of the data header.
      /// It does a naive lookup of the top parameters of the file leaving
      /// the stream positioned immediately after the last parameter it parsed.
      /// Attempts to look for multiple parameters with a string of calls
      /// to FindParameter_NonCached will not work as each new call will start at the end of the list of parameters from the last call.
      /// </summary>
      private static bool FindParameter_NonCached(
         Stream stream,
         string parameterName,
         out CachedParameter parameter)
      {
         //// validate that the first 10 bytes look right
         if (ReadUByte_Static(stream) != ';')
         {
            // The first byte must be ';' (0x3B) and the second the version byte 1; otherwise the
            // stream is not treated as this format.
            parameter = null;
            return false;
         }

         if (ReadUByte_Static(stream) != 1)
         {
            parameter = null;
            return false;
         }

         // file size = first 4 bytes of the 8 byte header
         ReadInt_Static(stream);

         // data header offset = 2nd 4 bytes of the 8 byte header
         ReadUInt_Static(stream);

         // On a miss the stream is left after the last header that was parsed, not at a known
         // offset.
         if (FindInDataHeader(stream, parameterName, out parameter))
         {
            return true;
         }

         parameter = null;
         return false;
      }

      private static bool FindInDataHeader(
         Stream stream,
         string parameterName,
         out CachedParameter parameter)
      {
         //// read the 4 strings and 2 lists
         ReadString_Static(stream); // magicName
         ReadString_Static(stream); // headerString
         ReadWString_Static(stream); // fileId
         ReadWString_Static(stream); // locale
         // Parameters of this header are searched before its nested data headers, so the first
         // match in depth-first order wins.
         int parameterCount;

         //// read the parameters
         {
            parameterCount = ReadInt_Static(stream);
            // A negative count skips the loop rather than failing.
            for (int p = 0; p < parameterCount; p++)
            {
               // Every parameter before the match is fully parsed, so a malformed earlier entry
               // throws and ends the whole search.
               parameter = ReadParameter_Static(stream);
               if (parameter.Parameter.Name == parameterName)
               {
                  return true;
               }
            }
         }

         {
            // The nested data headers have the same layout as this one and are searched
            // recursively.
            var dataHeaderCount = ReadInt_Static(stream);
            if (dataHeaderCount < 0)
            {
               throw new InvalidDataException("Invalid data header count: " + dataHeaderCount);
            }
            // This list is never filled or read.
            var dataHeaderList = new List<DataHeader>();
            for (int d = 0; d < dataHeaderCount; d++)
            {
               if (FindInDataHeader(stream, parameterName, out parameter))
               {
                  return true;
               }
            }
         }

         parameter = null;
         return false;
      }

      /// <summary>
      /// Four bytes is enough for the largest primitive read here, an int or uint.
      /// </summary>
      private static readonly byte[] _primitiveValueBuffer_Static = new byte[4];
   }
}
