/*
 * Creates a genotyping run's output folders and threshold header text, groups samples and
 * copy-number report rows by plate barcode, and writes the plate-level QC report files. Sample
 * records are grouped into a sorted map of PlateQCInfo objects, which the caller fills with QC
 * results and passes to CreatePlateQcSummaryFile and LogPlateQc; both look up named thresholds
 * through GetThresholdVal. The copy-number path reads a CN report from the CNData folder, groups
 * its rows into CNQCInfo objects and writes their summary from a finally block. The writers open
 * files in QC and CNData subfolders without creating them, so those folders must already exist, as
 * CreateRequiredDirectories makes them under OutputPath. The report writers and the file mover
 * catch and log exceptions through JobOrderHelper.LogToFile, while the readers let exceptions
 * reach the caller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using AGATHA_Library;
using System.Diagnostics;

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing is shared between calls apart from the
    /// folders and files the methods create and read.
    /// </summary>
    class WorkflowHelper
    {
        /// <summary>
        /// Returns one display string per threshold in the first non-null category named sample_qc,
        /// leaving out plate_qc_average_call_rate_warning. Each string joins Display, Operand and
        /// Value with no separator, so Display "DQC", Operand "&gt;=" and Value "0.82" give
        /// "DQC&gt;=0.82". A null config, or no matching category, gives an empty list.
        /// </summary>
        public static List<string> GetRelevantsampleQCThresholdHeaderInformation(IWorkflowInfo workflow)
        {
            var relevantThresholdHeaders = new List<string>();
            var thresholdConfig = workflow.GetThresholdConfig();
            if (thresholdConfig == null)
            {
                return relevantThresholdHeaders;
            }

            foreach (var category in thresholdConfig.Categories)
            {
                // The category name match is exact and case-sensitive, and null entries are
                // skipped rather than dereferenced.
                if (category != null && category.Name == "sample_qc")
                {
                    foreach (var threshold in category.Thresholds)
                    {
                        if (!(threshold.Name == "plate_qc_average_call_rate_warning"))
                        {
                            relevantThresholdHeaders.Add(threshold.Display + threshold.Operand + threshold.Value);
                        }
                    }
                    // Only the first sample_qc category is used; any later category with the same
                    // name is ignored.
                    break;
                }
            }
            return relevantThresholdHeaders;
        }

        /// <summary>
        /// Always writes the "Sample QC Thresholds" title and a blank line, then one line per
        /// relevant threshold. With no threshold config, only the title and the blank line appear.
        /// LogPlateQc uses this output as the head of PlateQCDetails.txt.
        /// </summary>
        public static void SetThresholdHeaderInformationNew(TextWriter writer, IWorkflowInfo workflow)
        {
            writer.WriteLine("Sample QC Thresholds");
            writer.WriteLine("");

            // The config is fetched again inside GetRelevantsampleQCThresholdHeaderInformation;
            // this early return only avoids that call when the config is null.
            if (workflow.GetThresholdConfig() == null)
            {
                return;
            }

            foreach (var headerString in GetRelevantsampleQCThresholdHeaderInformation(workflow))
            {
                writer.WriteLine(headerString);
            }
        }

        /// <summary>
        /// Creates the folders under workflow.OutputPath. Temp, Logs and the analysis-suite data
        /// folder are always created. QC is created for every mode except Classic, and OTV_Caller
        /// and SNPolisher only for their own modes. CNData is created only for carrier-screening or
        /// DMET categories outside Classic mode.
        /// </summary>
        public static void CreateRequiredDirectories(IWorkflowInfo workflow)
        {
            // Directory.CreateDirectory builds every missing level of the path, so OutputPath
            // itself is created here if it does not yet exist.
            if (!Directory.Exists(Path.Combine(workflow.OutputPath, "Temp")))
            {
                Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "Temp"));
            }
            if (!Directory.Exists(Path.Combine(workflow.OutputPath, "Logs")))
            {
                Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "Logs"));
            }
            // Classic is the only mode that gets no QC folder.
            if (!workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AxiomGT1Classic))
            {
                if (!Directory.Exists(Path.Combine(workflow.OutputPath, "QC")))
                {
                    Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "QC"));
                }
            }
            if (!Directory.Exists(Path.Combine(workflow.OutputPath, "AxiomAnalysisSuiteData")))
            {
                Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "AxiomAnalysisSuiteData"));
            }
            if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.OTVCaller))
            {
                if (!Directory.Exists(Path.Combine(workflow.OutputPath, "OTV_Caller")))
                {
                    Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "OTV_Caller"));
                }
            }

            if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AxiomPSAnalysis))
            {
                if (!Directory.Exists(Path.Combine(workflow.OutputPath, "SNPolisher")))
                {
                    Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "SNPolisher"));
                }
            }

            // In Classic mode the early return skips both CNData and the completion log line. That
            // line is therefore written only on the non-Classic carrier-screening or DMET path;
            // other workflows create their folders without logging.
            if (IsItCarrierScreeningOrDmetWorkflow(workflow.AnalysisCategory))
            {
                // if workflow is Classic -> skip creating right away.
                if (workflow.WorkflowMode.IsLegacyEqual(WorkflowType.AxiomGT1Classic))
                {
                    return;
                }

                if (!Directory.Exists(Path.Combine(workflow.OutputPath, "CNData")))
                {
                    Directory.CreateDirectory(Path.Combine(workflow.OutputPath, "CNData"));
                }
                JobOrderHelper.LogToFile("Created ALL required folders: CreateRequiredDirectories");
            }
        }

        // Carrier screening workflow => cn_gt and cnvmix_gt
        // DMET => cn_gt_2 and cnvmix_gt_2
        public static bool IsItCarrierScreeningOrDmetWorkflow(string analysisCategory)
        {
            // A null or empty category counts as neither kind. The comparison ignores case, so
            // "CN_GT" also matches.
            if (string.IsNullOrEmpty(analysisCategory))
            {
                return false;
            }

            return analysisCategory.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) ||
                   analysisCategory.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase) ||
                   analysisCategory.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase) ||
                   analysisCategory.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Scans the list for entries whose Name equals thresholdName exactly. It returns true at
        /// the first one whose Value is non-blank and parses as a float, with that entry and its
        /// number in the out parameters. A matching entry whose value does not parse is kept in
        /// matchingThreshold, but the scan carries on to later duplicates. On false,
        /// matchingThreshold is a fresh Threshold if nothing matched, otherwise the last matching
        /// entry.
        /// </summary>
        public static bool GetThresholdVal(string thresholdName, List<Threshold> sampleQcThresholdConfigurationsList,
                                out Threshold matchingThreshold,
                                out float matchingThresholdVal)
        {
            // Both out parameters get defaults before the loop, as C# requires on every return
            // path. A blank Value short-circuits before TryParseFloat is called, so the number
            // stays 0 when no entry matched or every match was blank.
            matchingThresholdVal = 0;
            matchingThreshold = new Threshold();

            foreach (var curThreshold in sampleQcThresholdConfigurationsList)
            {
                if (curThreshold.Name != thresholdName)
                {
                    continue;
                }

                matchingThreshold = curThreshold;

                if (!string.IsNullOrWhiteSpace(curThreshold.Value) &&
                    Utils.TryParseFloat(curThreshold.Value, out matchingThresholdVal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a tab-separated Plate_QCSummary.txt under qcSummaryDirectory\QC: one header row,
        /// then one row per plate in plateQcMap's enumeration order. Any exception, such as a
        /// missing QC folder, is logged with its stack trace and message and not rethrown, so the
        /// caller cannot tell whether the file was written.
        /// </summary>
        public static void CreatePlateQcSummaryFile(IWorkflowInfo workflow, IDictionary<string, PlateQCInfo> plateQcMap, string qcSummaryDirectory,
                                    List<Threshold> sampleQcThresholdConfigurationsList)
        {
            try
            {
                string fpQcSummaryPath = Path.Combine(qcSummaryDirectory, @"QC\Plate_QCSummary.txt");
                // Truncate the existing file
                if (File.Exists(fpQcSummaryPath))
                {
                    Utils.TryDeleteFile(fpQcSummaryPath);
                }

                using (var plateQCSummaryTSWriter = new StreamWriter(new FileStream(fpQcSummaryPath, FileMode.Create)))
                {
                    Threshold matchingThreshold;
                    float matchingThresholdVal;
                    GetThresholdVal("plate_qc_averagecallrate", sampleQcThresholdConfigurationsList,
                        out matchingThreshold,
                        out matchingThresholdVal);
                    // Write header
                    string headerString =
                        string.Join("\t", "plate_barcode",
                                    "plate_qc_result",
                                    "plate_num_of_files",
                                    "plate_num_of_files_failed_dish_qc",
                                    "plate_num_of_files_failed_qc_call_rate",
                                    "plate_num_of_samples_passed",
                                    "plate_qc_percentsamplespassed",
                                    "plate_qc_averagecallrate"
                                    );
                    // Only cn_gt and cnvmix_gt add the two control columns; the _2 categories
                    // accepted by IsItCarrierScreeningOrDmetWorkflow keep the eight-column layout
                    // here. The same test is repeated for each row below so the header and the
                    // rows stay the same width.
                    if (!string.IsNullOrEmpty(workflow.AnalysisCategory))
                    {
                        if (workflow.AnalysisCategory.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) ||
                            workflow.AnalysisCategory.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase))
                        {
                            headerString = string.Join("\t", headerString, "plate_number_of_controls_found", "plate_controls_in_normal_wells");
                        }
                    }
                    plateQCSummaryTSWriter.WriteLine(headerString);

                    // No matter result we have to write file.
                    foreach (var plateEntry in plateQcMap)
                    {
                        // For a plate P1 with 96 input files, 2 failing dish QC, 3 failing call
                        // rate and 91 passing, the row reads "P1", the result text, then 96, 2, 3
                        // and 91, then the rounded percentage and average call rate, all separated
                        // by tabs.
                        string resultString = plateEntry.Value.GetplatePassedInfo();
                        var curPercentOkSamples = Utils.RoundFloatToStringEnglishCulture(plateEntry.Value.percentOKSamples);
                        string resultLine =
                            $"{plateEntry.Key}\t{resultString}\t{plateEntry.Value.inputCelList.Count}\t{plateEntry.Value.failedDishQCList.Count}\t{plateEntry.Value.failedCallRateList.Count}\t{plateEntry.Value.PassedCallRateList.Count}\t{curPercentOkSamples}\t{Utils.RoundFloatToStringEnglishCulture(plateEntry.Value.avgCallRate)}";
                        if (!string.IsNullOrEmpty(workflow.AnalysisCategory))
                        {
                            if (workflow.AnalysisCategory.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) ||
                                workflow.AnalysisCategory.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase))
                            {
                                string curConvString;
                                // The control columns hold the control count, then Yes or No from
                                // Getcontrols_in_normal_wellsInfo when at least one control was
                                // found. When the count is zero the second column is "-", so a
                                // plate with no controls ends in "0", tab, "-".
                                if (plateEntry.Value.GetNumberofcontrolsfoundInfo() > 0)
                                {
                                    curConvString = plateEntry.Value.Getcontrols_in_normal_wellsInfo() ? "Yes" : "No";
                                }
                                else
                                {
                                    curConvString = "-";
                                }
                                resultLine = string.Join("\t", resultLine, plateEntry.Value.GetNumberofcontrolsfoundInfo(), curConvString);
                            }
                        }

                        plateQCSummaryTSWriter.WriteLine(resultLine);
                    }
                    // Flush and Close run inside the using block; the disposal at its end then
                    // meets a writer that is already closed, which StreamWriter allows.
                    plateQCSummaryTSWriter.Flush();
                    plateQCSummaryTSWriter.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace and message are logged and the method returns normally, so
                // a partly written file can remain on disk.
                JobOrderHelper.LogToFile($"Exception in CreatePlateQCSummaryFile StackTrace {ex.StackTrace}");
                JobOrderHelper.LogToFile($"Exception in CreatePlateQCSummaryFile {ex.Message}");
            }
        }

        
        /// <summary>
        /// Writes PlateQCDetails.txt under qcSummaryDirectory\QC, overwriting any earlier file
        /// through FileMode.Create. The file has the threshold title block, one block per plate
        /// with its result, counts, pass percentage and average call rate, and lists of files that
        /// failed dish QC or call rate. It ends with an optional low pass-rate warning and the
        /// total count of genotyped files. Exceptions are logged, not rethrown, and can leave the
        /// file cut short.
        /// </summary>
        public static void LogPlateQc(IWorkflowInfo workflow, IDictionary<string, PlateQCInfo> plateQcMap, string qcSummaryDirectory,
                                      List<string> curCelsList, string percentOkSamplesWarningPlates, List<Threshold> sampleQcThresholdConfigurationsList)
        {
            try
            {
                using (var plateQCSummaryTsWriter = new StreamWriter(new FileStream(Path.Combine(qcSummaryDirectory, @"QC\PlateQCDetails.txt"), FileMode.Create)))
                {
                    SetThresholdHeaderInformationNew(plateQCSummaryTsWriter, workflow);

                    Threshold matchingThreshold;
                    float matchingThresholdVal1;
                    // The dish QC and call-rate values read here are read again per plate below.
                    // There, the boolean result also decides whether the failure lists are
                    // printed.
                    GetThresholdVal("axiom_dishqc_DQC", sampleQcThresholdConfigurationsList,
                        out matchingThreshold,
                        out matchingThresholdVal1);
                    float matchingThresholdVal2;
                    GetThresholdVal("qc_call_rate", sampleQcThresholdConfigurationsList,
                        out matchingThreshold,
                        out matchingThresholdVal2);

                    float matchingThresholdVal3;
                    // This is the number shown in the pass-rate warning after the loop. If the
                    // threshold is missing or blank, the warning shows the rounded form of 0.
                    GetThresholdVal("plate_qc_percentsamplespassed", sampleQcThresholdConfigurationsList,
                        out matchingThreshold,
                        out matchingThresholdVal3);

                    float matchingThresholdVal4;
                    GetThresholdVal("plate_qc_averagecallrate", sampleQcThresholdConfigurationsList,
                        out matchingThreshold,
                        out matchingThresholdVal4);

                    foreach (var plateEntry in plateQcMap)
                    {
                        plateQCSummaryTsWriter.WriteLine("");
                        plateQCSummaryTsWriter.WriteLine("##########################################################");
                        plateQCSummaryTsWriter.WriteLine("QC summary for plate with barcode: " + plateEntry.Key);
                        plateQCSummaryTsWriter.WriteLine("");
                        plateQCSummaryTsWriter.WriteLine("Result : " + plateEntry.Value.GetplatePassedInfo());
                        plateQCSummaryTsWriter.WriteLine("");
                        plateQCSummaryTsWriter.WriteLine(string.Format("--- {0} \t {1}", "Number of files in a batch", plateEntry.Value.inputCelList.Count));
                        plateQCSummaryTsWriter.WriteLine(string.Format("--- {0} \t {1}", "plate_num_of_files_failed_dish_qc", plateEntry.Value.failedDishQCList.Count));
                        plateQCSummaryTsWriter.WriteLine(string.Format("--- {0} \t {1}", "plate_num_of_files_failed_qc_call_rate", plateEntry.Value.failedCallRateList.Count));
                        // Both values are turned into text by
                        // Utils.RoundFloatToStringEnglishCulture. The percentage gets a trailing %
                        // sign; the call rate does not.
                        plateQCSummaryTsWriter.WriteLine("--- Percent of passing samples \t " + Utils.RoundFloatToStringEnglishCulture(plateEntry.Value.percentOKSamples) + "%");
                        plateQCSummaryTsWriter.WriteLine("--- Average call rate for passing samples \t " + Utils.RoundFloatToStringEnglishCulture(plateEntry.Value.avgCallRate));
                        plateQCSummaryTsWriter.WriteLine("");

                        // The dish QC failure list is printed only when the dish QC threshold
                        // exists with a parseable value and the plate has at least one failure.
                        // Each line gives the file key, its rounded dish QC value and the rounded
                        // threshold, joined by the fixed text around them.
                        if (GetThresholdVal("axiom_dishqc_DQC", sampleQcThresholdConfigurationsList,
                                            out matchingThreshold,
                                            out matchingThresholdVal1) &&
                            plateEntry.Value.failedDishQCList.Count > 0)
                        {
                            plateQCSummaryTsWriter.WriteLine("Following files failed dish QC criteria");
                            foreach (var failedDishQCFileEntry in plateEntry.Value.failedDishQCList)
                            {
                                plateQCSummaryTsWriter.WriteLine(failedDishQCFileEntry.Key + " Dish QC value " +
                                                     Utils.RoundFloatToStringEnglishCulture(failedDishQCFileEntry.Value) +
                                                     " < Dish QC threshold " + Utils.RoundFloatToStringEnglishCulture(matchingThresholdVal1));
                            }
                            plateQCSummaryTsWriter.WriteLine("");
                        }

                        // The same rule applies to call-rate failures with the qc_call_rate
                        // threshold. The line always says "<", whatever Operand the threshold
                        // holds.
                        if (GetThresholdVal("qc_call_rate", sampleQcThresholdConfigurationsList,
                                            out matchingThreshold,
                                            out matchingThresholdVal2) &&
                            plateEntry.Value.failedCallRateList.Count > 0)
                        {
                            plateQCSummaryTsWriter.WriteLine("Following files failed QC Call rate criteria");
                            foreach (var failedCallRateFileEntry in plateEntry.Value.failedCallRateList)
                            {
                                plateQCSummaryTsWriter.WriteLine(failedCallRateFileEntry.Key + " QC Call rate value " +
                                                     Utils.RoundFloatToStringEnglishCulture(failedCallRateFileEntry.Value) +
                                                     " < QC Call rate threshold " + Utils.RoundFloatToStringEnglishCulture(matchingThresholdVal2));
                            }
                            plateQCSummaryTsWriter.WriteLine("");
                        }
                    }
                    plateQCSummaryTsWriter.WriteLine("##########################################################");
                    plateQCSummaryTsWriter.WriteLine("");

                    // percentOkSamplesWarningPlates is inserted as given, so the plate list must
                    // arrive already formatted; a null or empty value leaves out the warning and
                    // its blank line.
                    if (!string.IsNullOrEmpty(percentOkSamplesWarningPlates))
                    {
                        plateQCSummaryTsWriter.WriteLine(" Plate(s) " + percentOkSamplesWarningPlates +
                                            ". Plate pass rate < " + Utils.RoundFloatToStringEnglishCulture(matchingThresholdVal3));
                        plateQCSummaryTsWriter.WriteLine("");
                    }

                    // The count comes from curCelsList, not from the plate map, so it need not
                    // equal the sum of the plates' file counts.
                    plateQCSummaryTsWriter.WriteLine(string.Format("Number of files Genotyped {0}", curCelsList.Count));
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile($"Exception in LogPlateQC StackTrace {ex.StackTrace}");
                JobOrderHelper.LogToFile($"Exception in LogPlateQC {ex.Message}");
            }
        }

        /// <summary>
        /// Moves up to seven result files from the root of workflow.OutputPath into its
        /// analysis-suite data subfolder. A file is moved only if it exists at the root. File.Move
        /// throws if the target already exists, and any exception stops the remaining moves and is
        /// only logged.
        /// </summary>
        public static void MoveBinAndIndexFilesToAxiomAnalysisSuiteDataFolder(IWorkflowInfo workflow)
        {
            try
            {
                // Path.GetFileName strips the subfolder, so the source is
                // <OutputPath>\All_genotypes_by_snps.CHP.bin and the target is the same name
                // inside the data subfolder of OutputPath.
                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.bin"));
                }
                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.index.txt"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.index.txt")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.CHP.index.txt"));
                }

                //All_ Genotype Call File:
                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin"));
                }
                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\All_genotypes_by_snps.original.call.bin.index.bin"));
                }

                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\SnpPosteriorsFileCache.bin"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\SnpPosteriorsFileCache.bin")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\SnpPosteriorsFileCache.bin"));
                }
                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\SNPSummaryTable.header.bin"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\SNPSummaryTable.header.bin")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\SNPSummaryTable.header.bin"));
                }
                if (File.Exists(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\SNPSummaryTable.bin"))))
                {
                    File.Move(Path.Combine(workflow.OutputPath, Path.GetFileName(@"AxiomAnalysisSuiteData\SNPSummaryTable.bin")),
                              Path.Combine(workflow.OutputPath, @"AxiomAnalysisSuiteData\SNPSummaryTable.bin"));
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile($"Exception in MoveBinAndIndexFilesToAGATHAFolder StackTrace {ex.StackTrace}");
                JobOrderHelper.LogToFile($"Exception in MoveBinAndIndexFilesToAGATHAFolder {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the sample records from the result's suite-data folder. It prefers sample_info.bin
        /// when PartExists reports it and otherwise falls back to sample_info.txt; isBin tells
        /// SampleInfo.ReadFrom which format to parse. If the text file is missing, opening it
        /// throws, and nothing here catches that.
        /// </summary>
        public static List<SampleInfo> ReadSuitcaseSampleInfos(IAnalysisResult analysisResult)
        {
            bool isBin = analysisResult.PartExists(@"AxiomAnalysisSuiteData\sample_info.bin");
            List<SampleInfo> sampleInfosList = null;
            using (StreamReader sr = new StreamReader(isBin ? Path.Combine(analysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\sample_info.bin") : Path.Combine(analysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\sample_info.txt")))
            {
                // ReadFrom gets the StreamReader's BaseStream, so the file is read from the raw
                // stream rather than through the reader's text decoding. The using block closes
                // that stream once the list has been built.
                sampleInfosList = SampleInfo.ReadFrom(sr.BaseStream, isBin);
            }
            return sampleInfosList;
        }

        // reads genderCount dictionary - gender => count 
        public static Dictionary<string, int> ReadGenderInfoFromReportfile(string genoQcTxtOutput)
        {
            var genderCountDict = new Dictionary<string, int>();
            using (StreamReader sr = new StreamReader(genoQcTxtOutput))
            {
                int genderIndex = -1;

                //Skip the header reader
                string[] headers =
                    Utils.SkipHeaders(sr, out _).Split('\t');

                // The first column named computed_gender or computed_sex, ignoring case, wins; the
                // loop stops there.
                for (int i = 0; i < headers.Length; i++)
                {
                    // new name computed_sex introduced, take into account
                    // Axion_QC TXT report output is going to have - computed_sex instead of computed_gender
                    if ("computed_gender".Equals(headers[i], StringComparison.OrdinalIgnoreCase) 
                            || "computed_sex".Equals(headers[i], StringComparison.OrdinalIgnoreCase))
                    {
                        genderIndex = i;
                        break;
                    }
                }

                if (genderIndex == -1)
                {
                    // The throw happens inside the using block, so the reader is still closed as
                    // the exception leaves.
                    throw new Exception("Cannot find either the computed_gender or computed_sex columns");
                }

                while (!sr.EndOfStream)
                {
                    var curLine = sr.ReadLine();
                    if (string.IsNullOrEmpty(curLine) || string.IsNullOrEmpty(curLine.Trim()))
                    {
                        continue;
                    }

                    // Splitting on tabs keeps empty fields, so a sample with no sex value yields
                    // an empty string, which is skipped, rather than shifting the columns.
                    var gender = curLine.Split('\t')[genderIndex];
                    if (!string.IsNullOrEmpty(gender))
                    {
                        if (genderCountDict.ContainsKey(gender))
                        {
                            genderCountDict[gender]++;
                        }
                        else
                        {
                            genderCountDict.Add(gender, 1);
                        }
                    }
                }
                sr.Close();
            }

            return genderCountDict;
        }

        /// <summary>
        /// Groups samples by plate barcode into a map sorted by AlphaNumericComparer(1, -1). Each
        /// barcode gets one PlateQCInfo whose inputCelList holds that plate's file names in input
        /// order, and celToBarcodeMap maps each file name to its barcode. For a.CEL and b.CEL on P1
        /// and c.CEL on P2, the map holds P1 with a.CEL and b.CEL, and P2 with c.CEL. Samples with
        /// a null or empty barcode appear in neither map.
        /// </summary>
        public static IDictionary<string, PlateQCInfo> CreatePlatebarcodeToSamplesInfoMap(List<SampleInfo> sampleInfos, out Dictionary<string, string> celToBarcodeMap)
        {
            celToBarcodeMap = new Dictionary<string, string>();
            IDictionary<string, PlateQCInfo> plateQcMap = new SortedDictionary<string, PlateQCInfo>(new AlphaNumericComparer(1, -1));

            foreach (var sampleInfo in sampleInfos)
            {
                if (string.IsNullOrEmpty(sampleInfo.PlateBarcode))
                {
                    continue;
                }

                var celFile = sampleInfo.FileName;
                // If a file name appears twice, its last barcode wins here, while the plate lists
                // receive it once per occurrence.
                celToBarcodeMap[celFile] = sampleInfo.PlateBarcode;
                PlateQCInfo plateQCInfo;
                if (!plateQcMap.TryGetValue(sampleInfo.PlateBarcode, out plateQCInfo))
                {
                    // A new plate is seeded through InitplateQCInfo with its first file; later
                    // files go straight onto inputCelList, so InitplateQCInfo runs once per plate.
                    plateQCInfo = new PlateQCInfo();
                    plateQCInfo.InitplateQCInfo(new List<string> { celFile });
                    plateQcMap[sampleInfo.PlateBarcode] = plateQCInfo;
                }
                else
                {
                    plateQcMap[sampleInfo.PlateBarcode].inputCelList.Add(celFile);
                }
            }

            return plateQcMap;
        }

        /// <summary>
        /// Returns the well position and barcode of the first sample info from
        /// workflow.GetSampleInfos that has a barcode and whose FileName matches sampleIn, ignoring
        /// case. Both outputs stay string.Empty, never null, when nothing matches. Each call scans
        /// the whole list again.
        /// </summary>
        public static void GetWellPosAndBarcodeOfSample(IWorkflowInfo workflow, string sampleIn,
            out string wellPos, out string plateBarcode)
        {
            wellPos = string.Empty;
            plateBarcode = string.Empty;
            
            foreach (SampleInfo curInfo in workflow.GetSampleInfos())
            {
                if (string.IsNullOrEmpty(curInfo.PlateBarcode))
                {
                    continue;
                }

                if (string.Compare(curInfo.FileName, sampleIn, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    continue;
                }

                wellPos = curInfo.WellPosition;
                plateBarcode = curInfo.PlateBarcode;
                return;
            }
        }

        /// <summary>
        /// Writes CNQC_Plate_QCSummary.txt in OutputPath\CNData, one header row and one row per
        /// plate in cnQcMap's order. It does so only for the four copy-number categories that
        /// IsItCarrierScreeningOrDmetWorkflow also accepts, compared ignoring case. A null
        /// AnalysisCategory throws inside the try and, like a missing CNData folder, is only
        /// logged.
        /// </summary>
        public static void CreateCNQC_PlateQCSummaryFile(IWorkflowInfo workflow, IDictionary<string, CNQCInfo> cnQcMap)
        {
            try
            {
                if (!workflow.AnalysisCategory.Equals("cn_gt", StringComparison.OrdinalIgnoreCase) &&
                    !workflow.AnalysisCategory.Equals("cnvmix_gt", StringComparison.OrdinalIgnoreCase) &&
                    !workflow.AnalysisCategory.Equals("cn_gt_2", StringComparison.OrdinalIgnoreCase) &&
                    !workflow.AnalysisCategory.Equals("cnvmix_gt_2", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                string fpCNQCSummaryPath = Path.Combine(workflow.OutputPath, @"CNData\CNQC_Plate_QCSummary.txt");
                using (var cnqcSummaryTSWriter = new StreamWriter(new FileStream(fpCNQCSummaryPath, FileMode.Create)))
                {
                    // Write header
                    string headerString =
                        string.Join("\t", "plate_barcode",
                                    "Number of files analyzed",
                                    "Number of samples failing CNQC",
                                    "Number of samples passing CNQC",
                                    "Number of controls analyzed",
                                    "Number of controls failing CNQC",
                                    "Number of controls for CN tuning",
                                    "CN tuned using controls"
                                    );
                    cnqcSummaryTSWriter.WriteLine(headerString);

                    // No matter result we have to write file.
                    foreach (var cnQcEntry in cnQcMap)
                    {
                        // string.Join over objects calls ToString on each getter's result, so
                        // every value appears in its default text form.
                        string resultLine = string.Join(
                                                         "\t",
                                                         cnQcEntry.Key,
                                                         cnQcEntry.Value.GetNumOfSamples(),
                                                         cnQcEntry.Value.GetNumOfSamplesfailingCNQC(),
                                                         cnQcEntry.Value.GetNumOfSamplesPassingCNQC(),
                                                         cnQcEntry.Value.GetNumOfControlAnalyzed(),
                                                         cnQcEntry.Value.GetNumberofControlsFailingCNQC(),
                                                         cnQcEntry.Value.GetNumOfNumberofcontrolsforCNtunings(),
                                                         cnQcEntry.Value.GetCNtunedusingcontrols()
                                                         );
                        cnqcSummaryTSWriter.WriteLine(resultLine);
                    }
                    cnqcSummaryTSWriter.Flush();
                    cnqcSummaryTSWriter.Close();
                }
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile($"Exception in CreateCNQC_PlateQCSummaryFile StackTrace {ex.StackTrace}");
                JobOrderHelper.LogToFile($"Exception in CreateCNQC_PlateQCSummaryFile {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the CN report in OutputPath\CNData, preferring the CN report over the CNVMix
        /// report, then groups its rows by plate barcode into CNQCInfo objects and writes the CNQC
        /// plate summary. Returns at once, writing nothing, when neither report exists.
        /// </summary>
        public static void CreatePlatebarcodeToCnSummaryMap(IWorkflowInfo workflow)
        {
            if (!File.Exists(Path.Combine(workflow.OutputPath, @"CNData\AxiomCN.report.txt")) &&
                !File.Exists(Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.report.txt")))
            {
                return;
            }
            // Sorted with the same AlphaNumericComparer settings as the plate QC map, so CN
            // summary rows follow the same plate order.
            IDictionary<string, CNQCInfo> cnQcMap = new SortedDictionary<string, CNQCInfo>(new AlphaNumericComparer(1, -1));
            ICNReportTextTableReader curReader = null;
            try
            {
                string cnFile = Path.Combine(workflow.OutputPath, @"CNData\AxiomCN.report.txt");
                if (!File.Exists(cnFile))
                {
                    cnFile = Path.Combine(workflow.OutputPath, @"CNData\AxiomCNVMix.report.txt");
                }
                curReader = Bootstrapper.Resolve<ICNReportTextTableReader>();
                // The reader comes from Bootstrapper.Resolve and is given a read-only stream
                // before its Columns and rows are read.
                curReader.Initialize(new FileStream(cnFile, FileMode.Open, FileAccess.Read));
                int plateBarcodeIndex = -1;
                int controlChosenIndex = -1;
                int mapdIndex = -1;
                int cnPassesMAPDIndex = -1;
                int wavinessSDIndex = -1;
                int cnPassesWavinessSDIndex = -1;
                int CNpassesQCIndex = -1;
                int controlUsedIndex = -1;
                int NumberofcontrolsforCNtuningIndex = -1;
                int CNtunedusingcontrolsIndex = -1;

                // Column indexes are found by exact, case-sensitive name, and a later column with
                // the same name overwrites an earlier index. Any needed column that is absent
                // keeps -1 and takes the same failure path described below for the barcode column.
                foreach (ITableColumn curColumn in curReader.Columns)
                {
                    if (curColumn.Name == "zensaro-plate-barcode")
                    {
                        plateBarcodeIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "Control chosen")
                    {
                        controlChosenIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "MAPD")
                    {
                        mapdIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "CN passes MAPD")
                    {
                        cnPassesMAPDIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "WavinessSD")
                    {
                        wavinessSDIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "CN passes WavinessSD")
                    {
                        cnPassesWavinessSDIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "CN passes QC")
                    {
                        CNpassesQCIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "Control used")
                    {
                        controlUsedIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "Number of controls for CN tuning")
                    {
                        NumberofcontrolsforCNtuningIndex = curColumn.ColumnIndex;
                    }
                    if (curColumn.Name == "CN tuned using controls")
                    {
                        CNtunedusingcontrolsIndex = curColumn.ColumnIndex;
                    }
                }

                while (curReader.MoveNext())
                {
                    var curSample = curReader.Current.ID;
                    // A missing "zensaro-plate-barcode" column leaves the index at -1, and the
                    // indexing throws; the catch logs it and the finally still writes a summary
                    // for any plates gathered before the failure.
                    var sampleInfo = curReader.Current.ColumnValues[plateBarcodeIndex] as string;
                    CNQCInfo curCNQCInfo;
                    // The first row of a plate creates its CNQCInfo and sets PlateBarcode. Every
                    // row, first or later, then passes its sample ID and nine other column values,
                    // as text, to the plate's Update methods.
                    if (!cnQcMap.TryGetValue(sampleInfo, out curCNQCInfo))
                    {
                        curCNQCInfo = new CNQCInfo();
                        curCNQCInfo.PlateBarcode = sampleInfo;
                        curCNQCInfo.UpdateSampleInfo(curSample);
                        curCNQCInfo.UpdateControlchosenInfo(curReader.Current.ColumnValues[controlChosenIndex].ToString());
                        curCNQCInfo.UpdateMAPDInfo(curReader.Current.ColumnValues[mapdIndex].ToString());
                        curCNQCInfo.UpdateCNpassesMAPDInfo(curReader.Current.ColumnValues[cnPassesMAPDIndex].ToString());
                        curCNQCInfo.UpdateWavinessSDInfo(curReader.Current.ColumnValues[wavinessSDIndex].ToString());
                        curCNQCInfo.UpdateCNpassesWavinessSDInfo(curReader.Current.ColumnValues[cnPassesWavinessSDIndex].ToString());
                        curCNQCInfo.UpdateCNpassesQCInfo(curReader.Current.ColumnValues[CNpassesQCIndex].ToString());
                        curCNQCInfo.UpdateControlusedInfo(curReader.Current.ColumnValues[controlUsedIndex].ToString());
                        curCNQCInfo.UpdateNumberofcontrolsforCNtuningInfo(curReader.Current.ColumnValues[NumberofcontrolsforCNtuningIndex].ToString());
                        curCNQCInfo.UpdateCNtunedusingcontrolsInfo(curReader.Current.ColumnValues[CNtunedusingcontrolsIndex].ToString());
                        cnQcMap[curCNQCInfo.PlateBarcode] = curCNQCInfo;
                    }
                    else
                    {
                        // This branch makes the same Update calls as the one above, so a change to
                        // one has to be copied to the other for first and later rows of a plate to
                        // be handled alike.
                        curCNQCInfo = cnQcMap[sampleInfo];
                        curCNQCInfo.UpdateSampleInfo(curSample);
                        curCNQCInfo.UpdateControlchosenInfo(curReader.Current.ColumnValues[controlChosenIndex].ToString());
                        curCNQCInfo.UpdateMAPDInfo(curReader.Current.ColumnValues[mapdIndex].ToString());
                        curCNQCInfo.UpdateCNpassesMAPDInfo(curReader.Current.ColumnValues[cnPassesMAPDIndex].ToString());
                        curCNQCInfo.UpdateWavinessSDInfo(curReader.Current.ColumnValues[wavinessSDIndex].ToString());
                        curCNQCInfo.UpdateCNpassesWavinessSDInfo(curReader.Current.ColumnValues[cnPassesWavinessSDIndex].ToString());
                        curCNQCInfo.UpdateCNpassesQCInfo(curReader.Current.ColumnValues[CNpassesQCIndex].ToString());
                        curCNQCInfo.UpdateControlusedInfo(curReader.Current.ColumnValues[controlUsedIndex].ToString());
                        curCNQCInfo.UpdateNumberofcontrolsforCNtuningInfo(curReader.Current.ColumnValues[NumberofcontrolsforCNtuningIndex].ToString());
                        curCNQCInfo.UpdateCNtunedusingcontrolsInfo(curReader.Current.ColumnValues[CNtunedusingcontrolsIndex].ToString());
                        cnQcMap[sampleInfo] = curCNQCInfo;
                    }
                }
                // This return still runs the finally block, which is where the summary file is
                // written on success.
                return;
            }
            catch (Exception ex)
            {
                JobOrderHelper.LogToFile($"Exception in CreatePlatebarcodeToCNSummaryMap StackTrace {ex.StackTrace}");
                JobOrderHelper.LogToFile($"Exception in CreatePlatebarcodeToCNSummaryMap {ex.Message}");
            }
            finally
            {
                // The reader is disposed whether or not reading failed.
                if (curReader != null)
                {
                    curReader.Dispose();
                }
                // The summary is written from whatever plates were collected, on success or after
                // an exception. An empty map, as when the very first row fails, produces no file.
                if (cnQcMap.Count > 0)
                {
                    CreateCNQC_PlateQCSummaryFile(workflow, cnQcMap);
                }
            }
        }
    }
}
