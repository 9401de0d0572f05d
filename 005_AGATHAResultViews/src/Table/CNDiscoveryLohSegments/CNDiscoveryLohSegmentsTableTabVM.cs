/*
 * A tab titled "LOH Segments Table" that owns a CNDiscoveryLohSegmentsTableVM, built from the
 * passed services and a reader resolved through the Bootstrapper. It initializes the view model at
 * once and disposes it together with the tab.
 */
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System.Windows;

namespace AGATHA_ResultViews.Table.CNDiscoveryLohSegments
{
    public class CNDiscoveryLohSegmentsTableTabVM : TabVM
    {
        public CNDiscoveryLohSegmentsTableVM Table { get; private set; }

        public CNDiscoveryLohSegmentsTableTabVM(ISampleTableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService, ILibraryService libraryService) :
            base("LOH Segments Table")
        {
            Table = new CNDiscoveryLohSegmentsTableVM(sampleTableVM, analysisResult, dialogService, configurationService, libraryService, Bootstrapper.Resolve<ICNDiscoveryLohSegmentsTableReader>());
            Table.Initialize(false);
        }

        protected override FrameworkElement CreateView()
        {
            return new CNDiscoveryLohSegmentsTableTabView();
        }

        /// <summary>
        /// Table is cleared after disposal, so a repeated dispose call skips it.
        /// </summary>
        protected override void OnDispose()
        {
            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }

            base.OnDispose();
        }
    }
}
