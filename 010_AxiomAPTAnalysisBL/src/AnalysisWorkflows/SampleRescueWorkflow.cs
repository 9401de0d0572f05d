/*
 * Reruns genotyping for a sample rescue from an earlier batch, then brings that batch's QC and
 * SNPolisher output into the new result. Run records the workflow's cel list in OriginalCelsList
 * before genotyping, and the QC filters later use it to decide which rows, header entries and
 * counts survive. After APT2 genotyping succeeds, the QC files are filtered and copied and the
 * SNPolisher folder is copied. When the probeset id file differs from the one the source batch
 * used, the performance file is also cut down to the current probesets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using AGATHA_Resources.Helpers;
using Zensaro.AnalysisInterop;
using Zensaro.AnalysisInterop.MessageCallBackInterop;
using Zensaro.AnalysisInterop.ProgressCallBackInterop;
using AGATHA_Library;
using DataAccess;
using DataAccess.Services;
using AxiomAPTAnalysisBL.Properties;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows
{
    internal class SampleRescueWorkflow : AnalysisWorkflow
    {
        /// <summary>
        /// Cel list captured at the start of Run. QC filtering matches rows against it by
        /// lower-cased file name, so it must be set before any QC file is filtered.
        /// </summary>
        protected List<string> OriginalCelsList { get; private set; }

        /// <summary>
        /// The outcome is that of standalone genotyping, and genotypingResultsDir is passed through
        /// from it.
        /// </summary>
        public bool Run(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, out string genotypingResultsDir, AddStatusMessage addStatusMessage, SetProgressCount setProgressCount
            , StepProgress stepProgress, TerminateProgress terminateProgress)
        {
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;
            bool result = true;
            // The list constructor copies the entries, so the filter set does not follow later
            // changes to the workflow's list.
            OriginalCelsList = new List<string>(workflow.GetCelFileList());

            if (!RunGenotypingOnly(analysisResult, workflow, true, out genotypingResultsDir))
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Standalone runs load CurCelsList from the workflow; otherwise the caller must have set
        /// it already. Copying and filtering happen only after genotyping reports Success.
        /// </summary>
        public bool RunGenotypingOnly(IAnalysisResult analysisResultIn, IWorkflowInfo workflow, bool standAloneGenotyping, out string genotypingResultsDir)
        {
            bool result = false;
            analysisResult = analysisResultIn;
            genotypingResultsDir = String.Empty;

            if (standAloneGenotyping)
            {
                CurCelsList = workflow.GetCelFileList();
            }

            // With no cel files left, the run ends without genotyping: the workflow message is
            // cleared and the all-cels-failed text is shown as a warning instead.
            if (CurCelsList.Count <= 0)
            {
                JobOrderHelper.LogToFile(Resources.ErrAllCelsFailed);
                workflow.Message = string.Empty;            
                workflow.WorkflowWarning = Resources.ErrAllCelsFailed;
                return false;                
            }
            
            var stepResult = RunGenotypingUsingApt2Algorithm(workflow, standAloneGenotyping, out genotypingResultsDir);

            if (stepResult == ExecutionStatus.Success)
            {
                result = true;
            }

            if (result)
            {
                CopyQCFiles(workflow);
                CopySNPPolisherDirectory(workflow);

                string probesetIdFilename;
                // A false result means the probeset id file now configured differs from the source
                // batch's. The out value then names the current file to filter by.
                if (!CheckIfSameProbesetIdFile(workflow, out probesetIdFilename))
                {
                    FilterPsPerformanceFile(workflow, probesetIdFilename);
                }
            }            

            return result;
        }

        /// <summary>
        /// Reads currentValue from the first probeset-ids Parameter in the source batch's
        /// genotyping APT2 input XML and compares it with the probeset-ids entry of the current
        /// genotyping config. The comparison is ordinal and case-sensitive, and two null values
        /// count as equal.
        /// </summary>
        private bool CheckIfSameProbesetIdFile(IWorkflowInfo workflow, out string probesetIdFilename)
        {
            var appTmpfile = Path.Combine(workflow.SourceBatch, "Temp\\GenoTyping.APT2Input");
            var apt2Input = new XmlDocument();
            apt2Input.Load(appTmpfile);

            var attributeNodes = apt2Input.SelectNodes("//Parameter[@name='probeset-ids']");            
            var headerApt2FilePsFilename = attributeNodes?.Cast<XmlNode>().FirstOrDefault()?.Attributes.GetNamedItem("currentValue")?.Value;
            var config = ConfigurationInfoHelper.ReadAnalysisConfigurationInformationGenotyping(workflow, "ignored");
            probesetIdFilename = config.FirstOrDefault(x => x.Key == "probeset-ids").Value;
            return string.Equals(probesetIdFilename, headerApt2FilePsFilename);
        }

        private static void FilterPsPerformanceFile(IWorkflowInfo workflow, string probesetIdFilename)
        {
            // No probeset file configured means nothing is filtered.
            if (string.IsNullOrEmpty(probesetIdFilename))
            {
                return;
            }

            // Each line of the probeset file is one id. Matching is exact and case-sensitive, e.g.
            // with ps1 listed, a row starting "ps1\t" stays and one starting "ps2\t" is dropped.
            var keep = new HashSet<string>(File.ReadLines(probesetIdFilename));
            var filename = Path.Combine(workflow.OutputPath, "SNPolisher\\Ps.performance.txt");
            var newFilename =Path.Combine(workflow.OutputPath, "SNPolisher\\Ps.performance.txt.new");
            
            using (var originalFile = File.OpenText(filename))
            {
                using (var newFile = new StreamWriter(newFilename, false))
                {
                    var header = false;
                    string line;
                    while ((line = originalFile.ReadLine()) != null)
                    {
                        if (!header)
                        {
                            // Comment lines are copied as they are. The flag turns on at the first
                            // line not starting with #, which is still copied as the column
                            // header, and only the rows after it are filtered.
                            header = !line.StartsWith("#");
                            newFile.WriteLine(line);
                            continue;
                        }

                        var values = line.Split("\t".ToCharArray());
                        if (keep.Contains(values[0]))
                        {
                            newFile.WriteLine(line);
                        }
                    }
                }
            }

            // File.Replace puts the filtered file under the original name and keeps the previous
            // contents as Ps.performance.txt.orig.
            File.Replace(newFilename, filename, Path.Combine(workflow.OutputPath, "SNPolisher\\Ps.performance.txt.orig"));
            File.Delete(newFilename);
        }

        /// <summary>
        /// Three QC files are filtered down to this run's cels, and three summary files are deleted
        /// from the result folder rather than copied.
        /// </summary>
        private void CopyQCFiles(IWorkflowInfo workflow)
        {
            workflow.Message = string.Format("Copying and parsing QC files from " + workflow.SourceBatch);

            FilterAndCopyQCFile(workflow, "QC\\Geno-qcResults.txt");
            FilterAndCopyQCFile(workflow, "QC\\GenotypingQC.report.txt");
            FilterAndCopyQCFile(workflow, "QC\\Sample_QCFilteredCR.txt");

            RemoveFile(workflow, "QC\\Sample_QCSummary.txt");
            RemoveFile(workflow, "QC\\PlateQCDetails.txt");
            RemoveFile(workflow, "QC\\Plate_QCSummary.txt");
        }

        /// <summary>
        /// Deletes the destination first, so when the source batch lacks this file the result ends
        /// up without it instead of keeping an earlier one.
        /// </summary>
        private void FilterAndCopyQCFile(IWorkflowInfo workflow, string rootFilename)
        {
            var source = Path.Combine(workflow.SourceBatch, rootFilename);
            var destination = Path.Combine(analysisResult.FilePath, rootFilename);
            File.Delete(destination);
            FilterAndCopyQCFile(source, destination);
        }

        /// <summary>
        /// Makes two passes over the source. The first counts data rows for kept cels, and the
        /// second writes a trimmed copy with the cel header fields rewritten to match. Cels are
        /// compared by lower-cased file name, so directories and case in OriginalCelsList do not
        /// matter.
        /// </summary>
        private void FilterAndCopyQCFile(string source, string destination)
        {
            if (!File.Exists(source))
            {
                return;
            }

            var keep = new HashSet<string>();
            foreach (var cel in OriginalCelsList)
            {
                keep.Add(Path.GetFileName(cel).ToLower());
            }

            var filterCount = 0;

            using (var reader = File.OpenText(source))
            {
                // Counting starts after what Utils.SkipHeaders consumes, so only the lines after
                // that block are counted.
                Utils.SkipHeaders(reader, out _);

                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var values = line.Split(new[] {'\t'});
                    if (values.Length == 0 || !keep.Contains(values[0].ToLower()))
                    {
                        continue;
                    }
                    
                    ++filterCount;
                }
            }

            using (var reader = File.OpenText(source))
            {
                using (var writer = File.CreateText(destination))
                {
                    // Captures the N of an opt-cel-N header entry so it can be renumbered.
                    var regex = new Regex(@"^#%.*-opt-cel-(?<celnumber>[0-9])+=.*");
                    
                    string line;
                    var index = 1;
                    string header = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines are trimmed and blank ones dropped, so the copy keeps no blank
                        // lines or surrounding whitespace.
                        line = line.Trim();
                        if (string.IsNullOrEmpty(line))
                        {
                            continue;
                        }

                        if (line.StartsWith("#") || line == string.Empty)
                        {
                            if (line.StartsWith("#%"))
                            {
                                // The count entry takes the number of rows counted in the first
                                // pass, e.g. opt-cel-count=3 becomes opt-cel-count=2 when two rows
                                // match. A line that does not split into exactly two parts on = is
                                // copied unchanged.
                                if (line.Contains("opt-cel-count"))
                                {
                                    var parts = line.Split(new char[] { '=' });
                                    if (parts.Length == 2)
                                    {
                                        line  = string.Format(string.Format("{0}={1}", parts[0], filterCount));
                                    }
                                }
                                else if (!line.Contains("opt-cel-file") && line.Contains("opt-cel-"))
                                {
                                    // handle opt-cel-[0-9] fields
                                    var parts = line.Split(new char[] { '=' });
                                    // Per-cel entries survive only if their value is a kept cel
                                    // name, and they are renumbered from 1 in order. For example,
                                    // opt-cel-1=a.CEL, opt-cel-2=b.CEL and opt-cel-3=c.CEL, with a
                                    // and c kept, become opt-cel-1=a.CEL and opt-cel-2=c.CEL.
                                    if (parts.Length != 2 || !keep.Contains(parts[1].ToLower()))
                                    {
                                        continue;
                                    }

                                    line = regex.ReplaceGroup(line, "celnumber", index.ToString()); 
                                    ++index;
                                }
                            }
                        }
                        else
                        {
                            // The first non-comment line is the column header and is always
                            // copied. Later lines are data rows, kept only when their first tab
                            // field is a kept cel name.
                            if (header == null)
                            {
                                header = line;
                            }
                            else
                            {
                                var values = line.Split(new char[] {'\t'});
                                if (values.Length == 0 || !keep.Contains(values[0].ToLower()))
                                {
                                    continue;
                                }
                            }
                        }

                        writer.WriteLine(line);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes from the result folder only; File.Delete does nothing when the file is absent.
        /// </summary>
        private void RemoveFile(IWorkflowInfo workflow, string rootFilename)
        {
            var destination = Path.Combine(analysisResult.FilePath, rootFilename);
            File.Delete(destination);
        }

        /// <summary>
        /// Copies only the top-level files of the source SNPolisher folder, overwriting files of
        /// the same name; subfolders are not copied.
        /// </summary>
        private void CopySNPPolisherDirectory(IWorkflowInfo workflow)
        {
            workflow.Message = string.Format("Copying SNPolisher files from " + workflow.SourceBatch);

            var source = Path.Combine(workflow.SourceBatch, "SNPolisher");
            var destination = Path.Combine(analysisResult.FilePath, "SNPolisher");

            Directory.CreateDirectory(destination);

            foreach (var file in Directory.GetFiles(source, "*", SearchOption.TopDirectoryOnly))
            {
                // The target path is built by replacing the source folder text in the file path
                // with the destination folder.
                File.Copy(file, file.Replace(source, destination), true);
            }
        }
    }
}
