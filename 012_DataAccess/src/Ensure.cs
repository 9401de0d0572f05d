using System;

namespace DataAccess
{
  /// <summary>
  /// Argument checks that throw when a required value is missing.
  /// </summary>
  public static class Ensure
  {
    /// <summary>
    /// Throws ArgumentNullException naming the argument when value is null.
    /// </summary>
    public static void NotNull(object value, string name)
    {
      if (value == null)
      {
        throw new ArgumentNullException(name);
      }
    }
  }
}
