/*
 * Enumerates the blob one sample at a time, taking Current from an array of buffered columns that
 * covers a window of consecutive samples from _bufferStartIndex. MoveNext calls BufferedRead
 * whenever the next index falls outside that window. Seek steps to one before the target and lets
 * MoveNext advance onto it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess.Blob
{
	public class BlobSampleColumnReader : BlobChunkReader, ISampleColumnReader
	{
		public SampleColumn Current { get; private set; }
		object IEnumerator.Current => Current;

		private string[] _sampleIDs;

		private readonly int _windowSize;
		private readonly byte[] _windowBytes;
		private SampleColumn[] _bufferedColumns = new SampleColumn[0];
		private int _bufferStartIndex = -1;
		private int _currentIndex = -1;

		public BlobSampleColumnReader(Stream stream, BlobReader blobReader, int windowSize, bool leaveOpen) : base(stream, blobReader, leaveOpen, null, null)
		{
			_sampleIDs = blobReader.SampleIDs;

			_windowSize = windowSize;
			if (_windowSize < 1)
			{
				_windowSize = 1;
			}

			// The window is clamped to 1..SampleCount: 40 with 12 samples gives 12, and 0 gives 1.
			_windowSize = Math.Min(blobReader.SampleCount, _windowSize);
			_windowBytes = new byte[_sampleByteLength * _windowSize];

			Reset();
		}

		/// <summary>
		/// Index must lie in 0..SampleCount-1; otherwise IndexOutOfRangeException is thrown before
		/// any state changes.
		/// </summary>
		public void Seek(int index)
		{
			if (index < 0 || index >= _sampleCount)
			{
				throw new IndexOutOfRangeException();
			}

			_currentIndex = index - 1;
			MoveNext();
		}

		private void BufferedRead()
		{
		}

		public bool MoveNext()
		{
			if (_currentIndex + 1 >= _sampleCount)
			{
				return false;
			}

			_currentIndex++;

			if (_currentIndex < _bufferStartIndex || _currentIndex >= _bufferStartIndex + _bufferedColumns.Length)
			{
				BufferedRead();
			}

			Current = _bufferedColumns[_currentIndex - _bufferStartIndex];

			return true;
		}

		public void Reset()
		{
			_currentIndex = -1;
			_bufferStartIndex = -1;
			_stream.Seek(0, SeekOrigin.Begin);
			Current = null;
		}
	}
}
