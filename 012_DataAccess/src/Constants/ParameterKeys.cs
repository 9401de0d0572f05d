/*
 * Gives C# names to the strings used as keys for plate and array attributes, tool parameters,
 * input and output files, threshold settings and run options. Most values are lowercase words
 * joined by hyphens, but a few use underscores, mixed case or a colon-separated prefix. The text,
 * not the C# name, is what gets matched, so each value must stay exactly as written. Being const,
 * the values are compiled into every referencing assembly, including SampleTableColumnKeys, which
 * reuses three of them.
 */
namespace DataAccess.Constants
{
    /**
	 * Keys used in Keyed lists
	 */
    public static class ParameterKeys
    {

        /// <summary>
        /// PLATE_BARCODE, WELL_POSITION and ARRAY_ID are also exposed as
        /// SampleTableColumnKeys.PlateBarcode, WellPosition and ArrayID. Editing one of these
        /// strings therefore renames the matching sample-table column as well. ARRAY_TYPE has no
        /// such alias.
        /// </summary>
        public const string PLATE_BARCODE = "zensaro-plate-barcode";
        public const string WELL_POSITION = "zensaro-plate-peg-wellposition";
        public const string ARRAY_TYPE = "zensaro-array-type";
        public const string ARRAY_ID = "zensaro-array-id";
        /// <summary>
        /// This key is underscore-separated, unlike the hyphenated keys around it.
        /// </summary>
        public const string SAMPLE_PATH = "sample_path";
        /// <summary>
        /// These six values are PascalCase or camelCase words rather than hyphenated keys, so their
        /// casing is part of the value and must not be normalised.
        /// </summary>
        public const string APTParameterSet = "ParameterSet";
        public const string APTParameterFile = "ParameterFile";
        public const string APTParameter = "Parameter";
        public const string APTParameters = "Parameters";
        public const string APTParamcurrentValue = "currentValue";
        public const string APTParamName = "name";
        public const string APTXmlFile = "xml-file";
        public const string APTArgFile = "arg-file";
        public const string CN_APTArgFile = "cn-arg-file";
        public const string CN_Util_APTArgFile = "cn-util-arg-file";
        /// <summary>
        /// This holds the same text as APTCnCovariateFile, so the two constants are interchangeable
        /// wherever a key is compared by value. Changing one without the other makes them address
        /// different entries.
        /// </summary>
        public const string CN_APTCovariateDataFile = "covariate-data-file";
        public const string APTAnalysisName = "analysis-name";
        /// <summary>
        /// The value is a node prefix, a colon, and then the text of APTCnReferenceFile. It is
        /// written out literally, so editing APTCnReferenceFile does not update it.
        /// </summary>
        public const string CNV_ReferenceFile = "apt-axiom-cnv-node:reference-file";


        public const string PS_APTArgFile = "ps-summarisation-arg-file";
        public const string APTControlFile = "controls-file";
        public const string APTGenderfile = "gender-file";
        public const string APTReadInbred = "read-inbred";
        public const string APTHintsFile = "genotypes";
        public const string APTSNPListFile = "probeset-ids";
        public const string APTModelsFile = "snp-priors-input-file";
        /// <summary>
        /// Worked example: "genotyping-node" + ":" + "snp-priors-input-file" (APTModelsFile) gives
        /// this value. APTSNPPosteriorsOutputFileWithNodeName has the same form with the
        /// posteriors-output key. Both are literals and do not follow changes to their unprefixed
        /// partners.
        /// </summary>
        public const string APTModelsFileWithNodeName = "genotyping-node:snp-priors-input-file";

        public const string APTMultiAllelepriorsFile = "multi-priors-input-file";
        /// <summary>
        /// Both values end in the same snp-priors-input-file tail under different node prefixes, so
        /// they name two separate entries.
        /// </summary>
        public const string APTMultiAlleleBGNodeModelsFile = "multi-allele-background-node:snp-priors-input-file";
        public const string APTMultiAllelePairwiseNodeModelsFile = "multi-allele-pairwise-node:snp-priors-input-file";

