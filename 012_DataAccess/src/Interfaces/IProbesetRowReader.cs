/*
 * Enumerates ProbesetRow items and can reposition itself to a BlobRowInfo through Seek.
 */
using System.Collections.Generic;

namespace DataAccess.Interfaces
{
    public interface IProbesetRowReader: IEnumerator<ProbesetRow>
    {
        void Seek(BlobRowInfo info);
    }
}
