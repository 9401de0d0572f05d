/*
 * Wraps an existing enumerator so that it can be used where an IEnumerable<T> is expected, handing
 * it out at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DataAccess
{
  public sealed class SingleShotEnumerable<T> : IEnumerable<T>
  {
    private IEnumerator<T> _enumerator;

    public SingleShotEnumerable(IEnumerator<T> enumerator)
    {
      if (enumerator == null) {
        throw new ArgumentNullException("enumerator");
      }

      _enumerator = enumerator;
    }

    /// <summary>
    /// The first call returns the stored enumerator and clears the field. Any later call, such as a
    /// second foreach, throws InvalidOperationException.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
      if (_enumerator == null) {
        throw new InvalidOperationException("GetEnumerator can only be called once");
      }

      var enumerator = _enumerator;
      _enumerator = null;

      return enumerator;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