        public const string APTAnnotationFile = "annotation-file";
        public const string APTSNPPosteriorsOutputFile = "snp-posteriors-output-file";
        public const string APTSNPPosteriorsOutputFileWithNodeName = "genotyping-node:snp-posteriors-output-file";
        public const string APTSpecialSNPs = "special-snps";
        public const string APTReportfile = "report-file";
        public const string APT_genotype_frequency_file = "genotype-freq-file";
        public const string APT_summary_a5_output = "summary-a5-output";
        public const string APT_artifact_reduction_trustcheck = "artifact-reduction-trustcheck";
        /// <summary>
        /// This is the key above with "-output" inserted after "artifact-reduction", so it is a
        /// separate key.
        /// </summary>
        public const string APT_artifact_reduction_output_trustcheck = "artifact-reduction-output-trustcheck";
        public const string APT_summaries = "summaries";
        public const string ConcordanceRefFile = "concordance-ref-file";
        public const string FixedRegionCnCallsFile = "fixed-cn-region-calls-file";
        public const string APTCnReferenceFile = "reference-file";
        public const string APTCnRegionsFile = "cn-regions-file";
        public const string APTCnPriorsFile = "cn-priors-file";
        public const string APTCnCovariateFile = "covariate-data-file";

        /// <summary>
        /// The Threshold_ prefix exists only in the C# names, and the strings carry no such prefix.
        /// For example, Threshold_cr_cutoff is just "cr-cutoff", so a search for threshold keys by
        /// value cannot rely on it.
        /// </summary>
        public const string Threshold_cr_cutoff = "cr-cutoff";
        public const string Threshold_species_type = "species-type";
        public const string Threshold_fld_cutoff = "fld-cutoff";
        public const string Threshold_fld_XChr_cutoff = "fld-XChr-cut";
        public const string Threshold_het_so_cutoff = "het-so-cutoff";
        public const string Threshold_het_so_otv_cutoff = "het-so-otv-cutoff";
        public const string Threshold_hom_ro_1_cutoff = "hom-ro-1-cutoff";
        public const string Threshold_hom_ro_2_cutoff = "hom-ro-2-cutoff";
        public const string Threshold_hom_ro_3_cutoff = "hom-ro-3-cutoff";
        public const string Threshold_hom_ro = "hom-ro";
        public const string Threshold_hom_het = "hom-het";
        public const string Threshold_num_minor_allele_cutoff = "num-minor-allele-cutoff";
        public const string Threshold_priority_order = "priority-order";
        public const string Threshold_ps2_snp_file = "ps2snp-file";
        public const string Threshold_converted = "converted";

        /// <summary>
        /// Every value in this second threshold group starts with "min-" or "max-", for example
        /// "min-sample-count" and "max-plate-count".
        /// </summary>
        public const string Threshold_min_sample_count = "min-sample-count";
        public const string Threshold_min_cnqc_pass_rate = "min-cnqc-pass-rate";
        public const string Threshold_max_plate_count = "max-plate-count";
        public const string Threshold_max_scan_count = "max-scan-count";
        public const string Threshold_min_matched_samples_rate = "min-matched-samples-rate";
        public const string Threshold_min_matched_wells_rate = "min-matched-wells-rate";
        public const string Threshold_min_count_cn_state = "min-count-cn-state";
        public const string Threshold_max_confidence = "max-confidence";

        public const string Threshold_hm = "hm-threshold";

        public const string ChipType = "chip-type";
        public const string ArrayTypeVersion = "1";
        /// <summary>
        /// Here the C# names either swap the value's hyphens for underscores (batch_folder is
        /// "batch-folder") or drop them entirely (metricsfile is "metrics-file"), so search by
        /// value when tracing one.
        /// </summary>
        public const string metricsfile = "metrics-file";
        public const string multimetricsfile = "multi-metrics-file";
        public const string callfile = "call-file";
        public const string summaryfile = "summary-file";
        public const string inputsummaryfile = "input-summary-file";
        public const string posteriorfile = "posterior-file";
        public const string multipostiorfile = "multi-posterior-file";
        public const string usemultiallele = "use-multi-allele";
        public const string batch_folder = "batch-folder";
        public const string usesupplemental = "use-supplemental";
        public const string summaryTxtFormatfile = "use-text-format-summary-file";
        public const string Use_SSPs = "use-ssp";
        public const string Y_Restrict = "y-restrict";
        public const string min_genotype_freq_samples = "min-genotype-freq-samples";
        public const string genotype_p_value_cutoff = "genotype-p-value-cutoff";
        public const string do_rare_het_adjustment = "do-rare-het-adjustment";
        public const string do_plate_norm = "do-plate-norm";
        /// <summary>
        /// These are not simply "remote-" plus the existing values: each also pluralises its noun.
        /// For example, "call-file" becomes "remote-calls-file" and "multi-posterior-file" becomes
        /// "remote-multi-posteriors-file".
        /// </summary>
        public const string remote_calls_file = "remote-calls-file";
        public const string remote_posteriors_file = "remote-posteriors-file";
        public const string remote_multi_posteriors_file = "remote-multi-posteriors-file";
    }
}
