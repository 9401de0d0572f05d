/*
 * A LIFO stack that trims itself whenever a push takes its count past limitSize, keeping the
 * preferredSize newest items in their original order.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Other
{
	public class AutoResizeStack<T>
	{
		private readonly int _preferredSize;
		private readonly int _limitSize;
		private readonly Stack<T> _stack;

		public int Count => _stack.Count;

		public AutoResizeStack( int preferredSize, int limitSize )
		{
			_preferredSize = preferredSize;
			_limitSize = limitSize;
			if ( _preferredSize >= _limitSize )
			{
				throw new ArgumentException( "preferredSize must be smaller than limitSize" );
			}
			_stack = new Stack<T>();
		}

		public void Clear()
		{
			_stack.Clear();
		}

		public void Push( T item )
		{
			_stack.Push( item );
			if ( Count > _limitSize )
			{
				// Popping into temp reverses the top items, and popping temp back restores their
				// order. With preferred 2 and limit 3, pushing a, b, c, d leaves d on top of c.
				int size = Math.Min( _preferredSize, Count );
				Stack<T> temp = new Stack<T>( size );
				for ( int i = 0; i < size; i++ )
				{
					temp.Push( _stack.Pop() );
				}
				_stack.Clear();
				for ( int i = 0; i < size; i++ )
				{
					_stack.Push( temp.Pop() );
				}
			}
		}

		public T Pop()
		{
			return _stack.Pop();
		}

		public T Peek()
		{
			return _stack.Peek();
		}
	}
}
