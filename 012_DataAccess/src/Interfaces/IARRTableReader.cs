using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    /// <summary>
    /// Avoid to enumerate samples more than once.
    /// </summary>
    /// <seealso cref="DataAccess.Interfaces.ITableReader" />
    public interface IARRTableReader : ITableReader
    {
        /// <summary>
        /// Takes the samples once up front so that they do not need to be enumerated again.
        /// </summary>
        void Initialize(IEnumerable<SampleInfo> samples);
    }
}
