/*
 * Maps C# names to the dotted or underscored strings under which configuration parameters are
 * stored and read. Lookups go by the string, not the C# name, so renaming a constant is harmless,
 * while changing its text changes which entry is addressed. Each value is a const and is compiled
 * into every referencing assembly, so a changed string takes effect there only after a rebuild.
 */
namespace DataAccess.Constants
{
    /**
     * Keys used in config Parameters
     */

    public static class ConfigurationKeys
    {
        /// <summary>
        /// Most keys that hold folder locations share the "folders." prefix, but LastViewerFolder
        /// uses "last.viewer.folder", so a prefix match on "folders." would not include it.
        /// </summary>
        public const string AnalysisOutputPath = "folders.analysis.output";
        public const string LastBrowsedAnalysisOutputPath = "folders.analysis.browse";
        public const string LastUsedThresholdConfig = "last.threshold.config.file";
        public const string LastProfile = "last.profile";
        public const string LibraryFolder = "folders.library";
        public const string LastUseResultDirectory = "folders.last.result.directory";
        public const string ConcurrentWorkflowCount = "config.concurrent.workflow.count";
        public const string ExportFolder = "folders.export";
        public const string LastViewerFolder = "last.viewer.folder";
        public const string LastUsedAnalysisConfig = "last.analysis.config.file";

        // expanded stat for collapasible panel
        public const string ThresholdSampleQCExpanded = "threshold.sampleqc.expanded";
        /// <summary>
        /// The threshold group has four expanded-state keys and the analysis group has five,
        /// because only the analysis side has a genotyping entry.
        /// </summary>
        public const string ThresholdSNPQCExpanded = "threshold.snpqc.expanded";
        public const string ThresholdSupplementalExpanded = "threshold.supplemental.expanded";
        public const string ThresholdCopyNumberQCExpanded = "threshold.copynumberqc.expanded";

        public const string AnalysisSampleQCExpanded = "analysis.sampleqc.expanded";
        public const string AnalysisSNPQCExpanded = "analysis.snpqc.expanded";
        public const string AnalysisGenotypingExpanded = "analysis.genotyping.expanded";
        public const string AnalysisSupplementalExpanded = "analysis.supplemental.expanded";
        public const string AnalysisCopyNumberQCExpanded = "analysis.copynumberqc.expanded";

        /// <summary>
        /// GenericExpanded also sits under the "analysis." prefix, next to the analysis panel keys.
        /// </summary>
        public const string GenericExpanded = "analysis.generic.expanded";
        public const string LastUsedWorkflowMode = "last.workflow.mode";

        /// <summary>
        /// These three use underscores instead of dots, so they fall outside any dotted-prefix
        /// grouping of the keys above.
        /// </summary>
        public const string RSID_WARN_ENABLED = "rsid_warn_enabled";
        public const string ReduceGenotypingBatchSize = "reduce_gt_batch_size";
        public const string SaveSummaryInA5Format = "save_summary_in_a5_format";
    }

}
