/*
 * Plate formats by well count: 96 or 384 wells.
 */
namespace AGATHA_ResultViews.PlateView
{
    public enum PlateFormat
    {
        Plate96,
        Plate384
    }
}
