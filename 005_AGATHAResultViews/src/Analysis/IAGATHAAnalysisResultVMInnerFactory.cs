/*
 * Declares the inner factory that builds each tab and helper view model of an analysis result
 * view. The analysis result and its view model sit in settable properties beside the builders.
 * Several builders take view models made by others, so a caller has to create those first. The
 * sample table tab comes before the SNP summary tab, and both come before the summary. The SNP
 * summary table, sample table and cluster models come before a cluster graph.
 */
using AGATHA_ResultViews.ClusterGraph;
using AGATHA_ResultViews.PcaGraph;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.BAlleleFrequency;
using AGATHA_ResultViews.Table.CNRegionQC;
using AGATHA_ResultViews.Table.CNSummary;
using AGATHA_ResultViews.Table.SampleTable;
using AGATHA_ResultViews.Table.SNPSummary;
using AGATHA_ResultViews.Summary;
using DataAccess.Services;
using AGATHA_ResultViews.ExternalTools;

namespace AGATHA_ResultViews.Analysis
{
    public interface IAGATHAAnalysisResultVMInnerFactory
    {
        IAnalysisResult AnalysisResult { get; set; }
        AnalysisResultVM AnalysisResultVM { get; set; }

        IExternalToolsVM GetExternalToolsVM(
            string appTag
            );

        ISampleTableTabVM GetSampleTableTabVM();

        CNSummaryTableTabVM GetCNSummaryTableTabVM(
            ISampleTableVM sampleTableVM
            );

        CNRegionQCTableTabVM GetCNRegionQCTableTabVM();

        SNPSummaryTabVM GetSNPSummaryTabVM(
            ISampleTableTabVM sampleTableTabVM
            );

        SummaryVM GetSummaryVM(
            ISampleTableTabVM sampleTableTabVM,
            SNPSummaryTabVM snpSummaryTabVM);

        IClusterModelsVM GetClusterModelsVM();

        ClusterGraphVM GetClusterGraphVM(
            ISNPSummaryTableVM snpSummaryTable,
            ITableVM sampleTable,
            IClusterModelsVM clusterModels,
            bool isDefault);

        IHdf5SegmentCopyNumberReader GetHdf5SegmentCopyNumberReader();

        BAlleleFrequencyTestTableTabVM GetBAlleleFrequencyTestTabVM();
    }
}
