/*
 * Loads a genotype blob's index text file and gives access to the binary rows it describes by
 * probeset ID, row index or sample name. ReadHeader parses the key/value header for counts, byte
 * order, format version, field layout, sample names and call codes. It then reads one line per
 * probeset into ProbesetLookUp and passes the call map and allele limit to the static
 * CallConverter. Init opens the binary stream, reads the index, starts a BlobUpdater and creates
 * an internal row reader on that stream. Edits and reverts go through the updater and then reset
 * the internal reader, so the next lookup reads the row from the stream again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace DataAccess.Blob
{
	public class BlobReader : IRawDataReader
	{
		public const string CALL_FIELD_NAME = "Call";
		public const string CONFIDENCE_FIELD_NAME = "Confidence";
		public const string LOG_RATIO_FIELD_NAME = "LogRatio";
		public const string STRENGTH_FIELD_NAME = "Strength";
		public const string SIGNAL_A_FIELD_NAME = "AAlleleSignal";

		/// <summary>
		/// Keyed by lowercased probeset ID; each value holds the row index, byte offset and allele
		/// count.
		/// </summary>
		internal Dictionary<string, BlobRowInfo> ProbesetLookUp { get; set; }
		internal readonly IAnalysisResult _analysisResult;
		internal Stream _blobStream;
		internal Dictionary<string, int> _sampleLookUp;
		internal IProbesetRowReader _internalProbesetReader;
		internal ISampleColumnReader _internalSampleReader;

		public int SampleCount { get; private set; }
		public int ProbesetCount { get; set; }
		public string[] ProbesetIDs { get; private set; }
		public string[] SampleIDs { get; private set; }
		internal BlobSubfield[] SubFields { get; private set; }

		private BlobUpdater _blobUpdater;

		/// <summary>
		/// Counter appended to duplicate sample names in ReadHeader; it never resets, so each
		/// duplicate gets a new suffix.
		/// </summary>
		int _removeMe;

		public event EventHandler<BlobProgressEventArgs> ProgressEventHandler;

		private bool _isLittleEndian = true;
		private float _blobVersion = float.NaN;
		private bool _doUpdate;
		private bool _leaveOpen;
		private readonly int _sampleReaderWindowSize;
		private int _maxAlleles;
		private int _maxCnStates;

		/// <summary>
		/// A real change resets the internal row reader through OnCallChanged; setting the same
		/// value does nothing.
		/// </summary>
		public bool DoUpdate
		{
			get => _doUpdate;
			set
			{
				if (_doUpdate == value)
				{
					return;
				}

				_doUpdate = value;
				OnCallChanged();
			}
		}

		public bool IsLittleEndian => _isLittleEndian;

		public BlobReader(StreamReader header)
		{
			if (header == null)
			{
				throw new Exception("Unable to read SNPs from SNP header file.");
			}

			_sampleReaderWindowSize = 40;

			if (_sampleReaderWindowSize <= 0)
			{
				_sampleReaderWindowSize = 1;
			}

			// This constructor only parses an index and sets up no blob stream or updater. Setting
			// DoUpdate here finds no reader to reset.
			ReadHeader(header);
			DoUpdate = true;
		}

		protected virtual void OnProgress(BlobProgressEventArgs e)
		{
			ProgressEventHandler?.Invoke(this, e);
		}

		public BlobReader(IAnalysisResult analysisResult, int sampleReaderWindowSize = 40, bool leaveOpen = false)
		{
			_analysisResult = analysisResult;
			_sampleReaderWindowSize = sampleReaderWindowSize;

			if (_sampleReaderWindowSize <= 0)
			{
				_sampleReaderWindowSize = 1;
			}

			_leaveOpen = leaveOpen;
		}

		public void Init()
		{
			_blobStream = _analysisResult.GetStreamByName("AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.bin", FileMode.Open, FileAccess.ReadWrite);
			using (var header = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\All_genotypes_by_snps.CHP.index.txt")))
			{
				ReadHeader(header);
			}
			// The updater and row reader read SampleCount, SubFields, the version and the lookups
			// from this object, so ReadHeader has to finish first.
			_blobUpdater = new BlobUpdater(this);
			_blobUpdater.ProgressEventHandler += OnProgress;
			_blobUpdater.Init();
			// Created with leaveOpen true, so disposing the reader leaves _blobStream to this
			// class's own Dispose.
			_internalProbesetReader = new BlobProbesetRowReader(_blobStream, this, true, ProbesetLookUp, CallMap);
		}

		/// <summary>
		/// Passes updater progress on with this reader as the sender.
		/// </summary>
		protected virtual void OnProgress(object sender, BlobProgressEventArgs e)
		{
			if (ProgressEventHandler != null)
			{
				ProgressEventHandler(this, e);
			}
		}

		public string Version { get; set; }

		/// <summary>
		/// Parsed on first use with the invariant culture and cached, with NaN meaning not yet
		/// parsed. A later change to Version leaves the cached value as it is, and a missing
		/// format-version header makes the parse throw.
		/// </summary>
		public float VersionFloat
		{
			get
			{
				if (float.IsNaN(_blobVersion))
				{
					_blobVersion = float.Parse(Version, System.Globalization.CultureInfo.InvariantCulture);
				}

				return _blobVersion;
			}
		}

		/// <summary>
		/// Fixed bytes per sample: a call byte plus three floats, 13, up to 2.0; a call byte plus
		/// confidence, 5, after.
		/// </summary>
		public int OriginalFieldSizeTotal => VersionFloat <= 2.0f ? 13 : 5;
		
		private Dictionary<sbyte, Tuple<string, sbyte>> CallMap { get; set; }

		private void ReadHeader(StreamReader reader)
		{
			var firstLine = Utils.SkipHeaders(reader, out var headers);

			var enUs = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
			var subFieldList = new List<BlobSubfield>();

			// The first pass reads only counts and scalar settings, which the second pass needs to
			// size its arrays. The count keys match without regard to case; the other keys must
			// match exactly.
			foreach (var pair in headers)
			{
				var key = pair.Key;

				if (key.StartsWith("%"))
				{
					key = key.Substring(1);
				}

				if (key.Equals("num-probesets", StringComparison.OrdinalIgnoreCase))
				{
					ProbesetCount = int.Parse(pair.Value, enUs);
				}
				else if (key.Equals("num-samples", StringComparison.OrdinalIgnoreCase))
				{
					SampleCount = int.Parse(pair.Value, enUs);
				}
				else if (key.Equals("is-little-endian"))
				{
					_isLittleEndian = bool.Parse(pair.Value);
				}
				else if (key.Equals("max-alleles"))
				{
					_maxAlleles = int.Parse(pair.Value, enUs);
				}
				else if (key.Equals("format-version"))
				{
					Version = pair.Value;
				}
				else if (key.Equals("max-cn-states"))
				{
					_maxCnStates = int.Parse(pair.Value, enUs);
				}
			}

			ProbesetLookUp = new Dictionary<string, BlobRowInfo>(ProbesetCount);
			_sampleLookUp = new Dictionary<string, int>(SampleCount);
			ProbesetIDs = new string[ProbesetCount];
			SampleIDs = new string[SampleCount];
			CallMap = new Dictionary<sbyte, Tuple<string, sbyte>>();

			foreach (var pair in headers)
			{
				var key = pair.Key;
				if (key.StartsWith("%"))
				{
					key = key.Substring(1);
				}

				if (key.StartsWith("field-", StringComparison.OrdinalIgnoreCase))
				{
					// "field-N" is 1-based and its value has the form name:type, so "field-2" with
					// "Confidence:float32" becomes index 1, a 4-byte float.
					var index = int.Parse(key.Split('-')[1], enUs) - 1;
					var valDef = pair.Value.Split(':');
					var name = valDef[0];
					System.Type type;
					int length;

					switch (valDef[1].ToLower())
					{
						case "float32":
							type = typeof(float);
							length = 4;
							break;

						case "byte":
							type = typeof(byte);
							length = 1;
							break;

						default:
							throw new NotSupportedException("The field " + valDef[1] + " is not supported.");
					}

					subFieldList.Add(new BlobSubfield(name, index, type, length));
				}
				else if (key.StartsWith("cel-name-", StringComparison.OrdinalIgnoreCase))
				{

					// The sample index is the 1-based number after the last '-' in the key, stored
					// 0-based.
					var enAd = int.Parse(key.Substring(key.LastIndexOf('-') + 1, key.Length - key.LastIndexOf('-') - 1)) - 1;
					var name = pair.Value;
					var keyKey = name.ToLower();

					// Fix duplicate.
					//
					if (_sampleLookUp.ContainsKey(keyKey))
					{
						// A repeated name, ignoring case, gets the running counter appended: a
						// second "S1" becomes "S10" while the counter is 0.
						name += _removeMe++;
						keyKey = name.ToLower();
					}

					_sampleLookUp.Add(keyKey, enAd);
					SampleIDs[enAd] = name;
				}

				else if (key.StartsWith("call-code-", StringComparison.OrdinalIgnoreCase))
				{
					// The value is split as name:code:mapped; entries with fewer than three parts
					// or a blank name are skipped, and a repeated code makes Add throw.
					var codes = pair.Value?.Split(':');
					if (codes != null && (codes.Length >= 3) && (!string.IsNullOrWhiteSpace(codes[0])))
					{
						CallMap.Add(sbyte.Parse(codes[1]), new Tuple<string, sbyte>(codes[0], sbyte.Parse(codes[2])));
					}
				}
			}

			if ((CallMap == null) || (CallMap.Count == 0))
			{
				// With no usable call codes, the built-in five-code map is used, and CallConverter
				// is told the map did not come from the file.
				CallMap = new Dictionary<sbyte, Tuple<string, sbyte>>()
				{
					{ (sbyte)6, new Tuple<string, sbyte>("AA", (sbyte)6) },
					{ (sbyte)8, new Tuple<string, sbyte>("AB", (sbyte)8) },
					{ (sbyte)7, new Tuple<string, sbyte>("BB", (sbyte)7) },
					{ (sbyte)11, new Tuple<string, sbyte>("NoCall", (sbyte)11) },
					{ (sbyte)12, new Tuple<string, sbyte>("OTV", (sbyte)12) }
				};
				CallConverter.IsCallMapValid = false;
			}
			else
			{
				CallConverter.IsCallMapValid = true;
			}

			CallConverter.CallMap = CallMap;
			CallConverter.BlobFormatVersion = Version;

			// The header's num-samples must equal the number of distinct sample entries read.
			if (SampleCount != _sampleLookUp.Count)
			{
				throw new Exception("sample count does not match");
			}

			// Fields must be numbered from 1 without gaps, and each offset is the running sum of
			// the lengths before it. Call:byte, Confidence:float32 and AAlleleSignal:float32 get
			// offsets 0, 1 and 5.
			subFieldList = subFieldList.OrderBy(s => s.FieldIndex).ToList();

			long currentOffset = 0;
			for (var i = 0; i < subFieldList.Count; i++)
			{
				var subfield = subFieldList[i];

				if (subfield.FieldIndex != i)
				{
					throw new Exception("invalid subfield definition");
				}

				subfield.Offset = (int)currentOffset;
				currentOffset += subfield.Length;
			}

			SubFields = subFieldList.ToArray();

			var headerParts = firstLine.Split(new[] { '\t' });
			var idIndex = -1;
			var indexIndex = -1;
			var numAllelesIndex = -1;

			for (var i = 0; i < headerParts.Length; i++)
			{
				switch (headerParts[i].ToLower())
				{
					case "probesetid":
						idIndex = i;
						break;

					case "rowindex":
						indexIndex = i;
						break;

					case "numalleles":
						numAllelesIndex = i;
						break;
				}
			}

			// The ID and row index columns are always required; the numalleles column is needed
			// only when max-alleles is above 2.
			if (idIndex == -1 || indexIndex == -1)
			{
				throw new Exception("One or more of the required columns is not found.");
			}

			if (_maxAlleles > 2 && numAllelesIndex == -1)
			{
				throw new Exception("One or more of the required columns is not found.");
			}

			var maxAlleles = 0;

			while (!reader.EndOfStream)
			{
				var line = reader.ReadLine();
				if (string.IsNullOrEmpty(line))
				{
					continue;
				}

				var parts = line.Split(new[] { '\t' });

				var id = parts[idIndex];

				// rowindex must lie in 0..ProbesetCount-1, since it indexes ProbesetIDs.
				var enAd = int.Parse(parts[indexIndex], enUs);

				var numAlleles = 2; // Default value makes BlobReader backward compatible with Cross Hybridization pipelines.

				if (_maxAlleles > 2)
				{
					numAlleles = int.Parse(parts[numAllelesIndex], enUs);
				}

				if (maxAlleles < numAlleles)
				{
					maxAlleles = numAlleles;
				}

				// The byte offset is always taken from the third column, whatever the header calls
				// it.
				currentOffset = long.Parse(parts[2]);

				// Duplicate IDs, compared without regard to case, make Add throw.
				ProbesetLookUp.Add(id.ToLower(), new BlobRowInfo(enAd, currentOffset, numAlleles));
				ProbesetIDs[enAd] = id;
			}

			if (ProbesetCount != ProbesetLookUp.Count)
			{
				throw new Exception("probeset count does not match");
			}

			// Set static members within CallConverter class.
			if (maxAlleles > _maxAlleles)
			{
				// CallConverter gets the larger of the header's max-alleles and the largest count
				// seen in the rows; 2 and 4 give 4.
				CallConverter.MaximumAlleles = maxAlleles;
			}
			else
			{
				CallConverter.MaximumAlleles = _maxAlleles;
			}

			CallConverter.PopulateNumAllelesCallMap();
			CallConverter.PopulateDicCallsToNCCallCodes();
		}

		public IProbesetRowReader GetProbesetRowReader()
		{
			// Each call makes a new reader on the same stream; each reader seeks to the row before
			// reading, and leaveOpen true keeps it from closing the stream.
			return new BlobProbesetRowReader(_blobStream, this, true, ProbesetLookUp, CallMap);
		}

		public ProbesetRow GetProbesetRowByID(string id)
		{
			var index = GetProbesetIndex(id, true);
			return GetProbesetRowByIndex(index);
		}

		/// <summary>
		/// Returns the cached row when the index matches the reader's current one. A negative index
		/// leaves Current as it is, which is null after a reset.
		/// </summary>
		public ProbesetRow GetProbesetRowByIndex(BlobRowInfo info)
		{
			_internalProbesetReader.Seek(info);

			return _internalProbesetReader.Current;
		}

		public SampleColumn GetSampleByID(string id)
		{
			var index = GetSampleIndex(id);

			if (index == -1)
			{
				throw new Exception("The sample " + id + " is not found.");
			}

			_internalSampleReader.Seek(index);
			return _internalSampleReader.Current;
		}

		public ISampleColumnReader GetSampleReader()
		{
			return new BlobSampleColumnReader(_blobStream, this, _sampleReaderWindowSize, true);
		}

		public BlobRowInfo GetProbesetIndex(string id)
		{
			return GetProbesetIndex(id, false);
		}

		/// <summary>
		/// Null or unknown IDs return the sentinel BlobRowInfo(-1, -1, -1) unless throwOnNotFound
		/// is set; lookups ignore case.
		/// </summary>
		public BlobRowInfo GetProbesetIndex(string id, bool throwOnNotFound)
		{
			if (id == null)
			{
				return new BlobRowInfo(-1, -1, -1);
			}

			// Strip a gender suffix such as "_MALE" or "_FEMALE": keep the part before the first "_".
			if (id.ToUpper().Contains("_MALE") || id.ToUpper().Contains("_FEMALE"))
			{
				// For example "AX-1_MALE" becomes "AX-1"; the cut is at the first '_' even when
				// the ID holds others.
				int index = id.IndexOf("_");
				id = id.Substring(0, index);
			}

			var result = new BlobRowInfo(-1, -1, -1);

			if (!string.IsNullOrEmpty(id) && ProbesetLookUp.TryGetValue(id.ToLower(), out result))
			{
				return result;
			}

			if (throwOnNotFound)
			{
				throw new Exception("The probeset " + id + " is not found.");
			}

			return result;
		}

		/// <summary>
		/// Matches without regard to case and returns -1 when the sample is absent; id must not be
		/// null.
		/// </summary>
		public int GetSampleIndex(string id)
		{
			if (_sampleLookUp.TryGetValue(id.ToLower(), out var index))
			{
				return index;
			}

			return -1;
		}

		/// <summary>
		/// Resetting clears the internal reader's current index, so the next Seek reads the row
		/// again rather than returning earlier calls.
		/// </summary>
		private void OnCallChanged()
		{
			_internalProbesetReader?.Reset();
		}

		public void UpdateProbeset(string id, sbyte?[] newCalls)
		{
			_blobUpdater.UpdateProbeset(id, newCalls);
			OnCallChanged();
		}

		public void UpdateProbeset(BlobRowInfo info, sbyte?[] newCalls)
		{
			_blobUpdater.UpdateProbeset(info, newCalls);
			OnCallChanged();
		}

		public void RevertProbeset(string id)
		{
			_blobUpdater.RevertProbeset(id);
			OnCallChanged();
		}

		public sbyte[] GetOriginalCalls(string id)
		{
			return _blobUpdater.GetOriginalCalls(id);
		}

		public void RevertAll(Action<double> progressUpdated)
		{
			_blobUpdater.RevertAll(progressUpdated);
			OnCallChanged();
		}

		public bool HasChanged(string id)
		{
			return HasChanged(GetProbesetIndex(id));
		}

		public bool HasChanged(BlobRowInfo info)
		{
			// A negative index means the probeset was not found; it is reported as unchanged
			// without asking the updater.
			if (info.Index < 0)
			{
				return false;
			}

			return _blobUpdater.HasChanged(info.Index);
		}

		public void RevertSamples(Action<double> progressUpdated, params string[] sampleIDs)
		{
			_blobUpdater.RevertSamples(progressUpdated, sampleIDs);
			OnCallChanged();
		}
		public void RefreshHasChangedFlag(string id)
		{
			_blobUpdater.RefreshHasChangedFlag(id);
		}

		/// <summary>
		/// Readers and updater go first, then the stream, which is closed only when leaveOpen was
		/// false. Each field is nulled, so a repeated call skips it.
		/// </summary>
		public void Dispose()
		{
			if (_internalProbesetReader != null)
			{
				_internalProbesetReader.Dispose();
				_internalProbesetReader = null;
			}

			if (_internalSampleReader != null)
			{
				_internalSampleReader.Dispose();
				_internalSampleReader = null;
			}

			if (_blobUpdater != null)
			{
				_blobUpdater.Dispose();
				_blobUpdater = null;
			}

			if (_blobStream != null)
			{
				if (!_leaveOpen)
				{
					_blobStream.Dispose();
				}

				_blobStream = null;
			}
		}
	}
}
