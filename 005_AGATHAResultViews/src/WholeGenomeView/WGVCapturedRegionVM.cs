/*
 * Holds one nullable genomic location on a BaseVM view model, using a plain auto-property setter.
 */
namespace AGATHA_ResultViews.WholeGenomeView
{
    using AGATHA_Resources;
    using AGATHA_ResultViews.WholeGenomeView.Lib;

    public class WGVCapturedRegionVM : BaseVM
    {
        public GenomicLocation? CapturedLocation
        {
            get;
            set;
        }
    }
}
