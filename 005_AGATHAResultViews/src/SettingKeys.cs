/*
 * Holds the key texts for viewer settings. Most keys are built by prefixing ViewerKey and a dot,
 * so SampleTableKey is "Viewer.SampleTable". Constants ending in SubKey begin with a dot and are
 * appended to a table key, e.g. SampleTableKey + TableViewConfigSubKey gives
 * "Viewer.SampleTable.TableViewConfig". Other groups cover split view layout, cluster graph
 * models, concordance options, whole genome view options, session metadata and detail view
 * sub-configurations. Values are literal texts, so editing one changes the text looked up, not
 * just the constant name.
 */
namespace AGATHA_ResultViews
{
    public static class SettingKeys
    {
        public const string ViewerKey = "Viewer";
        /// <summary>
        /// Per-table base keys; each is combined with the Table…SubKey suffixes below to form one
        /// key per table and option.
        /// </summary>
        public const string SampleTableKey = ViewerKey + ".SampleTable";
        public const string CNSummaryTableKey = ViewerKey + ".CNSummaryTable";
        public const string CNRegionQCTableKey = ViewerKey + ".CNRegionQCTable";
        public const string CNSegmentsTableKey = ViewerKey + ".CNSegmentsTable";
        public const string LOHSegmentsTableKey = ViewerKey + ".LOHSegmentsTable";
        public const string MegaRegionCNPlotTableKey = ViewerKey + ".MegaRegionCNPlotTable";
        public const string SNPSummaryTableKey = ViewerKey + ".SNPSummaryTable";
        public const string ConcordanceTableKey = ViewerKey + ".ConcordanceTable";
        public const string ConcordanceMatrixKey = ViewerKey + ".ConcordanceMatrix";
        public const string BAlleleFrequencyTestTableKey = ViewerKey + ".BAlleleFrequencyTestTable";
        /// <summary>
        /// Suffixes starting with a dot; e.g. CNSummaryTableKey + TableShowFilteredOnlySubKey gives
        /// "Viewer.CNSummaryTable.TableShowFilteredOnly".
        /// </summary>
        public const string TableViewConfigSubKey = ".TableViewConfig";
        public const string TableShowFilteredOnlySubKey = ".TableShowFilteredOnly";
        public const string TableLastRowSelectionSubKey = ".TableLastRowSelection";

        /// <summary>
        /// Layout keys for the split view and the widths and heights of its two columns and rows.
        /// </summary>
        public const string SplitViewKey = ViewerKey + ".SplitView";
        public const string Col1Width = ViewerKey + ".Col1Width";
        public const string Col2Width = ViewerKey + ".Col2Width";
        public const string Row1Height = ViewerKey + ".Row1Height";
        public const string Row2Height = ViewerKey + ".Row2Height";
        public const string ActiveTabs = ViewerKey + ".ActiveTabs";
        /// <summary>
        /// Spells out the same "Viewer.SNPSummaryTable" text that SNPSummaryTableKey yields, plus
        /// ".Annotation", rather than building on that constant, so a change to one does not carry
        /// to the other.
        /// </summary>
        public const string SNPSummaryTableAnnotationKey = ViewerKey + ".SNPSummaryTable.Annotation";

        /// <summary>
        /// Keys for the cluster graph's prior model, posterior model and special SNP choices, and
        /// the last SNP list and X and Y columns picked.
        /// </summary>
        public const string ClusterGraphPriorModel = ViewerKey + ".ClusterGraph.PriorModel";
        public const string ClusterGraphPosteriorModel = ViewerKey + ".ClusterGraph.PosteriorModel";
        public const string ClusterGraphSpecialSNPs = ViewerKey + ".ClusterGraph.SpecialSNPs";
        public const string LastUsedSNPList = ViewerKey + ".LastUsedSNPList";
        public const string LastPickedColumnX = ViewerKey + ".LastPickedColumnX";
        public const string LastPickedColumnY = ViewerKey + ".LastPickedColumnY";

        public const string LastUsePlateNameCheckboxState = "Viever.LastUsePlateNameCheckboxState";

        public const string GraphTabSettings = ViewerKey + ".GraphTabSettings";

        public const string TableColumnColorSettings = ViewerKey + ".TableColumnColorSettings";

        /// <summary>
        /// Dot-prefixed suffixes for concordance options, thresholds and the low, middle and high
        /// colours; each needs a parent key in front.
        /// </summary>
        public const string ConcordanceCompareTypeSubKey = ".ConcordanceCompareType";
        public const string SNPModeSubKey = ".SNPMode";
        public const string ReferenceFileSubKey = ".ReferenceFile";
        public const string ConcordanceViewTypeSubKey = ".ConcordanceViewType";
        public const string LowThresholdSubKey = ".LowThreshold";
        public const string HighThresholdSubKey = ".HighThreshold";
        public const string LowColorSubKey = ".LowColor";
        public const string MiddleColorSubKey = ".MiddleColor";
        public const string HighColorSubKey = ".HighColor";

