/*
 * Rewrites the per-sample call byte inside probeset rows of an open blob stream, and can put those
 * bytes back from a backup that holds one original call byte per sample. A flag per probeset
 * records whether its row was written since the backup; Init loads or creates the flags, and
 * Dispose saves them to the index part. Init must run before any update or revert, because it
 * creates the backup when absent and opens the backup stream that GetOriginalCalls reads. Row
 * widths vary with each probeset's allele data size, so the shared length fields are recomputed
 * for every row touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Interfaces;
using System.IO;

namespace DataAccess.Blob
{
    public class BlobUpdater : IDisposable
    {
        /// <summary>
        /// Opened by Init on the backup part and read by GetOriginalCalls; Dispose closes it.
        /// </summary>
        private Stream _originalCallStream;
        private readonly BlobSubfield _callField;
        /// <summary>
        /// Starts as the sum of all subfield lengths, then UpdateProbeset and RevertProbeset
        /// recompute it for each row they touch.
        /// </summary>
        private int _sampleByteLength; //bytes
        private long _rowByteLength; //bytes
        private readonly BlobReader _blobReader;
        /// <summary>
        /// One flag per probeset index, true when its row was written and may differ from the
        /// backup; Dispose persists it.
        /// </summary>
        private bool[] _changed;
        /// <summary>
        /// Sized in the constructor for the widest row, so UpdateProbeset can read any row into it
        /// without reallocating.
        /// </summary>
        private readonly byte[] _rowBytes; //for temporarily storing bytes of a probeset row
        /// <summary>
        /// Row info keyed by probeset index, so the index-based revert paths can find each row's
        /// offset and allele data size.
        /// </summary>
        private readonly Dictionary<long, BlobRowInfo> _indexedInfos;

        public event EventHandler<BlobProgressEventArgs> ProgressEventHandler;

        protected virtual void OnProgress(BlobProgressEventArgs e)
        {
            ProgressEventHandler?.Invoke(this, e);
        }

        private int OriginalFieldSizeTotal
        {
            get
            {
                return _blobReader.OriginalFieldSizeTotal;
            }
        }

        /// <summary>
        /// The blob must have a subfield named Call, matched ignoring case, or First throws. Max
        /// throws when the probeset lookup is empty, and Dictionary.Add throws if two probesets
        /// share an index.
        /// </summary>
        public BlobUpdater(BlobReader blobReader)
        {
            _blobReader = blobReader;
            _callField = _blobReader.SubFields.First(f => f.Name.Equals("Call", StringComparison.OrdinalIgnoreCase));
            _sampleByteLength = _blobReader.SubFields.Sum(s => s.Length);
            _rowByteLength = _blobReader.SampleCount * _sampleByteLength;
            _changed = new bool[_blobReader.ProbesetCount];
            _indexedInfos = new Dictionary<long, BlobRowInfo>();
            foreach (var rowInfo in blobReader.ProbesetLookUp)
            {
                _indexedInfos.Add(rowInfo.Value.Index, rowInfo.Value);
            }

            int maxAlleleCount = blobReader.ProbesetLookUp.Max(a => a.Value.AlleleCount);
            int alleleDataSize = maxAlleleCount*4; //as "int" is 4 bytes
            // Each sample takes its allele data plus the fixed fields. Example: a largest allele
            // count of 3 and fixed fields of 6 bytes give 12 + 6 = 18 bytes per sample, so 100
            // samples need an 1800-byte buffer.
            _rowBytes = new byte[(alleleDataSize + OriginalFieldSizeTotal) * blobReader.SampleCount];
        }

        /// <summary>
        /// Loads the changed flags, one Boolean per probeset, from the index part, or creates that
        /// part with every flag false. Only when the backup part is missing does it copy each row's
        /// call bytes into it in row reader order, one byte per sample, reporting progress on rows
        /// 0, 1000, 2000 and so on.
        /// </summary>
        public void Init()
        {
            if (_blobReader._analysisResult.PartExists(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin"))
            {
                using (BinaryReader br =
                    new BinaryReader(
                        new BufferedStream(_blobReader._analysisResult.GetStreamByName(
                            @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin",
                            FileMode.Open, FileAccess.Read))))
                {
                    for (int i = 0; i < _changed.Length; i++)
                    {
                        _changed[i] = br.ReadBoolean();
                    }
                }
            }
            else
            {
                using (BinaryWriter bw =
                    new BinaryWriter(
                        new BufferedStream(_blobReader._analysisResult.GetNewDestinationStream(
                            @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin",
                            FileMode.OpenOrCreate, FileAccess.ReadWrite))))
                {
                    for (int i = 0; i < _changed.Length; i++)
                    {
                        bw.Write(false);
                    }
                }
            }

            //create a backup of original calls, if it doesn't exist: we don't want to accidentally overwrite it.
            if (!_blobReader._analysisResult.PartExists(
                    @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin"))
            {
                using (Stream bw =
                    new BufferedStream(
                        _blobReader._analysisResult.GetNewDestinationStream(
                            @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin", FileMode.OpenOrCreate,
                            FileAccess.ReadWrite)))
                {
                    using (IProbesetRowReader source = _blobReader.GetProbesetRowReader())
                    {
                        byte[] buffer = new byte[_blobReader.SampleCount];
                        int rowCounter = 0;
                        while (source.MoveNext())
                        {
                            var row = source.Current;

                            for (int i = 0; i < _blobReader.SampleCount; i++)
                            {
                                buffer[i] = (byte) row.Samples[i].CallByte;
                            }

                            //write to stream
                            bw.Write(buffer, 0, buffer.Length);

                            if (rowCounter % 1000 == 0)
                            {
                                OnProgress(new BlobProgressEventArgs(_blobReader.ProbesetCount, rowCounter, "Backing up original calls..."));
                            }

                            rowCounter++;
                        }
                    }
                }

                // After the backup pass, the shared blob stream is rewound and the analysis result
                // is disconnected and reconnected before the backup part is opened below.
                _blobReader._blobStream.Seek(0, SeekOrigin.Begin);
                _blobReader._analysisResult.Disconnect();
                _blobReader._analysisResult.Connect();
            }

            // Opened read-write on every Init, whether the backup was just written or already
            // existed.
            _originalCallStream = new BufferedStream(
                _blobReader._analysisResult.GetStreamByName(
                    @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin", FileMode.Open, FileAccess.ReadWrite));
        }


        /// <summary>
        /// Did the content of the probeset at 'index' change?
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool HasChanged(int index)
        {
            // An index outside 0 to ProbesetCount - 1 throws IndexOutOfRangeException.
            return _changed[index];
        }


        /// <summary>
        /// Writes the call field ("byte") values in the file.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="newCalls"></param>
        public void UpdateProbeset(string id, sbyte?[] newCalls)
        {
            // A negative Index in the returned row info marks an unknown id, which the overload
            // below ignores.
            UpdateProbeset(_blobReader.GetProbesetIndex(id, false), newCalls);
        }

        /// <summary>
        /// Reads the whole row at rowInfo.Offset and sets each sample's call byte to the new value
        /// where that value is non-null and differs. The row is written back only if at least one
        /// byte changed, and then the probeset is flagged. A null entry leaves that sample's call
        /// as it is, and a row with no differences is not written and keeps its flag.
        /// </summary>
        public void UpdateProbeset(BlobRowInfo rowInfo, sbyte?[] newCalls)
        {
            if (rowInfo.Index < 0) return; //example row id: Blake2a:876w5e3


            if (_blobReader.SampleCount != newCalls.Length)
            {
                throw new Exception("newCalls' length must match sample count");
            }


            // Row width depends on this probeset's allele data size, so both lengths are
            // recomputed before the read.
            _sampleByteLength = rowInfo.AlleleDataSize + OriginalFieldSizeTotal;
            _rowByteLength = _sampleByteLength * _blobReader.SampleCount;


            _blobReader._blobStream.Seek(rowInfo.Offset, SeekOrigin.Begin);

            // A short read throws; any earlier updates are already in the stream by then, which
            // the message reflects.
            if (_blobReader._blobStream.Read(_rowBytes, 0, (int)_rowByteLength) != _rowByteLength)
            {
                throw new Exception("Unable to update the call(s). Call(s) may have been changed before this error. Please reopen Axiom Console Viewer to see if the problem has been resolved. If the problem persists it may be necessary to restart the system.");
            }


            int c = 0;
            for (int s = 0; s < newCalls.Length; s++)
            {
                // The call byte of sample s sits at that sample's start plus the call subfield's
                // offset. Example: 18-byte samples and a call offset of 2 put sample 3's call at
                // byte 56.
                int i = s * _sampleByteLength + _callField.Offset;

                if (newCalls[s] != null && _rowBytes[i] != newCalls[s].Value)
                {
                    _rowBytes[i] = (byte)newCalls[s];
                    c++;
                }
            }


            if (c == 0)
            {
                //nothing changed
                return;
            }


            _blobReader._blobStream.Seek(rowInfo.Offset, SeekOrigin.Begin);
            _blobReader._blobStream.Write(_rowBytes, 0, (int)_rowByteLength);
            // Set even when the new calls happen to match the backup; RefreshHasChangedFlag and
            // RevertSamples compare them again.
            _changed[rowInfo.Index] = true;
        }

        /// <summary>
        /// For every changed probeset, restores the backup calls of the given samples only and
        /// leaves edits to other samples in place. Sample ids that GetSampleIndex does not find are
        /// dropped, and if none are left it returns at once.
        /// </summary>
        public void RevertSamples(Action<double> progressUpdated, params string[] sampleIDs)
        {
            List<int> indexes = new List<int>(sampleIDs.Length);

            for (int j = 0; j < sampleIDs.Length; j++)
            {
                var index = _blobReader.GetSampleIndex(sampleIDs[j]);
                if (index >= 0)
                {
                    indexes.Add(index);
                }
            }

            if (indexes.Count <= 0)
            {
                return;
            }

            int sampleCount = _blobReader.SampleCount;

            // Progress is reported on every index that is a multiple of the rate: with 250000
            // probesets every 250th index. With fewer than 1000 probesets the rate becomes the
            // whole length, so only index 0 reports.
            int progressUpdateRate = _changed.Length/1000;
            double changedLenDouble = _changed.Length;

            if (progressUpdateRate <= 0)
            {
                progressUpdateRate = _changed.Length;
            }

            // Reused for each probeset; every entry is overwritten from the current row before
            // use.
            sbyte?[] calls = new sbyte?[sampleCount];
              
            for (int i = 0; i < _changed.Length; i++)
            {
                if (_changed[i])
                {
                    ProbesetRow row = _blobReader.GetProbesetRowByIndex(_indexedInfos[i]);

                    for (int j = 0; j < sampleCount; j++)
                    {
                        calls[j] = row.Samples[j].CallByte;
                    }

                    sbyte[] originals = GetOriginalCalls(i);

                    bool commitNeeded = false;

                    for (int j = 0; j < indexes.Count; j++)
                    {
                        int index = indexes[j];

                        if (calls[index] != originals[index])
                        {
                            commitNeeded = true;
                            calls[index] = originals[index];
                        }
                    }

                    if (commitNeeded)
                    {
                        // If restoring these samples makes the whole row equal the backup, the
                        // full revert also clears the flag; otherwise the row is rewritten and
                        // stays flagged.
                        if (AreSame(calls, originals))
                        {
                            RevertProbeset(i);
                        }
                        else
                        {
                            UpdateProbeset(_indexedInfos[i], calls);
                        }

                        // Progress is reported only for probesets that needed a write.
                        if (i%progressUpdateRate == 0)
                        {
                            progressUpdated?.Invoke(i/changedLenDouble);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// True only when the lengths match and every entry is non-null and equal; a single null
        /// makes it false.
        /// </summary>
        public static bool AreSame(sbyte?[] array1, sbyte[] array2)
        {
            if (array1.Length != array2.Length)
            {
                return false;
            }

            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] == null)
                {
                    return false;
                }

                if (array1[i].Value != array2[i])
                {
                    return false;
                }
            }

            return true;
        }

        public sbyte[] GetOriginalCalls(string id)
        {
            return GetOriginalCalls((long)_blobReader.GetProbesetIndex(id, true).Index);
        }

        /// <summary>
        /// Reads the backup bytes of one probeset, one byte per sample, from offset index *
        /// SampleCount * call field length. With a one-byte call field, row i starts at i *
        /// SampleCount, the layout Init writes. The bytes are cast to sbyte, so a stored 255 comes
        /// back as -1.
        /// </summary>
        public sbyte[] GetOriginalCalls(long index)
        {
            int sampleCount = _blobReader.SampleCount;
            int rowSize = sampleCount * _callField.Length;
            byte[] data = new byte[sampleCount];

            long offset = rowSize * index;

            _originalCallStream.Seek(offset, SeekOrigin.Begin);
            _originalCallStream.Read(data, 0, data.Length);

            return Array.ConvertAll(data, b => (sbyte)b);
        }

        /// <summary>
        /// Revert call values to original.
        /// </summary>
        /// <param name="id"></param>
        public void RevertProbeset(string id)
        {
            // A negative Index from an unknown id is ignored by the overload below.
            RevertProbeset(_blobReader.GetProbesetIndex(id, false).Index);
        }

        /// <summary>
        /// Revert call values to original.
        /// </summary>
        /// <param name="index"></param>
        public void RevertProbeset(int index)
        {
            if (index < 0) return; //example row id: Blake2a:876w5e3            

            // Only flagged rows are rewritten, so reverting an unflagged row does nothing even if
            // its bytes differ from the backup.
            if (!_changed[index])
            {
                return;
            }

            int sampleCount = _blobReader.SampleCount;

            var originals = GetOriginalCalls(index);

            var rowInfo = _indexedInfos[index];

            _sampleByteLength = rowInfo.AlleleDataSize + OriginalFieldSizeTotal;
            _rowByteLength = _sampleByteLength * _blobReader.SampleCount;

            long rowOffset = rowInfo.Offset;
            byte[] rowData = new byte[_rowByteLength]; //array size is fixed. row size differs from one probeset to another.

            _blobReader._blobStream.Seek(rowOffset, SeekOrigin.Begin);
            if (_blobReader._blobStream.Read(rowData, 0, rowData.Length) != _rowByteLength)
            {
                throw new Exception("Unable to update the call(s). Call(s) may have been changed before this error. Please reopen Axiom Console Viewer to see if the problem has been resolved. If the problem persists it may be necessary to restart the system.");
            }

            // Writes each sample's backup call into its call byte and leaves every other byte of
            // the row as it was read.
            for (int s = 0; s < sampleCount; s++)
            {
                rowData[s * _sampleByteLength + _callField.Offset] = (byte)originals[s];
            }

            _blobReader._blobStream.Seek(rowOffset, SeekOrigin.Begin);
            _blobReader._blobStream.Write(rowData, 0, rowData.Length);
            // Cleared because the row's calls now match the backup.
            _changed[index] = false;
        }

        /// <summary>
        /// Revert calls of all probesets to their original values.
        /// </summary>
        /// <param name="progressUpdated"></param>
        public void RevertAll(Action<double> progressUpdated)
        {
            // Uses the same progress rate as RevertSamples, but reports on every index that is a
            // multiple of the rate, changed or not, and sends a final 1 once all rows are done.
            int progressUpdateRate = _changed.Length/1000;
            double changedLenDouble = _changed.Length;

            if (progressUpdateRate <= 0)
            {
                progressUpdateRate = _changed.Length;
            }

            for (int i = 0; i < _changed.Length; i++)
            {
                if (_changed[i])
                {
                    RevertProbeset(i);
                }

                if (i%progressUpdateRate == 0)
                {
                    progressUpdated?.Invoke(i/changedLenDouble);
                }
            }

            progressUpdated?.Invoke(1);
        }

        /// <summary>
        /// Compare original and current calls.
        /// </summary>
        /// <param name="id"></param>
        public void RefreshHasChangedFlag(string id)
        {
            // Uses the one-argument GetProbesetIndex overload, whose result is checked for null as
            // well as for a negative Index; both cases return without touching any flag.
            var rowInfo = _blobReader.GetProbesetIndex(id);

            if (rowInfo == null || rowInfo.Index < 0)
            {
                return; //example row id: Blake2a:876w5e3            
            }

            sbyte?[] modifieds = new sbyte?[_blobReader.SampleCount];
            var row = _blobReader.GetProbesetRowByIndex(rowInfo);

            for (int j = 0; j < _blobReader.SampleCount; j++)
            {
                modifieds[j] = row.Samples[j].CallByte;
            }

            // The flag becomes true exactly when some current call differs from the backup.
            _changed[rowInfo.Index] = !AreSame(modifieds, GetOriginalCalls(rowInfo.Index));
        }

        /// <summary>
        /// Closes the backup stream, then writes the flags back over the index part, which must
        /// already exist because it is opened with FileMode.Open; Init creates it. Nulling _changed
        /// makes a second Dispose skip the write.
        /// </summary>
        public void Dispose()
        {
            if (_originalCallStream != null)
            {
                _originalCallStream.Dispose();
                _originalCallStream = null;
            }

            if (_changed != null)
            {
                using (BinaryWriter bw =
                    new BinaryWriter(
                        new BufferedStream(_blobReader._analysisResult.GetStreamByName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin",
                            FileMode.Open, FileAccess.Write))))
                {
                    for (int i = 0; i < _changed.Length; i++)
                    {
                        bw.Write(_changed[i]);
                    }
                }

                _changed = null;
            }
        }
    }
}
