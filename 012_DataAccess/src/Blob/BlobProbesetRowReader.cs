/*
 * Walks the blob one probeset row at a time as an enumerator, decoding every sample of the row
 * through the base class's ReadData. Rows are found through a map from row index to BlobRowInfo,
 * and all rows share one buffer sized for the largest allele count. Seek loads a single row by its
 * index and puts the stream back at the caller's position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.Interfaces;

namespace DataAccess.Blob
{
	public class BlobProbesetRowReader : BlobChunkReader, IProbesetRowReader, IEnumerator<ProbesetRow>
	{
		public ProbesetRow Current { get; private set; }
		object IEnumerator.Current => Current;

		private byte[] _rowBytes;
		private int _currentIndex = -1;
		private readonly string[] _probesetIDs;
		private readonly Dictionary<long, BlobRowInfo> _indexedInfos;

		public BlobProbesetRowReader(Stream stream, BlobReader blobReader, bool leaveOpen, Dictionary<string, BlobRowInfo> rowInfos, IReadOnlyDictionary<sbyte, Tuple<string, sbyte>> callMap) : base(stream, blobReader, leaveOpen, rowInfos, callMap)
		{
			var maxAleleles = rowInfos.Max(a => a.Value.AlleleCount);

			_indexedInfos = new Dictionary<long, BlobRowInfo>();

			foreach (var pair in rowInfos)
			{
				// A repeated row index makes Add throw.
				_indexedInfos.Add(pair.Value.Index, pair.Value);
			}

			// Sized for the widest row: 3 alleles, version 3 and 10 samples give (3 * 4 + 5) * 10
			// = 170 bytes, and narrower rows use only the front of it.
			_rowBytes = new byte[(maxAleleles * 4 + OriginalFieldSizeTotal) * _sampleCount];
			_probesetIDs = blobReader.ProbesetIDs;

			Reset();
		}

		public bool MoveNext()
		{
			if (_currentIndex + 1 >= _probesetCount)
			{
				return false;
			}

			_currentIndex++;

			// Row indices must cover 0..ProbesetCount-1; a missing index throws
			// KeyNotFoundException.
			var info = _indexedInfos[_currentIndex];

			_sampleByteLength = info.AlleleDataSize + OriginalFieldSizeTotal;
			_rowByteLength = _sampleByteLength * _sampleCount;
			// Positions the stream at the start of this row, so a Seek in between does not shift
			// the rows.
			_stream.Seek(info.Offset, SeekOrigin.Begin);
			_stream.Read(_rowBytes, 0, (int)_rowByteLength);

			var data = new RawData[_sampleCount];

			for (var i = 0; i < data.Length; i++)
			{
				var offset = i * _sampleByteLength;
				data[i] = ReadData(_rowBytes, offset, info.AlleleCount);
			}

			Current = new ProbesetRow(_probesetIDs[_currentIndex], _currentIndex, data);

			return true;
		}

		public void Seek(BlobRowInfo info)
		{
			if (info.Index < 0)
			{
				return;
			}

			if (_currentIndex == info.Index)
			{
				return;
			}

			if (info.Index < 0 || info.Index >= _probesetCount)
			{
				throw new IndexOutOfRangeException();
			}

			lock (_stream)
			{
				_currentIndex = (int)info.Index;
				var position = _stream.Position;
				// Stepping back one lets MoveNext advance onto the target row, and the saved
				// position is restored afterwards. A request for the row already loaded returns
				// early and keeps the cached Current.
				_currentIndex--;
				_stream.Seek(info.Offset, SeekOrigin.Begin);
				MoveNext();
				_stream.Seek(position, SeekOrigin.Begin);
			}
		}

		public void Reset()
		{
			_currentIndex = -1;
			_stream.Seek(0, SeekOrigin.Begin);
			Current = null;
		}
	}
}