        /// <summary>
        /// Whole genome view options, each a full key under "Viewer.WholeGenomeView.".
        /// </summary>
        public const string WholeGenomeViewNAGAAnnotationKey = ViewerKey + ".WholeGenomeView.NAGAAnnotation";
        public const string WholeGenomeViewColorMode = ViewerKey + ".WholeGenomeView.ColorMode";
        public const string WholeGenomeViewSortMode = ViewerKey + ".WholeGenomeView.SortMode";
        public const string WholeGenomeViewShowCytobands = ViewerKey + ".WholeGenomeView.ShowCytoband";
        public const string WholeGenomeViewColorChromosomeBackground = ViewerKey + ".WholeGenomeView.ColorChromosomeBackground";
        public const string WholeGenomeViewFrozenPanelHeight = ViewerKey + ".WholeGenomeView.FrozenPanelHeight";
        public const string WholeGenomeViewShowToolTip = ViewerKey + ".WholeGenomeView.ShowToolTip";
        public const string WholeGenomeViewNumberOfDisplaySamples = ViewerKey + ".WholeGenomeView.NumberOfDisplaySamples";

        /// <summary>
        /// Ends with a dot: a data type name follows it, then one of the dot-prefixed suffixes
        /// below, giving "Viewer.WholeGenomeView.DataType." + name + ".Height".
        /// </summary>
        public const string WholeGenomeViewDataTypeConfig = ViewerKey + ".WholeGenomeView.DataType.";
        public const string WholeGenomeViewDataTypeHeight = ".Height";
        public const string WholeGenomeViewDataTypeIsVisible = ".IsVisible";
        public const string WholeGenomeViewDataTypeIsExpanded = ".IsExpanded";
        public const string WholeGenomeViewDataTypeColor1 = ".Color1";
        public const string WholeGenomeViewDataTypeColor2 = ".Color2";
        public const string WholeGenomeViewDataTypeAutoScale = ".AutoScale";
        public const string WholeGenomeViewDataTypeCustomRangeY = ".CustomRangeY";
        public const string WholeGenomeViewDataTypeDisplayIndex = ".DisplayIndex";
        public const string WholeGenomeViewDataTypeIsFrozen = ".IsFrozen";
        public const string WholeGenomeViewDataTypeUsePercentage = ".UsePercentage";

        /// <summary>
        /// Bare names with no ViewerKey prefix, unlike the histogram segment table keys further
        /// down.
        /// </summary>
        public const string WholeGenomeViewHistogramCNGain = "CNGainHistogram";
        public const string WholeGenomeViewHistogramCNLoss = "CNLossHistogram";
        public const string WholeGenomeViewHistogramLOH = "LOHHistogram";

        /// <summary>
        /// Keys for facts recorded when a session was created: file, OS and assembly versions, OS
        /// language and user.
        /// </summary>
        public const string SessionCreatedFileVersion = ViewerKey + ".Session.CreatedFileVersion";
        public const string SessionCreatedOSVersion = ViewerKey + ".Session.CreatedOSVersion";
        public const string SessionCreatedOSLanguage = ViewerKey + ".Session.CreatedOSLanguage";
        public const string SessionCreatedAssemblyVersion = ViewerKey + ".Session.CreatedAssemblyVersion";
        public const string SessionCreatedUser = ViewerKey + ".Session.CreatedUser";

        /// <summary>
        /// Detail view sub-configuration names, also without the ViewerKey prefix.
        /// </summary>
        public const string DetailView_SubConfig = "DetailView_SubConfig";
        public const string DetailView_WGVSubConfig = "DetailView_WGVSubConfig";
        public const string DetailView_SampleTableTabSubConfig = "DetailView_SampleTableTabSubConfig";
        public const string DetailView_RegionFileTabSubConfig = "DetailView_RegionFileTabSubConfig";

        /// <summary>
        /// Full keys for the CN gain, CN loss and LOH histogram segment tables.
        /// </summary>
        public const string WholeGenomeViewHistogram_CNGainSegmentTable = ViewerKey + ".WholeGenomeView.Histogram.CNGainSegmentTable";
        public const string WholeGenomeViewHistogram_CNLossSegmentTable = ViewerKey + ".WholeGenomeView.Histogram.CNLossSegmentTable";
        public const string WholeGenomeViewHistogram_LOHSegmentTable = ViewerKey + ".WholeGenomeView.Histogram.LOHSegmentTable";

        /// <summary>
        /// A prefix ending in an underscore, so a name is appended directly after it.
        /// </summary>
        public const string CustomGraph_SubConfigPrefix = "CustomGraph_SubConfig_";     // do not rename please

        /// <summary>
        /// Bare sub-configuration names without the ViewerKey prefix.
        /// </summary>
        public const string RegionFileTable_SubConfig = "RegionFileTable_SubConfig";
        public const string RegionEntryTable_subConfig = "RegionEntryTable_subConfig";
    }
}
