namespace Zensaro.Data.Calvin
{
   /// <summary>
   /// This interface represents a generic number parameter of a Calvin header.
   /// </summary>
    public interface INumberParameter : IParameter
   {
      /// <summary>
      /// The value of the parameter as a double.
      /// </summary>
      double NumberValue { get; }
   }
}
