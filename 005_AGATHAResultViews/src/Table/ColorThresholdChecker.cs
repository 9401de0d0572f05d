/*
 * Passes a string only when it exactly equals, case-sensitively, the ToString form of one of the
 * given colours; the result is always true or false, never null.
 */
using System.Linq;
using System.Windows.Media;

namespace AGATHA_ResultViews.Table
{
    public class ColorThresholdChecker : IThresholdChecker<string>
    {
        private readonly Color[] _supporteColors;
        public ColorThresholdChecker(Color[] supporteColors)
        {
           _supporteColors = supporteColors;
        }
        public bool? PassThreshold(string value)
        {
            return _supporteColors.Any(color => color.ToString().Equals(value));
        }
    }
}
