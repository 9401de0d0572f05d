/*
 * Holds the command-line flag strings for the export executable named by exportExeFile, plus the
 * log file extension. Every flag except argSuitcaseFile starts with a space, so flags and values
 * can be concatenated without added separators.
 */
namespace AGATHA_ResultViews.FormatResults.GenotypeExport
{
    public static class FormatResultsConstants
    {
        /// <summary>
        /// Has no leading space because it opens the argument string; e.g. argSuitcaseFile + "b" +
        /// argLogFile + "x.log" gives "--batch-folder b --log-file x.log".
        /// </summary>
        public const string argSuitcaseFile = "--batch-folder ";
        public const string argLogFile = " --log-file ";
        public const string argTxtFile = " --export-txt-file ";
        public const string argVcfFile = " --export-vcf-file ";
        public const string argPlinkFile = " --export-plink-file ";
        public const string argPlinkTFile = " --export-plinkt-file ";
        public const string argSnpListFile = " --snp-list-file ";

        /// <summary>
        /// These first three lack a trailing space, unlike argCallFormat, so text appended right
        /// after one would run into the flag name.
        /// </summary>
        public const string argConfidence = " --export-confidence";
        public const string argLogRatio = " --export-log-ratio";
        public const string argStrength = " --export-strength";
        public const string argCallFormat = " --export-call-format ";

        public const string argAnnotFile = " --annotation-file ";
        public const string argAnnotColumns = " --annotation-columns ";
        public const string argPedigreeFile = " --pedigree-file ";
        public const string argSnpIdentifier = " --snp-identifier-column ";

        /// <summary>
        /// Not a flag; a file extension with its leading dot.
        /// </summary>
        public const string logExtension = ".log";
        public const string argCnRegionCallsFile = " --cn-region-calls-file ";

        public const string argEnableDivider = " --enable-divider ";
        public const string argCallsFile = " --calls-file ";
        /// <summary>
        /// Not a flag; the executable file name itself.
        /// </summary>
        public const string exportExeFile = "apt-format-result.exe";

        public const string samplesFilterOnly = " --sample-filter-file ";
        public const string sampleAltName = " --sample-attributes-file ";
        public const string sampleAltNameUsed = " --export-alternate-sample-names";
        public const string altProbesetName = " --export-alternate-probeset-ids ";
        public const string argSortByChrpos = " --plink-sort-by-chrpos";
        public const string argAddtionalSNPInfo = " --additional-snp-information-file ";
        public const string argExportSingleSamplePerFile = " --export-single-samples ";
        public const string argChrShortName = " --export-chr-shortname ";
        public const string argPsPerformanceQc = " --ps-performance-qc ";
        public const string argStandardChrOnly = " --exclude-unknown-chr ";
    }
}
