/*
 * Steps through array indices by increment and clamps the last step, so endIndex is always the
 * final index visited.
 */
using System.Collections;
using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Other
{
	public class ArrayEnumerator<T> : IEnumerator<T>
	{
		private readonly T[] _values;
		private readonly int _startIndex;
		private readonly int _endIndex;
		private readonly int _increment;
		private int _currentIndex;

		public ArrayEnumerator( T[] values, int startIndex, int endIndex, int increment )
		{
			_values = values;
			_startIndex = startIndex;
			_endIndex = endIndex;
			_increment = increment;
			// Starts one increment before the first index, so the first MoveNext lands on it.
			// Current is valid only after MoveNext returns true.
			_currentIndex = _startIndex - _increment;
		}

		object IEnumerator.Current => Current;

		public T Current => _values[ _currentIndex ];

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			if ( _currentIndex >= _endIndex )
			{
				return false;
			}
			_currentIndex += _increment;
			// From index 9, with step 3 and end 10, the next index is clamped to 10, and the call
			// after that returns false.
			if ( _currentIndex > _endIndex )
			{
				_currentIndex = _endIndex;
			}
			return true;
		}

		public void Reset()
		{
			_currentIndex = _startIndex - _increment;
		}
	}
}
