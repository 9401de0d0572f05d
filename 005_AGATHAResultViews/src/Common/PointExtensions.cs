namespace AGATHA_ResultViews.Common
{
    public class PointExtensions<T>
    {
        /// <summary>
        /// Returns the squared distance between an integer drawing point and a WPF point, which
        /// avoids a square root.
        /// </summary>
        public double GetDistanceSq(System.Drawing.Point p1, System.Windows.Point p2)
        {
            return (p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y);
        }
    }
}
