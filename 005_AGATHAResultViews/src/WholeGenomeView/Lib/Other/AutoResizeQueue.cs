/*
 * A FIFO queue that trims itself whenever an enqueue takes its count past limitSize, keeping only
 * preferredSize items from the front.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Other
{
	public class AutoResizeQueue<T>
	{
		private readonly int _preferredSize;
		private readonly int _limitSize;
		private readonly Queue<T> _queue;

		public int Count => _queue.Count;

		public AutoResizeQueue( int preferredSize, int limitSize )
		{
			_preferredSize = preferredSize;
			_limitSize = limitSize;
			if ( _preferredSize >= _limitSize )
			{
				throw new ArgumentException( "preferredSize must be smaller than limitSize" );
			}
			_queue = new Queue<T>();
		}

		public void Clear()
		{
			_queue.Clear();
		}

		public void Enqueue( T item )
		{
			_queue.Enqueue( item );
			// Trimming keeps the oldest items and drops the newest, including the one just added.
			// With preferred 2 and limit 3, enqueuing a, b, c, d leaves a, b.
			if ( Count > _limitSize )
			{
				int size = Math.Min( _preferredSize, Count );
				Queue<T> temp = new Queue<T>( size );
				for ( int i = 0; i < size; i++ )
				{
					temp.Enqueue( _queue.Dequeue() );
				}
				_queue.Clear();
				for ( int i = 0; i < size; i++ )
				{
					_queue.Enqueue( temp.Dequeue() );
				}
			}
		}

		public T Dequeue()
		{
			return _queue.Dequeue();
		}

		public T Peek()
		{
			return _queue.Peek();
		}
	}
}
