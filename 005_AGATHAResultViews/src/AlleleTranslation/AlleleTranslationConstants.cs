namespace AGATHA_ResultViews.AlleleTranslation
{
    /// <summary>
    /// Keys of the profile settings that remember the last allele translation choices.
    /// </summary>
    internal static class AlleleTranslationConstants
    {
        public const string ConfigGroupKey = "AlleleTranslation";
        public const string LastAnnotKey = "LastAnnotationFile";
        public const string LastTranslationKey = "LastTranslationFile";
        public const string LastMetabolizerKey = "LastMetabolizerFile";
        public const string LastMarkerFilterKey = "LastMarkerFilter";
        public const string OutputRootFolderKey = "OutputRootFolder";
    }

    /// <summary>
    /// The translation program, the names of the parameters of its job order, and its temporary
    /// sample list.
    /// </summary>
    internal static class AlleleTranslationAlgConstants
    {
        public const string pgxTranslationExe = "apt-allele-translation.exe";
        public const string tmpSampleListName = "sample_filter_list.txt";

        public const string arglibFolder = "analysis-files-path";
        public const string argTranslation = "translation-file";
        public const string argMetabolizer = "metabolizer-file";
        public const string argMarkerList = "marker-list-file";
        public const string argAnnotFile = "annotation-file";
        public const string argTmpFolder = "temp-dir";
        public const string argExportName = "export-name";
        public const string argReportFilter = "first-named-haplotype-only";
        public const string argReultFolder = "result-dir";
        public const string argCnRegionCallsFile = "cn-region-calls-file";
        public const string argSampleAttribs = "sample-attributes-file";
        public const string sampleFilterFile = "sample-filter-file";
    }
}
