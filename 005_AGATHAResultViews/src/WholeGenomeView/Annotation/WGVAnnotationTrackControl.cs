/*
 * Selectable track of WGVAnnotation items whose Background is null.
 */
namespace AGATHA_ResultViews.WholeGenomeView.Annotation;

public class WGVAnnotationTrackControl : WGVSelectableTrackControl<WGVAnnotation>
{
    public WGVAnnotationTrackControl()
    {
        this.Background = null;
    }
}
