/*
 * A reusable, lazy view over array indices from startIndex to endIndex in steps of increment. The
 * array is held by reference, and each enumeration uses a new ArrayEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Other
{
	public class ArrayEnumerable<T> : IEnumerable<T>
	{
		private readonly T[] _values;

		public static IEnumerable<T> ToEnumerable( T[] values, int startIndex, int endIndex, int increment, out int count )
		{
			// Counts the indices visited, end included: start 0, end 10, increment 3 gives ceil(10
			// / 3) + 1 = 5, which are indices 0, 3, 6, 9 and 10.
			count = (int) Math.Ceiling( ( endIndex - startIndex ) / (double) increment ) + 1;
			return new ArrayEnumerable<T>( values, startIndex, endIndex, increment );
		}

		public int StartIndex { get; }
		public int EndIndex { get; }
		public int Increment { get; }

		public ArrayEnumerable( T[] values, int startIndex, int endIndex, int increment )
		{
			_values = values;
			StartIndex = startIndex;
			EndIndex = endIndex;
			Increment = increment;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new ArrayEnumerator<T>( _values, StartIndex, EndIndex, Increment );
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
