/*
 * Writes the sample QC summary from one QCResultsInfo in two places: a "#%"-prefixed block in
 * QC\Sample_QCSummary.txt, recreated on each call, and a framed block appended to the workflow log
 * file. Both derive the same counts: samples passing DQC, samples passing DQC and QC call rate,
 * and samples also passing plate QC, plus failing samples, the average call rate of the final
 * passing samples, and sex call counts. The file divides by the full input CEL list, while the log
 * divides by the size of the CEL-to-barcode map. Both methods catch every exception, so a summary
 * failure does not stop the workflow.
 */
using System;
using System.Collections.Generic;
using DataAccess;
using System.IO;
using System.Linq;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.QC
{
    public static class QCSummaryHelper
    {
        /// <summary>
        /// Add sample qcs summary to file
        /// </summary>
        /// <param name="qcSummaryDirectory"></param>
        public static void CreateSampleQCSummaryFile(string qcSummaryDirectory, List<string> inputCelsList, Dictionary<string, string> celToBarcodeMap, QCResultsInfo results, List<string> allCelFilesList, bool useIdentifiedLabel = true)
        {
            try
            {
                // FileMode.Create replaces any earlier summary file.
                using (TextWriter tw = new StreamWriter(new FileStream(Path.Combine(qcSummaryDirectory, "QC\\Sample_QCSummary.txt"), FileMode.Create)))
                {
                    int passingDQCcount = results.PassedDishQCFiles.Count();
                    int passingDQCandQCCRcount = results.PassedQCCallRateFiles.Count();
                    // The plate QC pass count is the call rate passes minus the plate-level
                    // failures; for example, 90 - 6 = 84.
                    int oKPlatesInputCount = passingDQCandQCCRcount - results.FailedAvgQCCallRateFiles.Count;
                    float percentOKSamplesForPlate = 0;
                    // Example: 84 passing out of 100 input files gives 84. An empty input list
                    // gives 0 instead of dividing by zero.
                    if ((allCelFilesList.Count) != 0)
                        percentOKSamplesForPlate = ((float)oKPlatesInputCount / (float)allCelFilesList.Count) * 100;
                    else
                        percentOKSamplesForPlate = 0;
                    tw.WriteLine(String.Format("#%Number of input samples=@{0}", allCelFilesList.Count));
                    // Only the labels change between modes; the counts are the same.
                    if (useIdentifiedLabel)
                    {
                        tw.WriteLine(String.Format("#%Samples passing identification=@{0} out of @{1}",
                            inputCelsList.Count, allCelFilesList.Count));
                        tw.WriteLine(String.Format("#%Samples passing identification and DQC=@{0} out of @{1}",
                            passingDQCcount, allCelFilesList.Count));
                        tw.WriteLine(String.Format("#%Samples passing identification, DQC and QC CR=@{0} out of @{1}",
                            passingDQCandQCCRcount, allCelFilesList.Count));
                        tw.WriteLine(String.Format("#%Samples passing identification, DQC, QC CR and Plate QC=@{0} out of @{1} ({2}%)",
                            oKPlatesInputCount, allCelFilesList.Count, Utils.RoundFloatToStringEnglishCulture(percentOKSamplesForPlate)));
                    }
                    else
                    {
                        tw.WriteLine(String.Format("#%Samples passing DQC=@{0} out of @{1}",
                            passingDQCcount, allCelFilesList.Count));
                        tw.WriteLine(String.Format("#%Samples passing DQC and QC CR=@{0} out of @{1}",
                            passingDQCandQCCRcount, allCelFilesList.Count));
                        tw.WriteLine(String.Format("#%Samples passing DQC, QC CR and Plate QC=@{0} out of @{1} ({2}%)",
                            oKPlatesInputCount, allCelFilesList.Count, Utils.RoundFloatToStringEnglishCulture(percentOKSamplesForPlate)));
                    }
                    // Example: 100 mapped samples, 84 passing and 2 without QC information give 14
                    // failing samples. The total here is the map size, which can differ from the
                    // input list count used above.
                    int failingSamples = (celToBarcodeMap.Count) - oKPlatesInputCount
                        - results.MissingQCInfoCelsList.Count;
                    tw.WriteLine(String.Format("#%Number of failing samples=@{0}", failingSamples));

                    float averageQCOfPassingSamples = 0;
                    // The line is written only when some sample passed call rate QC. Samples later
                    // removed by plate QC are left out of the average; for example, 0.99 and 0.97
                    // with the second sample's plate failing gives 0.99.
                    if (results.PassedQCCallRateFiles.Count > 0)
                    {
                        float averageQCSum = 0;
                        int okQCSamplesCount = 0;
                        foreach (KeyValuePair<string, float> item in results.PassedQCCallRateFiles)
                        {
                            if (!results.FailedAvgQCCallRateFiles.ContainsKey(item.Key))
                            {
                                averageQCSum += item.Value;
                                okQCSamplesCount++;
                            }
                        }
                        averageQCOfPassingSamples = 0;
                        if (okQCSamplesCount > 0)
                        {
                            averageQCOfPassingSamples = averageQCSum / okQCSamplesCount;
                        }
                        tw.WriteLine("#%Average QC CR for the passing samples=@" + Utils.RoundFloatToStringEnglishCulture(averageQCOfPassingSamples));
                    }
                    // Keys are written as stored, then any of female, male and unknown that is
                    // missing is added as 0. For example, {male: 3} gives "male=3 female=0
                    // unknown=0 ".
                    if (results.GenderInfo.Count > 0)
                    {
                        string genderInfo = string.Empty;
                        foreach (KeyValuePair<string, int> item in results.GenderInfo)
                        {
                            genderInfo += item.Key + "=" + item.Value.ToString() + " ";
                        }
                        if (!results.GenderInfo.ContainsKey("female"))
                        {
                            genderInfo += "female=0 ";
                        }
                        if (!results.GenderInfo.ContainsKey("male"))
                        {
                            genderInfo += "male=0 ";
                        }
                        if (!results.GenderInfo.ContainsKey("unknown"))
                        {
                            genderInfo += "unknown=0 ";
                        }
                        tw.WriteLine("#%Sex Calls Counts=" + genderInfo);
                    }
                    tw.Flush();
                    tw.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the partial file stays as written.
                JobOrderHelper.LogToFile("**" + ex.Message);
            }
        }

        public static void AddSampleQCSummaryToAxiomWorkflowLogFile(string qcSummaryDirectory, List<string> celsList, Dictionary<string, string> celToBarcodeMap, QCResultsInfo results, bool useIdentifiedLabel = true)
        {
            try
            {
                // The second argument, true, appends to the existing workflow log instead of
                // replacing it.
                using (StreamWriter tw = new StreamWriter(Path.Combine(qcSummaryDirectory, JobOrderHelper.GetWorkflowLogFileName()), true))
                {
                    int passingDQCcount = results.PassedDishQCFiles.Count();
                    int passingDQCandQCCRcount = results.PassedQCCallRateFiles.Count();
                    int oKPlatesInputCount = passingDQCandQCCRcount - results.FailedAvgQCCallRateFiles.Count;
                    float percentOKSamplesForPlate = 0;
                    // Unlike the file summary, this percentage divides by the map size.
                    if ((celToBarcodeMap.Count) != 0)
                        percentOKSamplesForPlate = ((float)oKPlatesInputCount / (float)celToBarcodeMap.Count) * 100;
                    else
                        percentOKSamplesForPlate = 0;
                    tw.WriteLine("##########################################################");
                    tw.WriteLine("Sample QC summary");
                    tw.WriteLine("");
                    tw.WriteLine(String.Format("Number of input samples=@{0}", celToBarcodeMap.Count));
                    if (useIdentifiedLabel)
                    {
                        tw.WriteLine(String.Format("Samples passing identification=@{0} out of @{1}",
                            celsList.Count, celToBarcodeMap.Count));
                        tw.WriteLine(String.Format("Samples passing identification and DQC=@{0} out of @{1}",
                            passingDQCcount, celToBarcodeMap.Count));
                        tw.WriteLine(String.Format("Samples passing identification, DQC and QC CR=@{0} out of @{1}",
                            passingDQCandQCCRcount, celToBarcodeMap.Count));
                        tw.WriteLine(String.Format("Samples passing identification, DQC, QC CR and Plate QC=@{0} out of @{1} ({2}%)",
                           oKPlatesInputCount, celToBarcodeMap.Count, Utils.RoundFloatToStringEnglishCulture(percentOKSamplesForPlate)));
                    }
                    else
                    {
                        tw.WriteLine(String.Format("Samples passing DQC=@{0} out of @{1}",
                            passingDQCcount, celToBarcodeMap.Count));
                        tw.WriteLine(String.Format("Samples passing DQC and QC CR=@{0} out of @{1}",
                            passingDQCandQCCRcount, celToBarcodeMap.Count));
                        tw.WriteLine(String.Format("Samples passing DQC, QC CR and Plate QC=@{0} out of @{1} ({2}%)",
                            oKPlatesInputCount, celToBarcodeMap.Count, Utils.RoundFloatToStringEnglishCulture(percentOKSamplesForPlate)));
                    }
                    int failingSamples = (celToBarcodeMap.Count) - oKPlatesInputCount
                        - results.MissingQCInfoCelsList.Count;
                    tw.WriteLine(String.Format("Number of failing samples=@{0}", failingSamples));
                    // This count of samples without QC information appears only in the log
                    // version.
                    tw.WriteLine(String.Format("Number of input samples without QC information=@{0}", results.MissingQCInfoCelsList.Count));

                    float averageQCOfPassingSamples = 0;
                    if (results.PassedQCCallRateFiles.Count > 0)
                    {
                        float averageQCSum = 0;
                        int okQCSamplesCount = 0;
                        foreach (KeyValuePair<string, float> item in results.PassedQCCallRateFiles)
                        {
                            if (!results.FailedAvgQCCallRateFiles.ContainsKey(item.Key))
                            {
                                averageQCSum += item.Value;
                                okQCSamplesCount++;
                            }
                        }
                        averageQCOfPassingSamples = 0;
                        if (okQCSamplesCount > 0)
                        {
                            averageQCOfPassingSamples = averageQCSum / okQCSamplesCount;
                        }
                        tw.WriteLine("Average QC CR for the passing samples: " + Utils.RoundFloatToStringEnglishCulture(averageQCOfPassingSamples));
                    }
                    if (results.GenderInfo.Count > 0)
                    {
                        string genderInfo = string.Empty;
                        foreach (KeyValuePair<string, int> item in results.GenderInfo)
                        {
                            genderInfo += item.Key + "=" + item.Value.ToString() + " ";
                        }
                        if (!results.GenderInfo.ContainsKey("female"))
                        {
                            genderInfo += "female=0 ";
                        }
                        if (!results.GenderInfo.ContainsKey("male"))
                        {
                            genderInfo += "male=0 ";
                        }
                        if (!results.GenderInfo.ContainsKey("unknown"))
                        {
                            genderInfo += "unknown=0 ";
                        }
                        tw.WriteLine("Sex Calls Counts=" + genderInfo);
                    }
                    tw.WriteLine("##########################################################");
                    tw.Flush();
                    tw.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
