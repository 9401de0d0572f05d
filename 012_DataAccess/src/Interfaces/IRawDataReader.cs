/*
 * Declares a disposable reader over call data indexed by probesets and samples. Probeset rows are
 * found by ID or by BlobRowInfo, and samples by ID or by integer index. Calls can be edited,
 * checked for changes and reverted.
 */
using System;

namespace DataAccess.Interfaces
{
    public interface IRawDataReader : IDisposable
    {
        IProbesetRowReader GetProbesetRowReader();

        ProbesetRow GetProbesetRowByID(string id);
        ProbesetRow GetProbesetRowByIndex(BlobRowInfo info);
        SampleColumn GetSampleByID(string id);

        ISampleColumnReader GetSampleReader();

        BlobRowInfo GetProbesetIndex(string id);

        int GetSampleIndex(string id);

        int SampleCount { get; }
        int ProbesetCount { get; }

        string[] ProbesetIDs { get; }
        string[] SampleIDs { get; }

        /// <summary>
        /// Edits take nullable sbyte calls, while GetOriginalCalls returns non-nullable sbytes.
        /// </summary>
        void UpdateProbeset(string id, sbyte?[] newCalls);
        void UpdateProbeset(BlobRowInfo info, sbyte?[] newCalls);
        void RevertProbeset(string id);

        /// <summary>
        /// Both revert methods report their progress as a double through the callback.
        /// </summary>
        void RevertSamples(Action<double> progressUpdated, params string[] sampleIDs);
        void RevertAll(Action<double> progressUpdated);

        bool HasChanged(string id);
        bool HasChanged(BlobRowInfo info);

        sbyte[] GetOriginalCalls(string id);

        void RefreshHasChangedFlag(string id);

        bool DoUpdate { get; set; }
    }
}
