/*
 * Measures how closely each sample's genotype calls agree with the calls of reference samples read
 * from a tab-separated file, and uses the results to choose control samples.
 * CalculateConcordanceVsRef first needs two thresholds, then reads the reference file into a map
 * from probeset ID to calls, collecting expected well positions from the comment lines before the
 * header. It then streams the sample calls table once, counting compared and matching calls for
 * each reference/sample pair. It logs every pair, lists the samples that pass both thresholds, and
 * finally sets each plate's control count and whether its controls sit only in expected wells.
 */
using AGATHA.Pipeline;
using DataAccess;
using DataAccess.Interfaces;
using DataAccess.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace AxiomAPTAnalysisBL
{
    /// <summary>
    /// One result row: the matching and compared call counts for a reference/sample pair, and their
    /// ratio in the range 0 to 1.
    /// </summary>
    class ConcordanceInfo
    {
        public string Base { get; set; }
        public string Ref { get; set; }
        public int NumCalledSnps { get; set; }
        public int NumConcordantSnps { get; set; }

        public float ConcordanceValue { get; set; }

        /// <summary>
        /// The third argument is the concordant count and the fourth is the called count, the
        /// reverse of the property order.
        /// </summary>
        public ConcordanceInfo(string b, string r, int nConcordanceSnps, int nCalledSnps, float cv)
        {
            Base = b;
            Ref = r;
            NumCalledSnps = nCalledSnps;
            NumConcordantSnps = nConcordanceSnps;
            ConcordanceValue = cv;
        }
    }

    class ConcordanceHelper
    {
        /// <summary>
        /// Maps a probeset ID to its reference calls, one per reference column in header order.
        /// </summary>
        Dictionary<string, List<string>> SNPRef;
        /// <summary>
        /// Header names after the ID column; a name's position here indexes the same sample's call
        /// in every SNPRef list.
        /// </summary>
        string[] RefSamples;
        List<ConcordanceInfo> SNPConcordances;
        /// <summary>
        /// Filled from '#%well-' lines and never cleared, so reusing one helper keeps adding to it.
        /// </summary>
        List<string> ExpectedWells = new List<string>();

        private void CheckHeaderValidityRule(bool rule)
        {
            if (!rule)
            {
                throw new Exception("The reference file is not in the correct format. The first column header must be 'Probe Set ID' or 'SNP' or 'probeset_id' and the second column header must contain 'Call' or 'Consensus'.");
            }
        }

        private void ValidateHeader(string header)
        {
            string[] pieces = header.Split('\t');

            // The header needs an ID column and at least one call column. Only the first two names
            // are checked, and the rest are taken as further reference samples.
            CheckHeaderValidityRule(pieces.Length >= 2);

            CheckHeaderValidityRule(_acceptableFirstColumn.Contains(pieces[0], StringComparer.OrdinalIgnoreCase));
            CheckHeaderValidityRule(_secondColumnRegex.IsMatch(pieces[1]));

            RefSamples = new string[pieces.Length - 1];
            for (int i = 1; i < pieces.Length; i++)
            {
                RefSamples[i - 1] = pieces[i];
            }
        }

        private bool LineIsCommented(string line)
        {
            // Blank lines and lines whose first non-space character is '#' count as comments.
            return string.IsNullOrWhiteSpace(line) ||
                   string.IsNullOrEmpty(line) || line.TrimStart().StartsWith("#");

        }
        private bool LineIsWellPos(string line)
        {
            // A well line is a comment of the form '#%well-...=value'. Blank lines also pass this
            // check but add no well, because they contain no '='.
            return string.IsNullOrWhiteSpace(line) ||
                   string.IsNullOrEmpty(line) || line.TrimStart().StartsWith("#%well-");

        }

        private string ReadLineSkippingComments(TextReader reader)
        {
            string line;
            do
            {
                line = reader.ReadLine();

                if (LineIsWellPos(line))
                {
                    // With RemoveEmptyEntries, a line ending in '=' yields one piece and is
                    // ignored. When the value itself contains '=', only the part before its next
                    // '=' is kept.
                    string[] pieces = line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (pieces.Length >= 2)
                    {
                        ExpectedWells.Add(pieces[1]);
                    }
                }
            } while (LineIsCommented(line));

            // Returns null when the reader ends before a non-comment line.
            if (line != null)
            {
                return line.Trim();
            }
            return null;
        }

        private void ReadReferenceFile(string _referenceFile)
        {
            using (StreamReader reader = new StreamReader(_referenceFile))
            {
                SNPRef = new Dictionary<string, List<string>>();

                // The first non-comment line is the header. Well lines are gathered only here,
                // because '#' lines after the header are skipped by the loop below without being
                // recorded.
                string header = ReadLineSkippingComments(reader);

                ValidateHeader(header);

                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();

                    if (string.IsNullOrWhiteSpace(line) || LineIsCommented(line)) continue;
                  
                    // Empty cells are kept so each call stays in its reference sample's column;
                    // rows need at least an ID and one call.
                    string[] pieces = line.Split(new[] { '\t' }, StringSplitOptions.None);

                    // Rows with only an ID and no calls are dropped.
                    if (pieces.Length >= 2)
                    {
                        List<string> calls;

                        // A repeated ID appends its calls after the first row's. The comparison
                        // loop reads only the first RefSamples.Length entries, so it uses the
                        // first row's calls.
                        if (!SNPRef.TryGetValue(pieces[0], out calls))
                        {
                            calls = new List<string>();

                            for (int i = 1; i < pieces.Length; i++)
                            {
                                calls.Add(pieces[i]);
                            }

                            SNPRef[pieces[0]] = calls;
                        }
                        else
                        {
                            //in case snp is in the list more than once
                            for (int i = 1; i < pieces.Length; i++)
                            {
                                SNPRef[pieces[0]].Add(pieces[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each plate, counts the inputs found in the control list, ignoring case. It clears
        /// the normal-wells flag when any such control sits in a well absent from ExpectedWells, so
        /// with no well lines read, any control clears it.
        /// </summary>
        public void Set_CNQC_cols_PlateSummary(IWorkflowInfo workflow, List<string> ControlSamplesAll, IDictionary<string, PlateQCInfo> plateQcMap)
        {
            string barcode, wellPos;
            var sampleInfos = workflow.GetSampleInfos();

            foreach (var C in plateQcMap)
            {
                int num_C_samples = 0;

                C.Value.Setcontrols_in_normal_wells(true);

                foreach (string celname in C.Value.inputCelList)
                {
                    // Well and barcode are looked up for every input, but only the well is used,
                    // and only for controls.
                    WorkflowHelper.GetWellPosAndBarcodeOfSample(workflow, celname, out wellPos, out barcode);
                    if (ControlSamplesAll.FindIndex(x => x.Equals(celname, StringComparison.OrdinalIgnoreCase)) != -1)
                    {
                        num_C_samples++;
                    }
                    if ((ControlSamplesAll.FindIndex(x => x.Equals(celname, StringComparison.OrdinalIgnoreCase)) != -1) &&
                        (ExpectedWells.FindIndex(x => x.Equals(wellPos, StringComparison.OrdinalIgnoreCase)) == -1))
                    {
                        C.Value.Setcontrols_in_normal_wells(false);
                    }
                }
                C.Value.SetNumberofcontrolsfound(num_C_samples);
            }
        }

        private readonly string[] _acceptableFirstColumn = new[] { "probe set id", "snp", "probeset_id" };
        /// <summary>
        /// The second header name must be CR, Call or Consensus in any case, either alone or joined
        /// to other words by '-', '_', '.' or a space. For example 'Sample_1 Call' and 'consensus'
        /// match, but 'Recall' does not.
        /// </summary>
        private readonly Regex _secondColumnRegex = new Regex(@"^([-\w\._ ]*[-_\. ])?(CR|call|consensus)([-_\. ][-\w\._ ]*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

        public List<ConcordanceInfo> CalculateConcordanceVsRef(IWorkflowInfo workflow, string concordanceRefFile, List<string> CurCelsList, IDictionary<string, PlateQCInfo> plateQcMap, out bool thresholdsMissing)
        {
            // The out flag is set only when a threshold is missing. The method then returns before
            // reading any file, handing back whatever SNPConcordances already held.
            thresholdsMissing = false;

            workflow.Message = "Reading Reference File..........";

            List<Threshold> thresholds = ConfigurationInfoHelper.ReadThresholdConfigurationInformationSampleQc(workflow);


            Threshold thres1;
            float desiredValue1;
            // The concordance threshold is in percent and is compared below against the ratio
            // times 100.
            if (WorkflowHelper.GetThresholdVal("ctrl_min_concordance", thresholds, out thres1, out desiredValue1))
            {
                JobOrderHelper.LogToFileCNcontrolSamplesDetails("#" + thres1.Display + thres1.Operand +
                                                     Utils.RoundFloatToStringEnglishCulture(desiredValue1));
            }
            else
            {
                workflow.Message = "Expected Control concordance threshold is missing.";
                JobOrderHelper.LogToFile(workflow.Message);
                thresholdsMissing = true;
                return SNPConcordances;
            }

            Threshold thres2;
            float desiredValue2;
            if (WorkflowHelper.GetThresholdVal("ctrl_min_snp_comparisons", thresholds, out thres2, out desiredValue2))
            {
                JobOrderHelper.LogToFileCNcontrolSamplesDetails("#" + thres2.Display + thres2.Operand +
                                                     Utils.RoundFloatToStringEnglishCulture(desiredValue2));
            }
            else
            {
                workflow.Message = "Expected Control comparisons threshold is missing.";
                JobOrderHelper.LogToFile(workflow.Message);
                thresholdsMissing = true;
                return SNPConcordances;
            }

            ReadReferenceFile(concordanceRefFile);

            SNPConcordances = new List<ConcordanceInfo>();

            IProbesetIdTextTableReader aptCallsTable = null;

            string[] sampleIds = null;

            workflow.Message = "Calculate Concordance Vs Reference File..........";

            try
            {
                // The calls table is opened from QC\AxiomSS1.calls.txt under the output path, and
                // the reader is disposed in the finally block.
                aptCallsTable = Bootstrapper.Resolve<IProbesetIdTextTableReader>();

                ((IStreamInitialize)aptCallsTable).Initialize(new FileStream(Path.Combine(workflow.OutputPath, @"QC\AxiomSS1.calls.txt"), FileMode.Open, FileAccess.Read));

                // Sample order follows the table's columns, and every count array below is indexed
                // the same way.
                int nSamples = aptCallsTable.Columns.Length;

                sampleIds = new string[nSamples];
                for (int i = 0; i < nSamples; i++)
                {
                    sampleIds[i] = aptCallsTable.Columns[i].Name;
                }

                // Two tallies for each reference sample, with one slot per table column: calls
                // compared and calls that match.
                Dictionary<string, int[]> comparisonCountsPerSamples = new Dictionary<string, int[]>();
                Dictionary<string, int[]> concordanceCountsPerSamples = new Dictionary<string, int[]>();
                foreach (string sampleId in RefSamples)
                {
                    comparisonCountsPerSamples[sampleId] = new int[nSamples];
                    concordanceCountsPerSamples[sampleId] = new int[nSamples];
                }

                int[] concordanceCount = null;
                while (aptCallsTable.MoveNext())
                {
                    ITableRow line = aptCallsTable.Current;

                    List<string> refCalls;
                    // Probesets absent from the reference are skipped entirely.
                    if (!SNPRef.TryGetValue(line.ID, out refCalls))
                        continue;

                    for (int i = 0; i < RefSamples.Length; i++)
                    {
                        var comparisonCount = comparisonCountsPerSamples[RefSamples[i]];
                        concordanceCount = concordanceCountsPerSamples[RefSamples[i]];

                        AptCall refCall;
                        // A reference call that does not parse, or is a no-call, is not compared
                        // against any sample.
                        if (AptCallConverter.TryParse(refCalls[i], out refCall) && refCall != AptCall.NoCall)
                        {
                            //count for each sample
                            for (int j = 0; j < sampleIds.Length; j++)
                            {
                                // Each cell must be an integer. A value of -1 is a no-call and is
                                // left out of both tallies; any other value matches when it equals
                                // the numeric value of the reference call. A non-integer cell
                                // throws, and the table is still disposed.
                                int sampleCall = int.Parse(line.ColumnValues[j] as string);

                                if (sampleCall != -1)
                                {
                                    comparisonCount[j]++;
                                    if (sampleCall == (int)refCall)
                                    {
                                        concordanceCount[j]++;
                                    }
                                }
                            }
                        }
                    }
                }

                if (RefSamples != null)
                {
                    // Headers are written to the details log and both control-sample logs before
                    // any rows.
                    JobOrderHelper.LogToFileCNcontrolSamplesDetails(
                    @"Reference Sample	Sample	% Concordance	Number of SNPs Called	Number of Concordant SNPs");

                    JobOrderHelper.LogToFileCNcontrolSamplesAll(@"control_samples");
                    JobOrderHelper.LogToFileCNcontrolSamplesPass(@"control_samples");


                    List<string> ControlSamplesAll = new List<string>();
                    List<string> ControlSamplesPass = new List<string>();

                    //foreach control sample, calc concordance
                    for (int i = 0; i < RefSamples.Length; i++)
                    {
                        for (int j = 0; j < nSamples; j++)
                        {
                            PlateQCInfo Cplate;

                            var comparisonCount = comparisonCountsPerSamples[RefSamples[i]];
                            concordanceCount = concordanceCountsPerSamples[RefSamples[i]];

                            // A pair with 950 matches in 1000 compared calls gives 0.95, logged as
                            // 95. A pair with no compared calls gets 0 instead of dividing by
                            // zero.
                            float concordance = ((comparisonCount[j] == 0) ? 0.0f : ((float)concordanceCount[j] / (float)comparisonCount[j]));

                            ConcordanceInfo ci = new ConcordanceInfo(RefSamples[i], sampleIds[j], concordanceCount[j], comparisonCount[j], concordance);
                            SNPConcordances.Add(ci);

                            JobOrderHelper.LogToFileCNcontrolSamplesDetails(string.Join("\t",
                                RefSamples[i], sampleIds[j],
                                Utils.RoundFloatToStringEnglishCulture(concordance*100),
                                comparisonCount[j],
                                concordanceCount[j]));

                            // A sample qualifies against this reference when its compared count
                            // meets the comparisons threshold and its percent concordance meets
                            // the concordance threshold. Passing against any one reference is
                            // enough.
                            if (DataComparison.CompareThreshold(comparisonCount[j], desiredValue2, thres2.Operand, thres2.Min, thres2.Max)
                                && DataComparison.CompareThreshold(concordance * 100, desiredValue1, thres1.Operand, thres1.Min, thres1.Max))
                            {
                                // Each name is added once, ignoring case, even when the sample
                                // passes against several references.
                                if (ControlSamplesAll.FindIndex(x => x.Equals(sampleIds[j], StringComparison.OrdinalIgnoreCase)) == -1)
                                {
                                    ControlSamplesAll.Add(sampleIds[j]);
                                    JobOrderHelper.LogToFileCNcontrolSamplesAll(sampleIds[j]);
                                }
                                // The pass list also requires the sample name to equal the file
                                // name of an entry in CurCelsList.
                                if ((CurCelsList.FindIndex(x => Path.GetFileName(x).Equals(sampleIds[j], StringComparison.OrdinalIgnoreCase)) != -1) &&
                                    (ControlSamplesPass.FindIndex(x => x.Equals(sampleIds[j], StringComparison.OrdinalIgnoreCase)) == -1))
                                {
                                    ControlSamplesPass.Add(sampleIds[j]);
                                    JobOrderHelper.LogToFileCNcontrolSamplesPass(sampleIds[j]);
                                }

                            }
                        }
                    }
                    // An empty list leads to deletion of the matching list file under CNData, if
                    // it exists.
                    if (ControlSamplesAll.Count <= 0)
                    {
                        string controlSamplesFile = Path.Combine(workflow.OutputPath, @"CNData\CNcontrolSamples.all.txt");
                        if (File.Exists(controlSamplesFile))
                            Utils.TryDeleteFile(controlSamplesFile);
                    }
                    if (ControlSamplesPass.Count <= 0)
                    {
                        string controlSamplesFile = Path.Combine(workflow.OutputPath, @"CNData\CNcontrolSamples.pass.txt");
                        if (File.Exists(controlSamplesFile))
                            Utils.TryDeleteFile(controlSamplesFile);
                    }

                    // Plate flags are set from the all-controls list, not the pass list.
                    Set_CNQC_cols_PlateSummary(workflow, ControlSamplesAll, plateQcMap);
                }
            }
            finally
            {
                if (aptCallsTable != null)
                {
                    aptCallsTable.Dispose();
                }
            }

            // Holds one entry per reference/sample pair in reference-major order. A probeset
            // shared with the reference is needed for any count to be nonzero.
            return SNPConcordances;
        }
    }
}
