namespace AGATHA_Resources
{
    /// <summary>
    /// Two values, of which the second can be replaced.
    /// </summary>
    public class Pair<T1, T2>
    {
        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; }

        public T2 Item2 { get; set; }
    }
}
