/*
 * Names the kinds of value an HDF5 table column holds: strings, floating-point numbers and signed
 * or unsigned integers.
 */
namespace Zensaro.Data.Hdf5
{
   public enum H5TableColumnType
   {
      VariableLengthString,
      FixedLengthString,
      Float,
      Double,
      Short,
      Int,
      Long,
      UShort,
      UInt,
      ULong,

      Byte,
      SByte
   }
}
