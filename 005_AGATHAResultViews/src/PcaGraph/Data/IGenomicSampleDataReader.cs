/*
 * Declares what the PCA graph needs in order to read per-sample genomic data. A samples reader
 * exposes samples keyed by name and markers keyed by integer. It loads segment data for a list of
 * string pairs, reporting through an IProgressReporter and observing a CancellationToken. It
 * returns log2 ratio values for one sample at a list of marker indices.
 */
using DataAccess.Hdf5;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    public interface ISamplesDataReader
    {
        IReadOnlyDictionary<string, ISample> Samples { get; }
        IReadOnlyDictionary<int, IMarker> Markers { get; }

        void Initialize();

        void ReadSegmentsData(List<KeyValuePair<string, string>> samples, IProgressReporter progressReporter, CancellationToken cancellationToken);

        double[] ReadSampleLog2Ratio(string sample, IReadOnlyList<int> indicies);        
    }

    public interface ISample
    {
        string SampleName { get; }

        string SampeDataSetName { get; }

        IReadOnlyList<ISegment> Segments { get; }
    }

    /// <summary>
    /// A progress reporter
    /// </summary>
    public interface IProgressReporter
    {
        void ReportProgress(string message, int currentStep, int totalSteps);
        void SetMessage(string message);
        void ShowIndicator(bool cancellationAvailable);
        void HideIndicator();

        /// <summary>
        /// A cancellation source will not be present
        /// </summary>
        CancellationTokenSource CancellationSource { get; }
    }

    /// <summary>
    /// Adds two operations to the HDF5 reader: listing data groups under a group name, with
    /// children by default, and reading a table limited to chosen column indexes.
    /// </summary>
    public interface IHdf5SegmentCopyNumberReader : IHdf5Reader
    {
        List<string> GetAllDataGroups(string groupName, bool withChildren = true);

        DataTable ReadDataSetWithSpecifiesColumns(string table, string tableName, List<int> columnIndexes);
    }
}
