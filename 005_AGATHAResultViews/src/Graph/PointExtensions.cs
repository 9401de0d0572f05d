/*
 * Returns the squared distance between the two points; no square root is taken.
 */
using System;

namespace AGATHA_ResultViews.Graph
{
	public static class PointExtensions
	{
		public static Double DistanceTo(this System.Drawing.Point from, System.Windows.Point to)
		{
			return ((from.X - to.X) * (from.X - to.X)) + (((from.Y - to.Y) * (from.Y - to.Y)));
		}
	}
}
