/*
 * Declares the sample table tab: its sample table view model and the commands its controls bind
 * to. The commands cover importing data, reanalysis, reverting, sample rescue and selecting by
 * plate or report. They also open views such as box plot, PCA, plate view, scatter plot, CN and
 * LOH segments, whole genome view, concordance and B allele frequency tests, and create a CN
 * reference.
 */
using AGATHA_Resources;
using System.Windows.Input;
using AGATHA_ResultViews.Graph;

namespace AGATHA_ResultViews.Table.SampleTable
{

    public interface ISampleTableTabVM : ITabVM
    {
        ICommand ImportArrCommand { get; }
        ICommand ImportSampleAttrCommand { get; }
        ICommand ReanalyzeCommand { get; }
        /// <summary>
        /// These two revert commands have setters, as do several show commands and
        /// CreateCNReferenceCommand, so they can be assigned after construction; the rest are
        /// get-only.
        /// </summary>
        ICommand RevertAllCommand { get; set; }
        ICommand RevertSelectedCommand { get; set; }
        ICommand SampleRescueCommand { get; }
        ICommand SelectByPlateCommand { get; }
        ICommand SelectReportCommand { get; }
        ICommand ShowBoxPlotCommand { get; }
        ICommand ShowCNSegmentsCommand { get; set; }
        ICommand ShowWholeGenomeViewCommand { get; set; }
        ICommand ShowConcordanceCommand { get; set; }
        ICommand ShowLOHSegmentsCommand { get; set; }
        ICommand ShowPcaCommand { get; }
        ICommand ShowPlateViewCommand { get; }
        ICommand ShowScatterPlotCommand { get; }
        ICommand ShowBAlleleFrequencyTestCommand { get; set; }
        ICommand CreateCNReferenceCommand { get; set; }        
       
        ISampleTableVM Table { get; }
        
    }
}
