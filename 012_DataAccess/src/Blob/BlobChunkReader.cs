/*
 * Decodes per-sample records from a fixed-layout binary blob of genotype rows, and serves as the
 * shared base of the row and column readers. The constructor looks up the named subfields on the
 * BlobReader and checks their types. It then picks a decoder for the format version and checks
 * that the stream length equals the sum of all row sizes. ReadData turns one sample's bytes at an
 * offset into a RawData, with GetFloat fixing the byte order when the file's endianness differs
 * from the host's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DataAccess.Interfaces;

namespace DataAccess.Blob
{
	public abstract class BlobChunkReader : IDisposable
	{
		protected readonly int _sampleCount;
		protected readonly int _probesetCount;
		protected int _sampleByteLength;
		protected long _rowByteLength;
		protected float _blobVersion;

		private readonly bool _reverseBytes;
		private readonly BlobSubfield _callField;
		private readonly BlobSubfield _logRatioField;
		private readonly BlobSubfield _strengthField;
		private readonly BlobSubfield _confField;
		private readonly BlobSubfield _AAlleleSignal;
		protected IReadOnlyDictionary<sbyte, Tuple<string, sbyte>> _callMap;

		protected Dictionary<string, BlobRowInfo> _rowInfos;

		/// <summary>
		/// Set once in the constructor: ReadData_v2 for format 2.0 and below, ReadData_v3
		/// otherwise; it takes the row buffer, the sample's start offset and its allele count.
		/// </summary>
		protected readonly Func<byte[], int, int, RawData> ReadData;
		protected Stream _stream;
		private readonly bool _leaveOpen;

		protected BlobChunkReader(Stream stream, BlobReader blobReader, bool leaveOpen, Dictionary<string, BlobRowInfo> probesetLookUp, IReadOnlyDictionary<sbyte, Tuple<string, sbyte>> callMap)
		{
			_callMap = callMap;

			_rowInfos = probesetLookUp;
			_stream = stream;
			_leaveOpen = leaveOpen;
			_sampleCount = blobReader.SampleCount;
			_probesetCount = blobReader.ProbesetCount;
			_blobVersion = blobReader.VersionFloat;
			OriginalFieldSizeTotal = blobReader.OriginalFieldSizeTotal;

			stream.Seek(0, SeekOrigin.Begin);
			// True when the file's byte order differs from the host's, for example a big-endian
			// file on a little-endian machine; GetFloat then swaps every float it reads.
			_reverseBytes = BitConverter.IsLittleEndian != blobReader.IsLittleEndian;

			_callField = blobReader.SubFields.FirstOrDefault(s => s.Name.Equals(BlobReader.CALL_FIELD_NAME, StringComparison.OrdinalIgnoreCase));

			_logRatioField = blobReader.SubFields.FirstOrDefault(s => s.Name.Equals(BlobReader.LOG_RATIO_FIELD_NAME, StringComparison.OrdinalIgnoreCase));

			_strengthField = blobReader.SubFields.FirstOrDefault(s => s.Name.Equals(BlobReader.STRENGTH_FIELD_NAME, StringComparison.OrdinalIgnoreCase));

			_confField = blobReader.SubFields.FirstOrDefault(s => s.Name.Equals(BlobReader.CONFIDENCE_FIELD_NAME, StringComparison.OrdinalIgnoreCase));

			_AAlleleSignal = blobReader.SubFields.FirstOrDefault(s => s.Name.Equals(BlobReader.SIGNAL_A_FIELD_NAME, StringComparison.OrdinalIgnoreCase));

			// Call, Confidence and AAlleleSignal are needed in every version; LogRatio and
			// Strength only up to 2.0, where they are stored rather than computed.
			if (_callField == null || _confField == null || _AAlleleSignal == null)
			{
				throw new Exception("One or more of the required fields is missing.");
			}

			// Fixed bytes per sample are a byte call plus a float confidence, 1 + 4 = 5; the
			// branch below for 2.0 and earlier recomputes this as 1 + 4 + 4 + 4 = 13, matching
			// OriginalFieldSizeTotal.
			var rowFieldsSize = Marshal.SizeOf(_callField.FieldType) + Marshal.SizeOf(_confField.FieldType);
			if (_blobVersion <= 2.0f)
			{
				if (_logRatioField == null || _strengthField == null)
				{
					throw new Exception("One or more of the required fields is missing.");
				}

				if (_logRatioField.FieldType != typeof(float))
				{
					throw new Exception(string.Format("The {0} is different than the expected type: {1}.", _logRatioField.Name, _logRatioField.FieldType));
				}

				if (_strengthField.FieldType != typeof(float))
				{
					throw new Exception(string.Format("The {0} is different than the expected type: {1}.", _strengthField.Name, _strengthField.FieldType));
				}

				rowFieldsSize = Marshal.SizeOf(_callField.FieldType)
					+ Marshal.SizeOf(_logRatioField.FieldType)
					+ Marshal.SizeOf(_strengthField.FieldType)
					+ Marshal.SizeOf(_confField.FieldType);

				ReadData = ReadData_v2;
			}
			else
			{
				ReadData = ReadData_v3;
			}

			if (_callField.FieldType != typeof(byte))
			{
				throw new Exception(string.Format("The {0} is different than the expected type: {1}.", _callField.Name, _callField.FieldType));
			}

			if (_confField.FieldType != typeof(float))
			{
				throw new Exception(string.Format("The {0} is different than the expected type: {1}.", _confField.Name, _confField.FieldType));
			}

			if (_AAlleleSignal.FieldType != typeof(float))
			{
				throw new Exception(string.Format("The {0} is different than the expected type: {1}.", _AAlleleSignal.Name, _AAlleleSignal.FieldType));
			}

			// Each row adds its allele bytes plus the fixed fields once per sample: with
			// AlleleDataSize 8, 3 samples and version 3, a row adds (8 + 5) * 3 = 39 bytes. Any
			// mismatch with the stream length stops construction.
			var totalLength = 0L;
			foreach (var pair in _rowInfos)
			{
				// alleleData + callData, for each sample
				totalLength += (pair.Value.AlleleDataSize + rowFieldsSize) * _sampleCount;
			}

			if (totalLength != stream.Length)
			{
				throw new Exception("File length does not match the expected length, the file could be corrupted.");
			}
		}

		protected int OriginalFieldSizeTotal { get; private set; }

		private RawData ReadData_v2(byte[] rowBytes, int offset, int numAlleles)
		{
			var call = (sbyte)rowBytes[offset + _callField.Offset];
			var probeLogRatio = GetFloat(rowBytes, offset + _logRatioField.Offset);
			var probeStrength = GetFloat(rowBytes, offset + _strengthField.Offset);
			var confidence = GetFloat(rowBytes, offset + _confField.Offset);

			var allele = new float[numAlleles];

			// Allele signals are consecutive 4-byte floats from the AAlleleSignal offset, so
			// allele i sits at that offset + 4 * i.
			offset += _AAlleleSignal.Offset;
			for (var i = 0; i < numAlleles; i++)
			{
				allele[i] = GetFloat(rowBytes, offset + 4 * i);
			}

			return new RawData(probeLogRatio, probeStrength, call, confidence, allele, _callMap);
		}

		/// <summary>
		/// The newer layout stores only call, confidence and signals; log ratio and strength come
		/// from the first two alleles, so numAlleles must be at least 2.
		/// </summary>
		private RawData ReadData_v3(byte[] rowBytes, int offset, int numAlleles)
		{
			var call = (sbyte)rowBytes[offset + _callField.Offset];
			var confidence = GetFloat(rowBytes, offset + _confField.Offset);

			var allele = new float[numAlleles];

			offset += _AAlleleSignal.Offset;
			for (var i = 0; i < numAlleles; i++)
			{
				allele[i] = GetFloat(rowBytes, offset + 4 * i);
			}

			var probeLogRatio = computeLogRatio(allele[0], allele[1]);
			var probeStrength = computeStrength(allele[0], allele[1]);

			return new RawData(probeLogRatio, probeStrength, call, confidence, allele, _callMap);
		}

		/// <summary>
		/// Returns log2(signal1 / signal2): signals 8 and 2 give (1 - 3) * -1 = 2. As with
		/// Math.Log, a zero signal gives an infinite result and a negative one gives NaN.
		/// </summary>
		private float computeLogRatio(float signal1, float signal2)
		{
			var logRatio = (float)(Math.Log(signal2, 2) - Math.Log(signal1, 2)) * -1;
			return logRatio;
		}

		/// <summary>
		/// Mean of the two base-2 logs: signals 8 and 2 give (3 + 1) / 2 = 2.
		/// </summary>
		private float computeStrength(float signal1, float signal2)
		{
			var strength = (float)(Math.Log(signal1, 2) + Math.Log(signal2, 2)) / 2;
			return strength;
		}

		/// <summary>
		/// Bytes are reversed in place in the caller's buffer, so each float position may be
		/// decoded only once per buffer fill; a second call would swap the bytes back.
		/// </summary>
		private float GetFloat(byte[] rowBytes, int offset)
		{
			if (_reverseBytes)
			{
				var tByte = rowBytes[offset];
				rowBytes[offset] = rowBytes[offset + 3];
				rowBytes[offset + 3] = tByte;

				tByte = rowBytes[offset + 1];
				rowBytes[offset + 1] = rowBytes[offset + 2];
				rowBytes[offset + 2] = tByte;

				return BitConverter.ToSingle(rowBytes, offset);
			}

			return BitConverter.ToSingle(rowBytes, offset);
		}

		public void Dispose()
		{
			OnDispose();
		}

		/// <summary>
		/// The stream is closed only when leaveOpen was false. The field is then nulled, so a
		/// second Dispose does nothing.
		/// </summary>
		protected virtual void OnDispose()
		{
			if (_stream != null && !_leaveOpen)
			{
				_stream.Dispose();
				_stream = null;
			}
		}
	}
}
