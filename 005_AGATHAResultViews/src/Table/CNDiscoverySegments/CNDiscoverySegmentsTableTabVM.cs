/*
 * Hosts the CN discovery segments table in a tab. The constructor gives the table view model the
 * sample table, the services and a segment reader resolved from the bootstrapper, then initializes
 * the table. Disposal releases the table first and then the base tab.
 */
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System.Windows;

namespace AGATHA_ResultViews.Table.CNDiscoverySegments
{
    public class CNDiscoverySegmentsTableTabVM : TabVM
    {
        public CNDiscoverySegmentsTableVM Table { get; private set; }

        public CNDiscoverySegmentsTableTabVM(
            ISampleTableVM sampleTableVM,
            IAnalysisResult analysisResult,
            IDialogService dialogService,
            IConfigurationService configurationService,
            ILibraryService libraryService,
            ILoggingService loggingService) : base("CN Discovery Segments Table")
        {
            Table = new CNDiscoverySegmentsTableVM(
                sampleTableVM,
                analysisResult,
                dialogService,
                configurationService,
                libraryService,
                Bootstrapper.Resolve<ICNDiscoverySegmentsTableReader>());
            Table.Initialize(false);
        }

        protected override FrameworkElement CreateView()
        {
            return new CNDiscoverySegmentsTableTabView();
        }

        protected override void OnDispose()
        {
            if (Table != null)
            {
                Table.Dispose();
                // Nulling the table makes a repeat disposal skip it.
                Table = null;
            }

            base.OnDispose();
        }
    }
}
