/*
 * Hosts the batch allele consistency table in a tab. The constructor builds the table view model
 * over the analysis result and initializes it at once, CreateView supplies the tab's view, and
 * disposal releases the table before the base tab cleans up.
 */
using AGATHA_Resources;
using DataAccess.Services;
using System.Windows;

namespace AGATHA_ResultViews.Table.BAlleleFrequency
{
    public class BAlleleFrequencyTestTableTabVM : TabVM
    {
        public BAlleleFrequencyTestTableVM Table { get; private set; }

        public BAlleleFrequencyTestTableTabVM(
            IAnalysisResult analysisResult,
            IDialogService dialogService,
            IConfigurationService configurationService,
            ILibraryService libraryService) : base("Batch Allele Consistency")
        {
            Table = new BAlleleFrequencyTestTableVM(analysisResult, dialogService, configurationService, libraryService);
            Table.Initialize(true);
        }

        protected override FrameworkElement CreateView()
        {
            return new BAlleleFrequencyTestTableTabView();
        }

        protected override void OnDispose()
        {
            if (Table != null)
            {
                Table.Dispose();
                // Clearing the reference makes a repeat dispose skip the table, because the null
                // check above guards it.
                Table = null;
            }

            base.OnDispose();
        }
    }
}
