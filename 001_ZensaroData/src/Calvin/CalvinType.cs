namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This emumeration represents the data types available in a parameter object.
   /// </summary>
   public enum CalvinType
   {
      /// <summary>
      /// Members keep their declared order, so their underlying values run from 0 (Byte) to 8
      /// (WString).
      /// </summary>
      Byte,
      UByte,
      Short,
      UShort,
      Int,
      UInt,
      Float,
      String,
      WString
   };
}
