/*
 * Locates one row in a blob by index and byte offset; AlleleDataSize is AlleleCount floats of four
 * bytes each, so 3 alleles take 12 bytes.
 */
namespace DataAccess.Interfaces
{
    public class BlobRowInfo
    {
        public BlobRowInfo(int index, long offset, int count)
        {
            Index = index;
            Offset = offset;
            AlleleCount = count;
        }
        public int Index { get; set; }
        public long Offset { get; set; }
        public int AlleleCount { get; set; }
        public int AlleleDataSize { get { return this.AlleleCount * sizeof(float); } }
    }
}
