/*
 * Immutable holder that pairs a reference-type data item with two x and two y integer coordinates,
 * all set by the constructor and exposed read-only.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    public class SelectableItemInfo<T> where T : class
    {
        public int X1 { get; }

        public int X2 { get; }

        public int Y1 { get; }

        public int Y2 { get; }

        public T Data { get; }

        public SelectableItemInfo(int x1, int x2, int y1, int y2, T data)
        {
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
            Data = data;
        }
    }
}
