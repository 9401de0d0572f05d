/*
 * Closes the generic selectable track control over WGVSegment items.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSegmentTrackControl : WGVSelectableTrackControl<WGVSegment> { }
}
