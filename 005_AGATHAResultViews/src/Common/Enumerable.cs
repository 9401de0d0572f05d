/*
 * Subclasses implement only the generic GetEnumerator, and the non-generic one forwards to it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.Common
{
    public abstract class Enumerable<T> : IEnumerable<T>
    {
        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
