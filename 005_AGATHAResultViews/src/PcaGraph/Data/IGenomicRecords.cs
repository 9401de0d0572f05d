using AGATHA_ResultViews.PcaGraph.Data;

namespace AGATHA_ResultViews.PcaGraph.Data
{
    /// <summary>
    /// One probeset position on a chromosome.
    /// </summary>
    public interface IMarker
    {
        /// <summary>
        /// Index keys the Markers dictionary of ISamplesDataReader.
        /// </summary>
        int Index { get; }
        string Chr { get; }

        int Position { get; }

        string ProbesetId { get; }
    }

    public interface IChromosome
    {
        int Index { get; }
        string Chr { get; }
        string Display { get; }
    }

    /// <summary>
    /// One segment with its copy number state and the state expected for it.
    /// </summary>
    public interface ISegment : ISpan
    {
        string Chr { get; }
        int Start { get; }
        int End { get; }
        int State { get; }
        int Expected { get; }        
    }

    /// <summary>
    /// Integer range with overlap tests.
    /// </summary>
    public interface ISpan
    {
        int Min { get; }
        int Max { get; }

        /// <summary>
        /// Returns true if the input point is overlapping with this span.
        /// </summary>
        bool IsOverlapPoint(int location);

        /// <summary>
        /// Returns true if the input full valued range is overlapping with teh valued range of this span
        /// </summary>
        bool IsOverlapMinMax(int min, int max);

        /// <summary>
        /// Returns true if the input valued range is contained withing the range valued range of this span.
        /// </summary>
        bool Contains(ISpan s);
    }
}
