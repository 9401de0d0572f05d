using System;
namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This interface represents a class that stands for a Calvin parameter.
   /// </summary>
   public interface IParameter
   {
      /// <summary>
      /// Gets the name of this parameter.
      /// </summary>
      String Name { get;  }
      /// <summary>
      /// The type of this parameter.
      /// </summary>
      CalvinType Type { get; }
      /// <summary>
      /// The value of this parameter as an object.
      /// </summary>
      Object ValueObject { get; }
      /// <summary>
      /// The value of this parameter as a string.
      /// </summary>
      String ValueString { get; }
      /// <summary>
      /// Returns a string representation of this parameter.
      /// </summary>
      /// <returns>A string representation of this parameter in the form [name]=[value].</returns>
      String ToString();
      /// <summary>
      /// Get a delimited string containing the values of this parameter separated by the delimiter.  If this
      /// parameter is not a multi-value parameter the single value is returned.  If the value contains the
      /// delimiter then the string from the first instance of the delimiter to the end is truncated.
      /// </summary>
      /// <param name="delimiter">The delimiter by which the value string is tokenized.</param>
      /// <remarks>Some parameters have multiple values separated by semi-colon (';') characters.  In this instance
      /// ToString(';') will return a string that contains each value separated by the semi-colon character.</remarks>
      /// <returns>Returns a string as described above.</returns>
      String ToString(char delimiter);
   }
}
