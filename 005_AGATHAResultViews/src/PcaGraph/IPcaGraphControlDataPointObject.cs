using System.ComponentModel;

namespace AGATHA_ResultViews.PcaGraph
{
    /// <summary>
    /// A data point object that the PcaGraphControl/PcaGraphCanvas knows how to interact with
    /// </summary>
    public interface IPcaGraphControlDataPointObject : INotifyPropertyChanged
    {
        bool IsSelected { get; }

        /// <summary>
        /// Returns the value of the named attribute, which is used for grouping or coloring points.
        /// </summary>
        string GetAttributeValue(string attribute);
    }

    /// <summary>
    /// A data point object that the PcaGraphControl/PcaGraphCanvas knows how to interact with.  
    /// T is the class that is actually storing the data.
    /// </summary>
    public interface IPcaGraphControlDataPointObject<T> : IPcaGraphControlDataPointObject
    {        
        /// <summary>
        /// The underlying object that holds the data.
        /// </summary>
        T Item { get; }
    }
}
