using System.Collections.Generic;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// Table reader for the table view of concordance, initialized with a list of ConcordanceInfo
    /// and the settings.
    /// </summary>
    public interface IConcordanceTableReader : ITableReaderEx
    {
        /// <summary>
        /// Initializes the reader.
        /// </summary>
        /// <param name="infos">A list of concordance information.</param>
        /// <param name="concordanceSettings">A settings object that has settings of concordant calculation.</param>
        void Initialize(IList<ConcordanceInfo> infos, ConcordanceSettings concordanceSettings);
    }
}
