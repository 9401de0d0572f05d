using System;

namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This interface represents a header for the table columns in a table.
   /// </summary>
   public interface IColumn
   {
      /// <summary>
      /// The name of the column.
      /// </summary>
      string Name { get; }

      /// <summary>
      /// The CalvinType of the column.
      /// </summary>
      CalvinType Type { get; }

      /// <summary>
      /// The size of the column in bytes.
      /// </summary>
      int Size { get; }

      /// <summary>
      /// Get a generic Object representing the value in the byte[].
      /// </summary>
      /// <param name="bytes">The bytes from which to extract the value.</param>
      /// <returns>The value.</returns>
      object GetValueObject(Byte[] bytes); 

      /// <summary>
      /// Get a generic Object representing the value in the byte[].
      /// </summary>
      /// <param name="bytes">The bytes from which to extract the value.</param>
      /// <param name="index">The index into the bytes at which to start extracting the value.</param>
      /// <returns>The value.</returns>
      object GetValueObject(Byte[] bytes, int index); 
   }
}
