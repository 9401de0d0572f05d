using System.Collections.Generic;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Table reader for the matrix view of concordance. Initialize gives it the concordance set and
    /// the sample names.
    /// </summary>
    public interface IConcordanceMatrixReader : ITableReaderEx
    {
        /// <summary>
        /// Initializes the reader.
        /// </summary>
        /// <param name="concordanceSet">A collection of ConcordanceInfo.</param>
        /// <param name="sampleNames">A list of sample names for the table view.</param>
        void Initialize(ConcordanceSet concordanceSet, IList<string> sampleNames);
    }
}
