namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This interface represents a generic Integer parameter of a Calvin header.
   /// </summary>
   public interface IIntegerParameter : INumberParameter
   {
      /// <summary>
      /// The value of the parameter as a (signed) int.
      /// </summary>
      long IntegerValue { get; }
   }
}
