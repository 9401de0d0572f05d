namespace DataAccess.Constants
{
    /// <summary>
    /// Contains constants that refer to suitcase folder and file names.
    /// </summary>
    public static class SuitcaseConstants
    {
        /// <summary>
        /// Cn region normal report
        /// </summary>
        public const string CN_REGION_NORMAL_REPORT = "CNRef\\cnregion.normal_report.txt";

        /// <summary>
        /// The cn ref cel report
        /// </summary>
        public const string CN_REF_CEL_FILES = "CNRef\\cn_ref_cel_files.txt";

        /// <summary>
        /// The GT suitcase temporary file "analysis_category" value
        /// </summary>
        public const string ANALYSIS_CATEGORY = "cn_gt";

        /// <summary>
        /// The cnvmix suitcase temporary file "analysis_category" value
        /// </summary>
        public const string CNVMIX_ANALYSIS_CATEGORY = "cnvmix_gt";

        /// <summary>
        /// The GT suitcase temporary file "analysis_category" value
        /// </summary>
        public const string CARRIER_SCREENING_ANALYSIS_CATEGORY = "cn_gt_2";

        /// <summary>
        /// The cnvmix suitcase temporary file "analysis_category" value
        /// </summary>
        public const string CNVMIX_CARRIER_SCREENING_ANALYSIS_CATEGORY = "cnvmix_gt_2";

        /// <summary>
        /// The name of the data folder in a suitcase
        /// </summary>
        public const string AXIOM_DATA_FOLDER = "AxiomAnalysisSuiteData";

        /// <summary>
        /// The name of the SNP Polisher data folder in a suitcase
        /// </summary>
        public const string SNP_POLISHER_DATA_FOLDER = "SNPolisher";

        /// <summary>
        /// The name of the OTV Caller data folder in a suitcase
        /// </summary>
        public const string OTV_CALLER__DATA_FOLDER = "OTV_Caller";

        /// <summary>
        /// The name of the QC folder in a suitcase
        /// </summary>
        public const string QC_DATA_FOLDER = "QC";

        /// <summary>
        /// The name of the Temp folder in a suitcase
        /// </summary>
        public const string BATCH_TEMP_FOLDER = "Temp";

        /// <summary>
        /// The name of the Log folder in a suitcase
        /// </summary>
        public const string BATCH_LOGS_FOLDER = "Logs";

        /// <summary>
        /// The name of the folder where Subset QC files are placed in a suitcase
        /// </summary>
        public const string PS_SUPPLEMENTAL_DATA_FOLDER = "PsClassificationSupplemental";

        /// <summary>
        /// The name of the CN Data folder in a suitcase
        /// </summary>
        public const string CN_DATA_FOLDER = "CNData";

        /// <summary>
        /// The name of the Plate Norm folder in a suitcase
        /// </summary>
        public const string PLATE_NORM_FOLDER = "PlateNorm";

        /// <summary>
        /// The name of the file containing batch info in a suitcase
        /// </summary>
        public const string BATCH_INFO = $"{AXIOM_DATA_FOLDER}\\batch_info.xml";

        /// <summary>
        /// The name of the file containing analysis configuration
        /// </summary>
        public const string ANALYSIS_CONFIGURATION = $"{AXIOM_DATA_FOLDER}\\AnalysisConfiguration.analysis_settings";

        /// <summary>
        /// The name of the file containing threshold configuration
        /// </summary>
        public const string THRESHOLD_CONFIGURATION = $"{AXIOM_DATA_FOLDER}\\AnalysisConfiguration.threshold_settings";

        /// <summary>
        /// The name of the file containing sample info that was used as input
        /// </summary>
        public const string SAMPLE_INFO = $"{AXIOM_DATA_FOLDER}\\sample_info.txt";

        /// <summary>
        /// The name of the file containing sample info that was used as input
        /// </summary>
        public const string SAMPLE_INFO_BIN = $"{AXIOM_DATA_FOLDER}\\sample_info.bin";

        /// <summary>
        /// The name of the file containing the Plate QC summary 
        /// </summary>
        public const string PLATE_QC_SUMMARY = $"{QC_DATA_FOLDER}\\Plate_QCSummary.txt";

        /// <summary>
        /// The name of the file containing the SNP QC summary 
        /// </summary>
        public const string SNP_QC_SUMMARY = $"{QC_DATA_FOLDER}\\SNP_QCSummary.txt";

        /// <summary>
        /// The name of the file containing the PlateQCDetails
        /// </summary>
        public const string PLATE_QC_DETAILS = $"{QC_DATA_FOLDER}\\PlateQCDetails.txt";

        /// <summary>
        /// The name of the file containing the analysis QC summary 
        /// </summary>
        public const string ANALYSIS_QC_SUMMARY = $"{QC_DATA_FOLDER}\\Analysis_QCSummary.txt";

        /// <summary>
        /// The name of the file containing the sample QC summary
        /// </summary>
        public const string SAMPLE_QC_SUMMARY = $"{QC_DATA_FOLDER}\\Sample_QCSummary.txt";

        /// <summary>
        /// The name of the file that contains results from Geno QC step
        /// </summary>
        public const string APT_GENO_QC_RESULTS = $"{QC_DATA_FOLDER}\\Geno-qcResults.txt";

        /// <summary>
        /// The name of the file that contains the input CEL files
        /// </summary>
        public const string INPUT_CEL_FILES = $"{AXIOM_DATA_FOLDER}\\original_cel_files.txt";

        /// <summary>
        /// The name of the file that contains the input CEL files to sample qc
        /// </summary>
        public const string INPUT_CEL_FILES_SAMPLE_QC = $"{QC_DATA_FOLDER}\\sample_QC_cel_files.txt";

        /// <summary>
        /// The name of the file that contains the output CEL files as an input from Sample QC to output
        /// </summary>
        public const string OUT_CEL_FILES_SAMPLE_QC = $"{QC_DATA_FOLDER}\\passed_QC_cel_files.txt";
        /// <summary>
        /// The name of the file that lists the input CEL files after Sample QC
        /// </summary>
        public const string INPUT_CEL_FILES_GENOTYPING = "genotyping_cel_files.txt";

        /// <summary>
        /// The name of the file that contains the Genotyping QC results
        /// </summary>
        public const string GENOTYPING_QC_REPORT = $"{QC_DATA_FOLDER}\\GenotypingQC.report.txt";

        /// <summary>
        /// The name of the file that contains the Signature SNP Report
        /// </summary>
        public const string SIGNATURE_SNP_REPORT = $"{QC_DATA_FOLDER}\\AxiomSS1.report.txt";

        /// <summary>
        /// The name of the file that contains the Signature SNP Calls
        /// </summary>
        public const string SIGNATURE_SNP_CALLS = $"{QC_DATA_FOLDER}\\AxiomSS1.calls.txt";

        /// <summary>
        /// The name of the file which containst the Filtered CR values per sample after Sample QC.
        /// </summary>
        public const string SAMPLE_QC_FILTERED_CR = $"{QC_DATA_FOLDER}\\Sample_QCFilteredCR.txt";
        /// <summary>
        /// The name of the file which contains the BAC Report per sample after Sample QC.
        /// </summary>
        public const string BAC_REPORT = $"{QC_DATA_FOLDER}\\BAC_test.txt";

        /// <summary>
        /// The name of the file that contains the input Signature CEL files
        /// </summary>
        public const string SIGNATURE_SNP_CELS = $"{AXIOM_DATA_FOLDER}\\SigSnpCelList.txt";

        /// <summary>
        /// The name of the is Inbred file
        /// </summary>
        public const string INBRED_FILE = $"{AXIOM_DATA_FOLDER}\\Inbred.txt";

        /// <summary>
        /// The name of the file that contains the Genotyping round report for Apt
        /// </summary>
        public const string GENOTYPING_REPORT = "AxiomGT1.report.txt";

        /// <summary>
        /// The name of the final SNP summary report for Apt
        /// </summary>
        public const string APT_SNP_SUMMARY_REPORT = "apt-snp-summary.report.txt";

        /// <summary>
        /// The name of the binary file that contains the genotypes by sample
        /// </summary>
        public const string ALL_GENOTYPES_BY_SNPS = $"{AXIOM_DATA_FOLDER}\\All_genotypes_by_snps.CHP.bin";
        /// <summary>
        /// Line-based index file paired with the binary genotype matrix above; both live in the
        /// data folder and are read together.
        /// </summary>
        public const string ALL_GENOTYPES_BY_SNPS_INDEX = $"{AXIOM_DATA_FOLDER}\\All_genotypes_by_snps.CHP.index.txt";

        /// <summary>
        /// Will contain the original call of the data in the matrix if any was read in and edited.
        /// </summary>
        public const string ALL_GENOTYPES_BY_SNPS_ORIGINAL_CALLS = $"{AXIOM_DATA_FOLDER}\\All_genotypes_by_snps.original.call.bin";
        /// <summary>
        /// Index for the original-calls file; it is itself binary, unlike the text index used for
        /// the current genotype matrix.
        /// </summary>
        public const string ALL_GENOTYPES_BY_SNPS_ORIGINAL_CALLS_INDEX = $"{AXIOM_DATA_FOLDER}\\All_genotypes_by_snps.original.call.bin.index.bin";

        /// <summary>
        /// The name of the file which contains the info about SNPs that passed various filtering criteria before writing all the SNPs.
        /// </summary>
        public const string PS_PERFORMANCE = $"{SNP_POLISHER_DATA_FOLDER}\\Ps.performance.txt";
        /// <summary>
        /// The name of the file inside the SNPPolisher folder which has the list of snps that are PolyHighResolution and performed well in all the stages of the pipeline.
        /// </summary>
        public const string RECOMMENDED_PS_FILE = "Recommended.ps";
        /// <summary>
        /// Relative to the archive root, not to the SNP Polisher folder, so it is not prefixed with
        /// SNP_POLISHER_DATA_FOLDER as the other list names are.
        /// </summary>
        public const string MY_RECOMMENDED_PS_FILE = "snpLists\\MyRecommended.ps";

        /// <summary>
        /// The name of the file inside the SNPPolisher folder which has the list of SNPs that have high resolution polymorphic calls and passed all filtering steps
        /// </summary>
        public const string POLYHIGHRESOLUTION_PS_FILE = "PolyHighResolution.ps";
        /// <summary>
        /// The name of the file inside the SNPPolisher folder which has the list of SNPs that have high resolution monomorphic calls and passed all filtering steps
        /// </summary>
        public const string MONOHIGHRESOLUTION_PS_FILE = "MonoHighResolution.ps";
        /// <summary>
        /// The name of the file inside the SNPPolisher folder which has the list of SNPs that have a call group variation between AA, AB, BB
        /// </summary>
        public const string NOMINORHOM_PS_FILE = "NoMinorHom.ps";

        /// <summary>
        /// The name of the file which contains the CallRate Below Threshold
        /// </summary>
        public const string CALLRATEBELOWTHRESHOLD_PS_FILE = "CallRateBelowThreshold.ps";

        /// <summary>
        /// The name of the file inside the SNPPolisher folder which has the list of SNPs that have call group variation between non-AB and AB.
        /// </summary>
        public const string OFFTARGETVARIANT_PS_FILE = "OffTargetVariant.ps";

        /// <summary>
        /// The name of the file inside the SNPPolisher folder which has the list of SNPs that duplicates on the disease portion 
        /// </summary>
        public const string BESTPROBESET_PS_FILE = "BestProbeset.ps";

        /// <summary>
        /// The name of the file that contains the PS metrics results
        /// </summary>
        public const string PS_METRICS_RESULTS = $"{SNP_POLISHER_DATA_FOLDER}\\PSMetrics Results.txt";

        /// <summary>
        /// The name of the file for multiple PS metrics Results
        /// </summary>
        public const string PS_MULTI_METRICS_RESULTS = $"{SNP_POLISHER_DATA_FOLDER}\\Multi PSMetrics Results.txt";

        /// <summary>
        /// The name of the file that contains the snp posteriors
        /// </summary>
        public const string SNP_POSTERIORS = $"AxiomGT1.snp-posteriors.txt";

        /// <summary>
        /// The name of the file that contains the snp posteriors for multi
        /// </summary>
        public const string MUTIALLELIC_SNP_POSTERIORS = $"AxiomGT1.snp-posteriors.multi.txt";

        /// <summary>
        /// The snp-posterior file cache
        /// </summary>
        public const string SNP_POSTERIORS_CACHE = $"{AXIOM_DATA_FOLDER}\\SnpPosteriorsFileCache.bin";

        /// <summary>
        /// The name of the CallsFile
        /// </summary>
        public const string CALLS_FILE = "CallsFile.txt";

        /// <summary>
        /// The file name of the XML configuration stored in all .AXIOM_ANALYSIS and .AXIOM  files
        /// </summary>
        public const string CONFIGURATION = $"{AXIOM_DATA_FOLDER}\\Configuration.xml";

        /// <summary>
        /// the name of the summary file
        /// </summary>
        public const string AXIOMGT1_SUMMARY = "AxiomGT1.summary.txt";

        /// <summary>
        /// the name of the summary A5 file
        /// </summary>
        public const string AXIOMGT1_SUMMARY_A5 = "AxiomGT1.summary.a5";

        /// <summary>
        /// the name of the rare het report file
        /// </summary>
        public const string AXIOMGT1_RARE_HET_REPORT = "AxiomGT1.rare_het.report.txt";

        /// <summary>
        /// the name of the summarz text file for plate normalization
        /// </summary>
        public const string PLATE_NORM_SUMMARY = "PlateNorm.summary.txt";

        /// <summary>
        /// the name of the summarz A5 file for plate normalization
        /// </summary>
        public const string PLATE_NORM_SUMMARY_A5 = "PlateNorm.summary.a5";

        /// <summary>
        /// the name of the plate normalization report file
        /// </summary>
        public const string PLATE_NORM_REPORT = "PlateNorm.report.txt";

        #region plate normalization related files
        /// <summary>
        /// The name of the plate normalization snp-posteriors file
        /// </summary>
        public const string PLATE_SNP_POSTERIORS = "PlateNorm.snp-posteriors.txt";

        /// <summary>
        /// The name of the multi allelic plate normalization snp-posteriors file
        /// </summary>
        public const string PLATE_MUTIALLELIC_SNP_POSTERIORS = "PlateNorm.snp-posteriors.multi.txt";

        /// <summary>
        /// The name of the plate normalization norm ps file
        /// </summary>
        public const string PLATE_NORM_NORM_PS = "PlateNorm.norm.ps";
        #endregion

        #region Sample attributes files
        /// <summary>
        /// The name of the sample attributes binary file
        /// </summary>
        public const string SAMPLE_ATTRIBUTES_BIN = "AxiomAnalysisSuiteData\\SampleAttributes.bin";

        /// <summary>
        /// The name of the sample attributes header file.
        /// </summary>
        public const string SAMPLE_ATTRIBUTES_HEADER_BIN = "AxiomAnalysisSuiteData\\SampleAttributes.header.bin";

        /// <summary>
        /// The name of the sample attriburtes txt file.
        /// </summary>
        public const string SAMPLE_ATTRIBUTES_TXT = "AxiomAnalysisSuiteData\\SampleAttributes.txt";
        #endregion


        /// <summary>
        /// The name of the Selected Additional Columns
        /// </summary>
        public const string SELECTED_ADDITIONAL_DATA_COLUMNS = "Temp\\SelectedAdditionalDataColumns.txt";

        /// <summary>
        /// Alternate ID Columns file name
        /// </summary>
        public const string ALTERNATE_PROBESET_ID = "AxiomAnalysisSuiteData\\AlternateMarkerId.txt";

        /// <summary>
        /// Name of sample attribute file
        /// </summary>
        public const string SAMPLE_ATTRIBUTES = "AxiomAnalysisSuiteData\\SampleAttributes.txt";

        /// <summary>
        /// Cell Headers.txt files name
        /// </summary>
        public const string CELL_HEADERS_TXT = "AxiomAnalysisSuiteData\\cel_headers.txt";

        /// <summary>
        /// The otv output snp posterior file name
        /// </summary>
        public const string OTV_OUTPUT_SNP_POSTERIOR = $"{OTV_CALLER__DATA_FOLDER}\\OTV.snp-posteriors.txt";

        /// <summary>
        /// output file name of supplemental data in subset qc step
        /// </summary>
        public const string SUPPLEMENTAL_OUTPUT_SNP_POSTERIOR = $"{PS_SUPPLEMENTAL_DATA_FOLDER}\\Supplemental.snp-posteriors.txt";

        /// <summary>
        /// The SNP summary table header bin file
        /// </summary>
        public const string SNP_SUMMARY_HEADER = $"{AXIOM_DATA_FOLDER}\\SNPSummaryTable.header.bin";

        /// <summary>
        /// The SNP summary table bin file
        /// </summary>
        public const string SNP_SUMMARY_MAIN = $"{AXIOM_DATA_FOLDER}\\SNPSummaryTable.bin";

        /// <summary>
        /// Probeset Summarisation cels list
        /// </summary>
        public const string PS_SUMMARISATION_CELS = $"{CN_DATA_FOLDER}\\ProbeSetSummarisationCelList.txt";

        /// <summary>
        /// Copy Number PS Summarisation text file
        /// </summary>
        public const string PS_SUMMARISATION_OUTPUT_TXT = $"{CN_DATA_FOLDER}\\ProbeSetSummarisation.summary.txt";

        /// <summary>
        /// Copy Number PS Summarisation bin file
        /// </summary>
        public const string PS_SUMMARISATION_OUTPUT_A5 = $"{CN_DATA_FOLDER}\\ProbeSetSummarisation.summary.a5";

        /// <summary>
        /// Probeset Summarisation - Report file
        /// </summary>
        public const string PS_SUMMARISATION_REPORT = $"{CN_DATA_FOLDER}\\ProbeSetSummarisation.report.txt";

        /// <summary>
        /// The name of the CN_Control_samples_details
        /// </summary>
        public const string CN_CONTROLSAMPLES_DETAILS = $"{CN_DATA_FOLDER}\\CNcontrolSamplesDetails.txt";

        /// <summary>
        /// The name of the CN_Control_samples_all_info
        /// </summary>
        public const string CN_CONTROLSAMPLES_ALLINFO = $"{CN_DATA_FOLDER}\\CNcontrolSamples.all.txt";

        /// <summary>
        /// The name of the CN_Control_samples_pass_info
        /// </summary>
        public const string CN_CONTROLSAMPLES_PASSINFO = $"{CN_DATA_FOLDER}\\CNcontrolSamples.pass.txt";

        /// <summary>
        /// The name of the file containing the CN segments created in the analysis of the batch
        /// </summary>
        public const string APT_COPYNUMBER_RESULTS = $"{CN_DATA_FOLDER}\\CopyNumberOutput.txt";

        /// <summary>
        /// The name of the file containing the CN_QC_Plate_QCSummary for copy number workflow
        /// </summary>
        public const string CN_QC_PLATE_QC_SUMMARY = $"{CN_DATA_FOLDER}\\CNQC_Plate_QCSummary.txt";

        /// <summary>
        /// The name of the Axiom CN Calls 
        /// </summary>
        public const string AXIOMCN_REGION_CALLS = $"{CN_DATA_FOLDER}\\AxiomCN.cnregioncalls.txt";
        /// <summary>
        /// CNVMix counterpart of AXIOMCN_REGION_CALLS, kept in the same CN data folder.
        /// </summary>
        public const string AXIOMCNVMIX_REGION_CALLS = $"{CN_DATA_FOLDER}\\AxiomCNVMix.cnregioncalls.txt";

        /// <summary>
        /// Copy Number - Axiom CN - Report file
        /// </summary>
        public const string AXIOMCN_REPORT = $"{CN_DATA_FOLDER}\\AxiomCN.report.txt";

        /// <summary>
        /// Copy Number - HMMReport - Report file
        /// </summary>
        public const string AXIOMHMM_REPORT = $"{CN_DATA_FOLDER}\\AxiomHMM.report.txt";

        /// <summary>
        /// Copy Number - Axiom CNVMix - Report file
        /// </summary>
        public const string AXIOMCNVMIX_REPORT = $"{CN_DATA_FOLDER}\\AxiomCNVMix.report.txt";

        /// <summary>
        /// Copy Number - Axiom CNVMix - Temp QC Report file
        /// </summary>
        public const string AXIOMCNVMIX_TEMPREPORT = "CNRef\\TempReference.cnref_qc_report.txt";

        /// <summary>
        /// The name of the Axiom CN Summary file
        /// </summary>
        public const string AXIOMCN_SUMMARY = $"{CN_DATA_FOLDER}\\AxiomCN.cnregions.summary.txt";

        /// <summary>
        /// The name of the Axiom CN PS Calls 
        /// </summary>
        public const string AXIOMCN_PS_CALLS = $"{CN_DATA_FOLDER}\\AxiomCN.cnpscalls.txt";

        /// <summary>
        /// The name of the Axiom CN Segments file
        /// </summary>
        public const string AXIOMCN_SEGMENTS = $"AxiomCN.cnsegments.txt";

        /// <summary>
        /// The name of the Axiom CNVMix Summary file
        /// </summary>
        public const string AXIOMCNVMIX_SUMMARY = $"{CN_DATA_FOLDER}\\AxiomCNVMix.cnregions.summary.txt";

        /// <summary>
        /// The name of the Axiom CNVMix PS Calls 
        /// </summary>
        public const string AXIOMCNVMIX_PS_CALLS = $"{CN_DATA_FOLDER}\\AxiomCNVMix.cnpscalls.txt";

        /// <summary>
        /// The name of the Axiom CNVMix Segments file
        /// </summary>
        public const string AXIOMCNVMIX_SEGMENTS = $"AxiomCNVMix.cnsegments.txt";

        /// <summary>
        /// Name of CNVmixUtil-cnregions-qc.
        /// </summary>
        public const string CNVMIXUTIL_CNREGIONS_QC = $"{CN_DATA_FOLDER}\\CNVmixUtil.cnregions.qc.txt";

        /// <summary>
        /// Name of CNVmixUtil-cnregions-normals-qc.
        /// </summary>
        public const string CNVMIXUTIL_CNREGIONS_NORMALS_QC = $"{CN_DATA_FOLDER}\\CNVmixUtil.cnregions.normals_qc.txt";

        /// <summary>
        /// Copy Number Data file name
        /// </summary>
        public const string CN_SEGMENTS_DATA = $"{CN_DATA_FOLDER}\\AxiomHMM.cnv.a5";

        /// <summary>
        /// Copy Number - Axiom CN - CNV file
        /// </summary>
        public const string AXIOMCN_CNV_FILE = $"{CN_DATA_FOLDER}\\AxiomCN.cnv.a5";

        /// <summary>
        /// Copy Number - Axiom CNVMix - CNV file
        /// </summary>
        public const string AXIOMCNVMIX_CNV_FILE = $"{CN_DATA_FOLDER}\\AxiomCNVMix.cnv.a5";

        /// <summary>
        /// The CN reference normalized file name
        /// </summary>
        public const string CN_REFERENCE_NORMAL = $"{AXIOM_DATA_FOLDER}\\CN_reference_normal.a5";

        /// <summary>
        /// The snpLists folder name
        /// </summary>
        public const string SNP_LIST = "snpLists";

        /// <summary>
        /// Copy Number - Axiom CN - Remote CN PS Calls file
        /// </summary>
        public const string AXIOMCN_REMOTECN_PSCALLS_FILE = $"{CN_DATA_FOLDER}\\AxiomCN.remotecnpscalls.txt";

        /// <summary>
        /// Copy Number - Axiom CNVMix - Remote CN PS Calls file
        /// </summary>
        public const string AXIOMCNVMIX_REMOTECN_PSCALLS_FILE = $"{CN_DATA_FOLDER}\\AxiomCNVMix.remotecnpscalls.txt";

        /// <summary>
        /// The genotyping remote posterior file
        /// </summary>
        public const string REMOTE_POSTERIORS_FILE = "AxiomGT1.remote-posteriors.txt";

        /// <summary>
        /// The Axiom_GT1 remote multiallelic file name
        /// </summary>
        public const string REMOTE_POSTERIORS_MULTI_FILE = "AxiomGT1.remote-posteriors.multi.txt";

        /// <summary>
        /// The plate norm remote posterior file
        /// </summary>
        public const string PLATE_NORM_REMOTE_POSTERIORS_FILE = $"{PLATE_NORM_FOLDER}\\PlateNorm.remote-posteriors.txt";

        /// <summary>
        /// The Plate_Norm remote multiallelic file name
        /// </summary>
        public const string PLATE_NORM_REMOTE_POSTERIORS_MULTI_FILE = $"{PLATE_NORM_FOLDER}\\PlateNorm.remote-posteriors.multi.txt";

        /// <summary>
        /// Sample pedigree info
        /// </summary>
        public const string SAMPLE_PEDIGREE_INFO = "sample_ped_info.txt";

        /// <summary>
        /// custom color per sample information
        /// </summary>
        public const string USER_COLORS = $"{AXIOM_DATA_FOLDER}\\user_colors.bin";

        /// <summary>
        /// the sample name of the samples for which the color information could not be loaded.
        /// </summary>
        public const string USER_COLORS_INVALID = $"{AXIOM_DATA_FOLDER}\\user_colors_invalid.txt";

        /// <summary>
        /// Product search page with dbSNP id as query.
        /// </summary>
        public const string TACMAN_DBSNP_RS_ID_URI = "https://www.thermofisher.com/order/genome-database/searchResults?searchMode=keyword&productTypeSelect=genotyping&targetTypeSelect=genotyping_all&species=&keyword=";

        /// <summary>
        /// Composite format string: {0} is the chromosome, {1} the start and {2} the stop position,
        /// so string.Format must be given exactly three arguments in that order.
        /// </summary>
        public const string TACMAN_DBSNP_RS_ID_URI_TPL = "https://www.thermofisher.com/order/genome-database/searchResults?searchMode=keyword&productTypeSelect=cnv&targetTypeSelect=cnv_all&species=Homo+sapiens&otherSpecies=&chromosome={0}&chromStart={1}&chromStop={2}";
        /// <summary>
        /// Separator used for couping name and id.
        /// </summary>
        public const string TACMAN_STR_SEP = "*|*";
    }
}
