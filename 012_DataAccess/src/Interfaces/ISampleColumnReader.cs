/*
 * Enumerates SampleColumn items and can jump to an integer position through Seek.
 */
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public interface ISampleColumnReader: IEnumerator<SampleColumn>
    {
        void Seek(int index);
    }
}
