/*
 * Declares a single Initialize step that takes a Stream.
 */
using System.IO;

namespace DataAccess.Interfaces
{
    public interface IStreamInitialize
    {
        void Initialize(Stream stream);
    }
}
