/*
 * View model that keeps the very sample collection it is given, so changes to items are seen by
 * whoever supplied it.
 */
using System.Collections.ObjectModel;
using AGATHA_ResultViews.CNPlot.Model;
using AGATHA_Resources;

namespace AGATHA_ResultViews.CNPlot
{
    public class FilterSampleFilesVm : DisposableVM
    {
        public ObservableCollection<FilterSampleFileModel> Samples { get; set; }

        public FilterSampleFilesVm(ObservableCollection<FilterSampleFileModel> samples)
        {
            Samples = samples;
        }
    }
}
