/*
 * Builds a WPF FlowDocument that summarizes one analysis result: header facts, optional analysis
 * messages, sample, CN, plate, reference and probeset sections, and finally the QC thresholds that
 * applied. The constructor reads an optional threshold settings file from the result directory
 * into _thresholdConfig. CreateDocument then creates a fresh FlowDocumentBuilder and calls each
 * Create* method in a fixed order, and each of those appends its titles, lists and tables to that
 * shared builder. Most sections are added only when the matching report file exists in the result
 * or the matching table view model is present. Data comes from the injected table view models,
 * from report text files read through readers resolved from Bootstrapper, and from HDF5 and XML
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;
using AGATHA_ResultViews.Document;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_Resources;
using AGATHA_Resources.Helpers;
using DataAccess;
using DataAccess.Hdf5;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Summary
{
    /// <summary>
    /// One instance can produce several documents: each CreateDocument call starts a new builder,
    /// while the threshold configuration loaded at construction and the _isLogged flag carry over
    /// between calls.
    /// </summary>
    public class SummaryDocumentFactory
    {
        /// <summary>
        /// Set at the start of CreateDocument and written to by every Create* method, so none of
        /// those methods can run before CreateDocument has assigned it.
        /// </summary>
        private FlowDocumentBuilder _documentBuilder;

        /// <summary>
        /// Decides whether the plate summary offers a View details button; the constructor always
        /// overwrites this initializer with its showButton argument.
        /// </summary>
        private readonly bool _showButton = true;
        private readonly ILibraryService _libService;
        private readonly IAnalysisResult _analysisResult;
        private readonly ILoggingService _loggingService;
        private readonly IConfigurationService _configurationService;
        private readonly Table.SampleTable.ISampleTableTabVM _sampleTableTab;
        private readonly SummaryVM _summaryVm;
        private readonly Table.SNPSummary.SNPSummaryTabVM _snpSummaryTab;
        /// <summary>
        /// Null when the threshold settings file is absent. CreateThresholds then adds nothing, and
        /// CreateCNQCMetricsPlateSummary passes null thresholds to its reader.
        /// </summary>
        private readonly ThresholdConfiguration _thresholdConfig;
        /// <summary>
        /// Limits the missing-threshold message to one log entry per factory, even when
        /// CreateDocument runs more than once.
        /// </summary>
        private bool _isLogged;

        public SummaryDocumentFactory(ILibraryService libService, IAnalysisResult analysisResult, ILoggingService loggingService, IConfigurationService configurationService, Table.SampleTable.ISampleTableTabVM sampleTableTab, SummaryVM summaryVm, Table.SNPSummary.SNPSummaryTabVM snpSummaryTab, bool showButton = true)
        {
            _libService = libService;
            _analysisResult = analysisResult;
            _loggingService = loggingService;
            _configurationService = configurationService;
            _sampleTableTab = sampleTableTab;
            _summaryVm = summaryVm;
            _snpSummaryTab = snpSummaryTab;
            _showButton = showButton;
            // The settings file sits under AxiomAnalysisSuiteData in the result directory. If it
            // is missing, the constructor returns here and _thresholdConfig stays null.
            var thresholdReportPath = Path.Combine(_analysisResult.DirectoryPath, @"AxiomAnalysisSuiteData\AnalysisConfiguration.threshold_settings");
            if (!File.Exists(thresholdReportPath))
                return;
            using (var reader = new StreamReader(thresholdReportPath))
            {
                // TryLoad fills _thresholdConfig through out. If loading fails, the field keeps
                // whatever TryLoad leaves there, which CreateThresholds treats as "no thresholds"
                // when it is null.
                ThresholdConfiguration.TryLoad(reader.BaseStream, out _thresholdConfig);
            }
        }

        public FlowDocument CreateDocument()
        {
            // A new builder per call means sections from an earlier document never leak into the
            // next one.
            _documentBuilder = new FlowDocumentBuilder().SetBackground(Brushes.White);

            // Sections appear in the order of the calls below, so moving a call moves its section
            // in the output.
            CreateDocumentSummary();
            if (IsInitialOrBPCNReferenceWorkflow)
            {
                // Added only for the three CN reference creation workflows named in
                // IsInitialOrBPCNReferenceWorkflow.
                CreateAnalysisMsgSummary();
            }

            // The cached setting hides the CN sample summary, the CN plate sections, the probeset
            // summary and all thresholds only when it equals exactly "True"; "true" or a missing
            // value leaves them shown.
            var hideSNPQCClassificationStr = _configurationService.GetCachedValue("HideSNPQCClassification");
            bool hideSNPQCClassification = hideSNPQCClassificationStr == "True";

            // Create sample QC Summary if exist
            if (_sampleTableTab != null && _sampleTableTab.Table != null && _analysisResult.PartExists(@"QC\Sample_QCSummary.txt"))
                CreateSampleSummary();

            // Create CN QC metric if exist
            if (HasCNSummarySection && !hideSNPQCClassification)
                CreateCnSampleSummary();

            // Create Metric Section QC Metrics if exist
            if (_analysisResult.PartExists(@"QC\Plate_QCSummary.txt"))
                CreatePlateSummary();

            // Create Reference QC metric if exist
            if (_analysisResult.PartExists(@"CNRef\cnregion.normal_report.txt"))
                CreateRefCreationNormalSummary();

            // At most one CN plate section appears: the CNQC plate summary file takes precedence,
            // otherwise the first existing CN report feeds the metrics summary. The probeset
            // summary is skipped for the dual workflow.
            if (!hideSNPQCClassification)
            {
                // Create CN Summary if exist
                if (_analysisResult.PartExists(@"CNData\CNQC_Plate_QCSummary.txt"))
                    CreateCNQCPlateSummary();
                else if (_analysisResult.AnyPartExists(@"CNData\AxiomCN.report.txt", @"CNData\AxiomCNVMix.report.txt", @"CNData\AxiomHMM.report.txt"))
                    CreateCNQCMetricsPlateSummary();

                // Create SNP Summary if exist
                if (_snpSummaryTab != null && _snpSummaryTab.Table != null && !_analysisResult.WorkflowMode.WorkflowName.Equals("dual"))
                    CreateSnpSummary();

                // Runs even when nothing else in this block was added, because it checks the
                // tables and the loaded configuration itself.
                CreateThresholds();
            }

            return _documentBuilder.GetDocument();
        }

        /// <summary>
        /// Each threshold category is looked up by name, ignoring case, and converted to display
        /// pairs. It is shown only when it has at least one visible entry and passes the workflow
        /// filter: if the workflow mode has no workflow keys every category passes, otherwise the
        /// category's WorkflowKeys must contain the current workflow name. Sample and SNP
        /// thresholds additionally require their tables to be loaded.
        /// </summary>
        private void CreateThresholds()
        {
            if (_thresholdConfig == null)
            {
                if (!_isLogged)
                {
                    _loggingService.Information($"Threshold information is not available.");
                    _isLogged = true;
                }

                return;
            }

            var workflowName = _analysisResult.WorkflowMode.WorkflowName;

            // Sample QC Thresholds
            if (_sampleTableTab != null && _sampleTableTab.Table != null &&
                _sampleTableTab.Table.AllColumns.Any(c => c.ColumnKey == "axiom_dishqc_DQC" || c.ColumnKey == "qc_call_rate"))
            {
                // Reached only when the sample table has a DQC or call rate column; a missing
                // sample_qc category yields no values and so no section.
                var sampleQCStep = _thresholdConfig.Categories.FirstOrDefault(t => "sample_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                var sampleQCValues = ConvertThresholdValue(sampleQCStep).ToArray();
                if (sampleQCValues.Length > 0)
                {
                    // The Length check above guarantees sampleQCStep is not null here, because
                    // ConvertThresholdValue yields nothing for a null step.
                    if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                       (sampleQCStep.WorkflowKeys != null && sampleQCStep.WorkflowKeys.Contains(workflowName)))
                    {
                        _documentBuilder.AddSectionTitle("Sample QC Thresholds");
                        _documentBuilder.AddList(sampleQCValues);
                    }
                }
            }

            // CN QC metric thresholds
            var cnSampleQCStep = _thresholdConfig.Categories.FirstOrDefault(t => "cn_sample_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            // Unlike the sample and SNP thresholds, the CN and reference categories below do not
            // depend on any table being loaded.
            var cnSampleQCValues = ConvertThresholdValue(cnSampleQCStep).ToArray(); ;
            if (cnSampleQCValues.Length > 0)
            {
                if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                       (cnSampleQCStep.WorkflowKeys != null && cnSampleQCStep.WorkflowKeys.Contains(workflowName)))
                {
                    _documentBuilder.AddSectionTitle("CN QC Thresholds");
                    _documentBuilder.AddList(cnSampleQCValues);
                }
            }

            // CN Discovery Region QC Metric
            var cnDiscoveryRegionStep = _thresholdConfig.Categories.FirstOrDefault(t => "cn_discovery_region_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            var cnDiscoveryRegionQCValues = ConvertThresholdValue(cnDiscoveryRegionStep).ToArray(); ;
            if (cnDiscoveryRegionQCValues.Length > 0)
            {
                if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                    (cnDiscoveryRegionStep.WorkflowKeys != null && cnDiscoveryRegionStep.WorkflowKeys.Contains(workflowName)))
                {
                    _documentBuilder.AddSectionTitle("CN Region QC Thresholds");
                    _documentBuilder.AddList(cnDiscoveryRegionQCValues);
                }
            }

            // SNP thresholds are listed only when the SNP summary table is present, independent of
            // the dual-workflow check in CreateDocument.
            if (_snpSummaryTab != null && _snpSummaryTab.Table != null)
            {
                // SNP QC Thresholds
                var snpSummaryStep = _thresholdConfig.Categories.FirstOrDefault(t => "snp_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                var snpSummaryValues = ConvertThresholdValue(snpSummaryStep).ToArray();
                if (snpSummaryValues.Length > 0)
                {
                    if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                       (snpSummaryStep.WorkflowKeys != null && snpSummaryStep.WorkflowKeys.Contains(workflowName)))
                    {
                        _documentBuilder.AddSectionTitle("SNP QC Thresholds");
                        _documentBuilder.AddList(snpSummaryValues);
                    }
                }
            }

            // Multi-Allelic SNP QC Thresholds
            var MaSnpQCStep = _thresholdConfig.Categories.FirstOrDefault(t => "MA_SNP_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            // The category name is compared ignoring case, so ma_snp_qc or MA_SNP_QC in the
            // settings also match.
            var MaSnpQCValues = ConvertThresholdValue(MaSnpQCStep).ToArray();
            if (MaSnpQCValues.Length > 0)
            {
                if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                   (MaSnpQCStep.WorkflowKeys != null && MaSnpQCStep.WorkflowKeys.Contains(workflowName)))
                {
                    _documentBuilder.AddSectionTitle("Multi-Allelic SNP QC Thresholds");
                    _documentBuilder.AddList(MaSnpQCValues);
                }
            }

            // Reference QC metric thresholds
            var refStep = _thresholdConfig.Categories.FirstOrDefault(t => "cn_ref_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            var refValues = ConvertThresholdValue(refStep).ToArray(); ;
            if (refValues.Length > 0)
            {
                // The null-conditional form behaves like the explicit null checks in the other
                // blocks, since refValues is non-empty only when refStep exists.
                if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                       (refStep?.WorkflowKeys?.Contains(workflowName) == true))
                {
                    _documentBuilder.AddSectionTitle("CN Reference QC Thresholds");
                    _documentBuilder.AddList(refValues);
                }
            }

            // Multiplate Normalization thresholds
            var multiPlateStep = _thresholdConfig.Categories.FirstOrDefault(t => "multi_plate_norm".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            var multiPlateValues = ConvertThresholdValue(multiPlateStep).ToArray(); ;
            if (multiPlateValues.Length > 0)
            {
                if ((!_analysisResult.WorkflowMode.HasWorkflowKeys) ||
                        (multiPlateStep.WorkflowKeys != null && multiPlateStep.WorkflowKeys.Contains(workflowName)))
                {
                    _documentBuilder.AddSectionTitle("Multiplate Normalization Thresholds");
                    _documentBuilder.AddList(multiPlateValues);
                }
            }
        }

        /// <summary>
        /// Lazily yields (Display, text) pairs for the visible, named thresholds of a step, in
        /// their stored order; a null step yields nothing, which callers use as their not-found
        /// case. Float thresholds get an operand prefix, defaulting to ≥, and the value is
        /// re-rendered in the current culture when Utils.TryParseFloat accepts it. Other types show
        /// the raw value, or an empty string for null.
        /// </summary>
        private IEnumerable<Tuple<string, string>> ConvertThresholdValue(ThresholdStep step)
        {
            if (step == null)
                yield break;

            foreach (var threshold in step.Thresholds)
            {
                if (string.IsNullOrWhiteSpace(threshold.Name) ||
                    !threshold.IsVisible)
                    continue;

                if (threshold.DataType != null &&
                    string.Equals(threshold.DataType, "float", StringComparison.CurrentCultureIgnoreCase))
                {
                    // For Display "DQC", an empty Operand and Value "0.82" read as 0.82, the pair
                    // is ("DQC", "≥ 0.82") in a culture with a decimal point or "≥ 0,82" in one
                    // with a comma; an unparsable value is kept verbatim after the operand.
                    var operand = string.IsNullOrWhiteSpace(threshold.Operand) ? "≥" : threshold.Operand;
                    var val = Utils.TryParseFloat(threshold.Value, out var data)
                        ? data.ToString(CultureInfo.CurrentCulture)
                        : threshold.Value;
                    yield return Tuple.Create(threshold.Display, operand + " " + val);
                }
                else
                {
                    yield return Tuple.Create(threshold.Display, threshold.Value ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Adds the probeset count first. If the ConversionType, affy_snp_id, BestProbeset and
        /// BestandRecommended columns all exist, a single pass over every row fills the tallies for
        /// a conversion-type table, the marker metrics, a best-probeset conversion table and, when
        /// a passBACTest column exists, a batch allele consistency table.
        /// </summary>
        private void CreateSnpSummary()
        {
            _documentBuilder.AddSectionTitle("ProbeSet Metrics Summary");
            _documentBuilder.AddList(new[] {
                Tuple.Create("Number of ProbeSets", _snpSummaryTab.Table.FullCollection.Length.ToString()),
            });

            var columnConversionType = _snpSummaryTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "ConversionType");
            var columnSnpId = _snpSummaryTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "affy_snp_id");
            var columnBestProbeset = _snpSummaryTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "BestProbeset");
            var columnBestAndRecommended = _snpSummaryTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "BestandRecommended");
            var columnPassBACTest = _snpSummaryTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "passBACTest");
            // Without one of these four columns only the probeset count is shown; passBACTest
            // alone is optional.
            if (columnConversionType == null || columnSnpId == null || columnBestProbeset == null || columnBestAndRecommended == null)
            {
                return;
            }

            var conversionValues = columnConversionType.GetStringValueRetriever();
            var snpIdValues = columnSnpId.GetStringValueRetriever();
            var bestProbesetValues = columnBestProbeset.GetStringValueRetriever();
            var bestAndRecommendedValues = columnBestAndRecommended.GetStringValueRetriever();
            var passBatcValues = columnPassBACTest != null ? columnPassBACTest.GetStringValueRetriever() : null;

            var countConversions = new Dictionary<string, int>();
            var bestProbesetConversions = new Dictionary<string, int>();
            var uniqueMarkers = new HashSet<string>();

            var bestProbesetCount = 0;
            var bestAndRecommendedCount = 0;

            // Row 0 counts all probesets and row 1 only BestandRecommended ones; column 0 is pass
            // and column 1 is fail.
            int[][] passFailCounts = new int[2][];
            passFailCounts[0] = new int[] { 0, 0 };
            passFailCounts[1] = new int[] { 0, 0 };

            foreach (var row in _snpSummaryTab.Table.FullCollection)
            {
                Debug.Assert(conversionValues != null, nameof(conversionValues) + " != null");
                // Best probesets are tallied only for rows that also have a conversion type, so
                // bestProbesetCount can be lower than the number of rows whose BestProbeset equals
                // 1.
                if (conversionValues.TryGetValue(row, out var conversionValue) && !string.IsNullOrEmpty(conversionValue))
                {
                    countConversions.TryGetValue(conversionValue, out var countInMap);
                    countConversions[conversionValue] = countInMap + 1;

                    if (bestProbesetValues.TryGetValue(row, out var bestProbesetValue) && !string.IsNullOrEmpty(bestProbesetValue) && bestProbesetValue == "1")
                    {
                        bestProbesetConversions.TryGetValue(conversionValue, out var bpCountInMap);
                        bestProbesetConversions[conversionValue] = bpCountInMap + 1;
                        bestProbesetCount++;
                    }
                }

                // Several probesets can share one affy_snp_id; the set counts each marker once.
                if (snpIdValues.TryGetValue(row, out var snpId) && !string.IsNullOrEmpty(snpId))
                {
                    uniqueMarkers.Add(snpId);
                }

                Debug.Assert(bestAndRecommendedValues != null, nameof(bestAndRecommendedValues) + " != null");
                // bestRecVal stays in scope after this if and is null when the lookup fails, so
                // the BAC block below treats such rows as not BestandRecommended.
                if (bestAndRecommendedValues.TryGetValue(row, out var bestRecVal) && !string.IsNullOrEmpty(bestRecVal))
                {
                    if (bestRecVal == "1")
                    {
                        bestAndRecommendedCount++;
                    }
                }

                if (passBatcValues != null)
                {
                    if (passBatcValues.TryGetValue(row, out var passBatcValue) && !string.IsNullOrEmpty(passBatcValue))
                    {
                        // Any non-empty value other than pass, in any letter case, counts as a
                        // failure; empty or missing values count toward neither.
                        if (passBatcValue.ToLower().Equals("pass"))
                        {
                            passFailCounts[0][0]++;
                            if (bestRecVal == "1")
                            {
                                passFailCounts[1][0]++;
                            }
                        }
                        else
                        {
                            passFailCounts[0][1]++;
                            if (bestRecVal == "1")
                            {
                                passFailCounts[1][1]++;
                            }
                        }
                    }
                }
            }

            if (countConversions.Count > 0)
            {
                // Sorted by count, largest first. Percentages divide by all rows: 600 of 1000
                // probesets gives 60 before Utils.RoundDoubleToString formats it.
                var mappings = countConversions.OrderByDescending(m => m.Value).ToArray();

                _documentBuilder
                    .AddTable()
                    .SetMinimalCellWidth(69)
                    .AddColumn(columnConversionType.ColumnName, mappings.Select(mapping => mapping.Key))
                    .AddColumn("Count", mappings.Select(mapping => mapping.Value.ToString(CultureInfo.CurrentCulture)))
                    .AddColumn("Percentage", mappings.Select(mapping => Utils.RoundDoubleToString((mapping.Value / Convert.ToDouble(_snpSummaryTab.Table.FullCollection.Length)) * 100.0)));
            }

            _documentBuilder.AddSectionTitle("Marker Metrics Summary");

            // Percent BestandRecommended divides by distinct markers, not probesets: 450
            // BestandRecommended rows over 500 markers gives 90.
            _documentBuilder.AddList(new List<Tuple<string, string>>
            {
                Tuple.Create("Number of Markers", uniqueMarkers.Count().ToString()),
                Tuple.Create("Number of BestandRecommended", bestAndRecommendedCount.ToString()),
                Tuple.Create("Percent BestandRecommended", Utils.RoundDoubleToString((Convert.ToDouble(bestAndRecommendedCount) / uniqueMarkers.Count()) * 100.0))
            });

            // When no row had BestProbeset equal to 1 the method returns here, so the batch allele
            // consistency table below is also left out.
            if (bestProbesetConversions.Count <= 0)
                return;

            // These percentages also divide by the distinct marker count rather than the probeset
            // count.
            var mappingsfiltered = bestProbesetConversions.OrderByDescending(m => m.Value).ToArray();

            _documentBuilder
                .AddTable()
                .SetMinimalCellWidth(69)
                .AddColumn(columnConversionType.ColumnName, mappingsfiltered.Select(mapping => mapping.Key))
                .AddColumn("Count", mappingsfiltered.Select(mapping => mapping.Value.ToString(CultureInfo.CurrentCulture)))
                .AddColumn("Percentage", mappingsfiltered.Select(mapping => Utils.RoundDoubleToString((mapping.Value / Convert.ToDouble(uniqueMarkers.Count())) * 100.0)));

            // Example: 90 passing and 10 failing probesets give Number 100, Percent Passing 90 and
            // Percent Failing 10. A row with no counted values shows 0.0 for both percentages
            // instead of dividing by zero.
            if (passBatcValues != null)
            {
                var header1 = new string[] { "Total Probesets", "BestAndRecommended" };
                _documentBuilder.AddSectionTitle("Batch Allele Consistency Summary");
                _documentBuilder
                    .AddTable()
                    .SetMinimalCellWidth(69)
                    .AddColumn("Category", header1)
                    .AddColumn("Number", passFailCounts.Select(n => (n[0] + n[1]).ToString()))
                    .AddColumn("Percent Passing", passFailCounts.Select(n => (n[0] + n[1]) > 0 ? Utils.RoundDoubleToString((double)n[0] / Convert.ToDouble(n[0] + n[1]) * 100.0) : "0.0"))
                    .AddColumn("Percent Failing", passFailCounts.Select(n => (n[0] + n[1]) > 0 ? Utils.RoundDoubleToString((double)n[1] / Convert.ToDouble(n[0] + n[1]) * 100.0) : "0.0"));
            }
        }

        /// <summary>
        /// Uses ordinal, case-sensitive comparisons against the three reference creation workflow
        /// names.
        /// </summary>
        private bool IsInitialOrBPCNReferenceWorkflow =>
            _analysisResult.WorkflowMode.WorkflowName.Equals("initial_copynumber_ref_creation") ||
            _analysisResult.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation") ||
            _analysisResult.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation_step2");

        /// <summary>
        /// The header list falls back from the result's display name to the library's array for the
        /// package name, and then to Unknown.
        /// </summary>
        private void CreateDocumentSummary()
        {
            _documentBuilder.AddDocumentTitle("Analysis Summary");

            string arrayName = _analysisResult.ArrayDisplayName;

            if (string.IsNullOrEmpty(arrayName))
            {
                IArrayType at = _libService.GetArrayByPackage(_analysisResult.ArrayTypePackageName);
                arrayName = at?.DisplayName ?? "Unknown";
            }

            var items = new List<Tuple<string, string>>
            {
                Tuple.Create("Batch Name", _analysisResult.BatchName),
                Tuple.Create("Array Package Name", _analysisResult.ArrayTypePackageName),
                Tuple.Create("Array Display Name", arrayName),
                Tuple.Create("Workflow Type", _analysisResult.WorkflowMode?.DisplayName),
                Tuple.Create("Date Created", _analysisResult.DateCreated.ToString(CultureInfo.CurrentCulture)),
            };

            _documentBuilder.AddBoldedList(items);
        }

        /// <summary>
        /// For best_practices_copynumber_ref_creation, only the file name of the reference-file
        /// input of the matching configuration step is listed, or an empty string when either is
        /// missing. The other reference workflows list the result's reference name and its workflow
        /// messages.
        /// </summary>
        private void CreateAnalysisMsgSummary()
        {
            _documentBuilder.AddDocumentTitle("Analysis Messages");

            if (_analysisResult.WorkflowMode.WorkflowName.Equals("best_practices_copynumber_ref_creation"))
            {
                var step = _analysisResult.GetAnalysisConfiguration().Steps.FirstOrDefault(s => s.Name.Equals("best_practices_copynumber_ref_creation"));
                var bpref = step?.AnalysisFiles.FirstOrDefault(af => af.Name.Equals("reference-file"))?.FileName ?? "";
                
                var items = new List<Tuple<string, string>>
                {
                    Tuple.Create("Tested CN Reference", System.IO.Path.GetFileName(bpref)),
                };

                _documentBuilder.AddBoldedList(items);
                return;
            }

            // A single message is shown as is and no messages leave the status null. Two or more
            // are all joined one per line, with a leading newline so the list starts below the
            // label.
            var workflowMessage = _analysisResult.WorkflowMessages.LastOrDefault();

            if (_analysisResult.WorkflowMessages.Count > 1)
            {
                workflowMessage = $"{System.Environment.NewLine}{string.Join(System.Environment.NewLine, _analysisResult.WorkflowMessages)}";
            }
            
            var analysisItems = new List<Tuple<string, string>>
            {
                Tuple.Create("Tested CN Reference", _analysisResult.ReferenceName),
                Tuple.Create("Workflow Status", workflowMessage),
            };

            _documentBuilder.AddBoldedList(analysisItems);
        }

        /// <summary>
        /// Called only when the Sample_QCSummary.txt part exists. Header key/value pairs from the
        /// file become list items, except the count of input samples without QC information. Gender
        /// in a key is shown as Sex, values pass through FormatSpecialValue, three items derived
        /// from other files are appended, and the file's header comments go to the builder with the
        /// list.
        /// </summary>
        private void CreateSampleSummary()
        {
            _documentBuilder.AddSectionTitle("Sample Summary");

            string[] ignoredHeaderKey = { "Number of input samples without QC information" };

            List<string> headerComments;
            var items = new List<Tuple<string, string>>();

            string qcSummaryFile = Path.Combine(_analysisResult.DirectoryPath, @"QC\Sample_QCSummary.txt");
            using (StreamReader stream = new StreamReader(qcSummaryFile))
            {
                Utils.SkipHeadersWithComments(stream, out var headers, out headerComments);
                foreach (var header in headers)
                {
                    if (!ignoredHeaderKey.Contains(header.Key))
                        items.Add(Tuple.Create(header.Key.Replace("Gender", "Sex"), FormatSpecialValue(header.Value)));
                }
            }

            // These items follow the file's own entries in this order: inbred penalty, prior
            // model, SNP list.
            AddInbredPenaltyApplied(items);
            AddPriorModelFile(items);
            AddSnpListFile(items);

            _documentBuilder.AddListWithComments(headerComments, items);
        }

        /// <summary>
        /// Counts come from the sample table: passing is the row count minus the rows
        /// GetFailedCnQcSamplesCount flags, so 96 samples with 3 failures shows 93.
        /// </summary>
        private void CreateCnSampleSummary()
        {
            _documentBuilder.AddSectionTitle("Sample Summary");
            var items = new List<Tuple<string, string>>();

            // Computed before the null check below; it returns 0 itself when the table or its rows
            // are missing.
            int failedSamplesCount = GetFailedCnQcSamplesCount();

            if (_sampleTableTab.Table?.FullCollection == null)
                return;

            int sampleCount = _sampleTableTab.Table.FullCollection.Count();
            // Shown as NA when neither the CN data file nor a Temp input names a reference.
            string refFileName = GetReferanceFileName();
            items.Add(new Tuple<string, string>("Number of samples", sampleCount.ToString()));
            items.Add(new Tuple<string, string>("Samples passing CN QC", (sampleCount - failedSamplesCount).ToString()));
            items.Add(new Tuple<string, string>("Reference file", !string.IsNullOrEmpty(refFileName) ? refFileName : "NA"));

            _documentBuilder.AddList(items);
        }

        /// <summary>
        /// Only the presence of Inbred.txt is checked, not its content.
        /// </summary>
        private void AddInbredPenaltyApplied(List<Tuple<string, string>> items)
        {
            var inbredFile = Path.Combine(_analysisResult.DirectoryPath, "AxiomAnalysisSuiteData", "Inbred.txt");
            var inbredPenaltyApplied = File.Exists(inbredFile) ? "yes" : "no";
            items.Add(Tuple.Create("Inbred Penalty Applied", inbredPenaltyApplied));
        }

        /// <summary>
        /// Adds Prior Model File only when the report header has the priors input key; the value is
        /// reduced to its file name.
        /// </summary>
        private void AddPriorModelFile(List<Tuple<string, string>> items)
        {
            var axiomGT1Report = Path.Combine(_analysisResult.DirectoryPath, "AxiomGT1.report.txt");
            if (File.Exists(axiomGT1Report))
            {
                using (var stream = new StreamReader(axiomGT1Report))
                {
                    Utils.SkipHeadersWithComments(stream, out var headers, out var _);
                    if (headers.TryGetValue("zensaro-algorithm-param-apt-opt-genotyping-node:snp-priors-input-file",
                        out var priorInputForSnp))
                    {
                        var fileName = Path.GetFileName(priorInputForSnp);
                        items.Add(Tuple.Create("Prior Model File", fileName));
                    }
                }
            }
        }
        
        /// <summary>
        /// Unlike AddPriorModelFile, this adds its item whenever AxiomGT1.report.txt exists,
        /// showing none when the probeset ids header is absent.
        /// </summary>
        private void AddSnpListFile(List<Tuple<string, string>> items)
        {
            var axiomGT1Report = Path.Combine(_analysisResult.DirectoryPath, "AxiomGT1.report.txt");
            if (File.Exists(axiomGT1Report))
            {
                var snpListFile = "none";
                using (var stream = new StreamReader(axiomGT1Report))
                {
                    Utils.SkipHeadersWithComments(stream, out var headers, out var _);
                    
                    if (headers.TryGetValue("zensaro-algorithm-param-apt-opt-probeset-ids",
                        out var priorInputForSnp))
                    {
                        snpListFile = Path.GetFileName(priorInputForSnp);
                    }
                }

                items.Add(Tuple.Create("SNP List File", snpListFile));
            }
        }

        /// <summary>
        /// Get the Referance file name
        /// </summary>
        private string GetReferanceFileName()
        {
            // Prefers the reference-file header parameter of the CN data file chosen by
            // GetCNDataFile. Otherwise it reads a copy number APT2Input file under Temp. Only the
            // file name part is returned, or an empty string when neither source is present.
            string result;
            // GetCNDataFile returns an empty string for workflows other than copy_number_discovery
            // and copy_number_fixed, which sends this method to the Temp fallback.
            string cnDataFile = GetCNDataFile();
            if (!string.IsNullOrEmpty(cnDataFile))
            {
                using (var reader = new Hdf5RefFileReader())
                {
                    // The parameter key match ignores case, and only the last path segment of its
                    // value is kept.
                    reader.Open(cnDataFile);
                    result = Path.GetFileName(reader.GetAllParameters("Header")
                        .Find(n => n.Key.Equals("reference-file", StringComparison.OrdinalIgnoreCase)).Value);
                }
            }
            else
            {
                // The first file whose name ends with either suffix, ignoring case, is used.
                // FirstOrDefault gives null when none match, and File.Exists(null) is false, so
                // that case returns an empty string.
                var cnxml = Directory.EnumerateFiles(Path.Combine(_analysisResult.DirectoryPath, "Temp")).Where(s =>
                    s.EndsWith("CopynumberFixedRegions.APT2Input", StringComparison.OrdinalIgnoreCase) ||
                    s.EndsWith("Copynumber.APT2Input", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (File.Exists(cnxml))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(cnxml);
                    // The XPath picks the first Parameter element named reference-file anywhere in
                    // the document, and its currentValue attribute holds the path; a missing
                    // attribute ends the null-conditional chain.
                    result = Path.GetFileName(doc.SelectNodes("//Parameter[@name='reference-file']")
                        ?.Cast<XmlNode>().FirstOrDefault()?.Attributes
                        .GetNamedItem("currentValue")?.Value);
                    
                }
                else
                {
                    result = "";
                }
            }

            return result;
        }

        /// <summary>
        /// Return Number CN metric QC failed samples - MAPD and Waviness SD
        /// </summary>
        private int GetFailedCnQcSamplesCount()
        {
            // Uses the threshold configuration supplied by the analysis result, not the settings
            // file read in the constructor, and matches the category name exactly.
            var result = 0;
            ThresholdConfiguration threshold = _analysisResult.GetThresholdConfiguration();
            if (threshold == null)
                return 0;

            var cnQcStep = threshold.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc");

            if (cnQcStep == null || _sampleTableTab.Table?.FullCollection == null)
                return 0;

            foreach (var row in _sampleTableTab.Table.FullCollection)
            {
                // Only the mapd-max and waviness-sd-max thresholds are checked, against the MAPD
                // and WavinessSD columns; other thresholds are skipped.
                foreach (var item in cnQcStep.Thresholds)
                {
                    ColumnVM column;
                    if (item.Name == "mapd-max")
                    {
                        column = _sampleTableTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "MAPD");
                    }
                    else if (item.Name == "waviness-sd-max")
                    {
                        column = _sampleTableTab.Table.AllColumns.FirstOrDefault(c => c.ColumnKey == "WavinessSD");
                    }
                    else
                        continue;

                    
                    // Rows without a float value in the column are not counted for that threshold.
                    if (column.GetFloatValueRetriever().TryGetValue(row, out var metricValue))
                    {
                        // The threshold value is parsed with the current culture. A sample counts
                        // once: after its first failing threshold the inner loop stops, so a row
                        // failing both MAPD and Waviness SD adds 1, not 2. A null result from
                        // PassThreshold is not a failure.
                        var cnQcMetricFlag = new Table.CellBackgroundConverter.FloatThresholdChecker(float.Parse(item.Value), item.Operand);
                        var thresholdPasses = cnQcMetricFlag.PassThreshold(metricValue);
                        if (thresholdPasses != null && thresholdPasses == false)
                        {
                            result++;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Renders the CNQC plate summary file as a table: a Plate Barcode column of row IDs,
        /// followed by one column per reader column, with nulls shown as empty text.
        /// </summary>
        private void CreateCNQCPlateSummary()
        {
            _documentBuilder.AddSectionTitle("CN Summary");

            using (var stream = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, @"CNData\CNQC_Plate_QCSummary.txt")))
            using (var plateReader = Bootstrapper.Resolve<IPlateSummaryTableReader>())
            {
                plateReader.Initialize(stream.BaseStream);
                var table = _documentBuilder.AddTable();
                var headers = new[] { "Plate Barcode" }.Concat(plateReader.Columns.Select(column => column.DisplayName)).ToArray();
                // Each row becomes its ID followed by its values as text. Transpose turns the row
                // sequences into column sequences, so columns[i] is the data under headers[i].
                var columns = plateReader.AsEnumerable().Select(row => (new[] { row.ID } as IEnumerable<string>).Concat((row.ColumnValues as object[]).Select(value => value == null ? string.Empty : value.ToString()))).Transpose().ToArray();
                for (int i = 0; i < headers.Length; i++)
                {
                    table.AddColumn(headers[i], columns[i]);
                }
            }
        }

        /// <summary>
        /// Thresholds are matched by their Display text, MAPD and Waviness SD, not by threshold
        /// name. Each is null when absent or when no settings file was loaded, and both reach the
        /// reader as the operand-plus-value text built by ConvertThresholdValue.
        /// </summary>
        private void CreateCNQCMetricsPlateSummary()
        {
            _documentBuilder.AddSectionTitle("CN QC Metrics Summary");

            var cnQcStep = _thresholdConfig?.Categories.FirstOrDefault(t => "cn_sample_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
            var sampleQCValues = ConvertThresholdValue(cnQcStep).ToArray();
            var mapdThreshold = sampleQCValues.FirstOrDefault(x => x.Item1 == "MAPD")?.Item2;
            var wavinessThreshold = sampleQCValues.FirstOrDefault(x => x.Item1 == "Waviness SD")?.Item2;

            // Opens the first existing report among the three, checked in the same order
            // CreateDocument used to decide that this section is needed.
            using (var stream = new StreamReader(_analysisResult.FirstFilenameThatExists(@"CNData\AxiomCN.report.txt", @"CNData\AxiomCNVMix.report.txt", @"CNData\AxiomHMM.report.txt")))
            using (var plateReader = Bootstrapper.Resolve<IPlateSummaryCNMetricsTableReader>())
            {
                plateReader.Initialize(stream.BaseStream, mapdThreshold, wavinessThreshold);
                var table = _documentBuilder.AddTable();
                var headers = new[] { "Plate Barcode" }.Concat(plateReader.Columns.Select(column => column.DisplayName)).ToArray();
                // Unlike the other plate tables, rows are ordered by their first cell, the plate
                // ID, before being turned into columns.
                var columns = plateReader.AsEnumerable().Select(row => (new[] { row.ID } as IEnumerable<string>).Concat((row.ColumnValues as object[]).Select(value => value == null ? string.Empty : value.ToString()))).OrderBy(row => row.First()).Transpose().ToArray();
                for (int i = 0; i < headers.Length; i++)
                {
                    table.AddColumn(headers[i], columns[i]);
                }
            }
        }

        /// <summary>
        /// The plate QC summary reader is always used. When Sample_QCFilteredCR.txt exists, its
        /// reader is added and both are merged by the duplicate column filter reader. The reader
        /// and prefix lists are parallel, one entry per reader, with null prefixes.
        /// </summary>
        private void CreatePlateSummary()
        {
            _documentBuilder.AddSectionTitle("Plate QC Summary");

            var readers = new List<ITableReader>();
            var fatColumnPrefixes = new List<string>();
            var skimColumnPrefixes = new List<string>();
            
            var plateQCSummaryStream = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, @"QC\Plate_QCSummary.txt"));
            var plateQCSummaryReader = Bootstrapper.Resolve<IPlateSummaryTableReader>();
            plateQCSummaryReader.Initialize(plateQCSummaryStream.BaseStream);
            readers.Add(plateQCSummaryReader);
            fatColumnPrefixes.Add(null);
            skimColumnPrefixes.Add(null);
            
            if (_analysisResult.PartExists(@"QC\Sample_QCFilteredCR.txt"))
            {
                var filteredCRStream = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, @"QC\Sample_QCFilteredCR.txt"));
                var filteredCRReader = Bootstrapper.Resolve<IPlateSummaryFilteredCRTableReader>();
                filteredCRReader.Initialize(filteredCRStream.BaseStream);
                readers.Add(filteredCRReader);
                fatColumnPrefixes.Add(null);
                skimColumnPrefixes.Add(null);
            }

            ITableReader reader;
            if (readers.Count == 1)
            {
                reader = readers[0];
            }
            else
            {
                var duplicateReader = Bootstrapper.Resolve<IDuplicateColumnFilterReader>();
                duplicateReader.Initialize(readers, fatColumnPrefixes, skimColumnPrefixes);
                reader = duplicateReader;
            }

            // Disposes whichever reader was chosen, single or combined.
            using (reader)
            {
                var table = _documentBuilder.AddTable();
                var headers = new[] { "Plate Barcode" }.Concat(reader.Columns.Select(column => column.DisplayName)).ToArray();
                var columns = reader.AsEnumerable().Select(row => (new[] { row.ID } as IEnumerable<string>).Concat((row.ColumnValues as object[]).Select(value => value?.ToString() ?? string.Empty))).Transpose().ToArray();
                for (var i = 0; i < headers.Length; i++)
                {
                    table.AddColumn(headers[i], columns[i]);
                }

                // The button appears only when the details file exists and the factory was built
                // with showButton true; its click hands off to the summary view model.
                if (_analysisResult.PartExists(@"QC\PlateQCDetails.txt") && _showButton)
                {
                    var viewButton = new Button
                    {
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Width = 120,
                        Content = "View details"
                    };

                    viewButton.Click += (s, e) =>
                    {
                        _summaryVm.OpenPlateDetailsFile();
                    };

                    _documentBuilder.AddUiElement(viewButton);
                }
            }
        }

        /// <summary>
        /// Shows the CN region normal report as a table keyed by CN Region, or a "Table Data:
        /// missing" line when the report has no rows.
        /// </summary>
        private void CreateRefCreationNormalSummary()
        {
            _documentBuilder.AddSectionTitle("Reference Creation Normal Summary");

            var report = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, @"CNRef\cnregion.normal_report.txt"));
            using (var reader = Bootstrapper.Resolve<ICNRegionReportTextTableReader>())
            {
                reader.Initialize(report.BaseStream);
                if (reader.RowCount > 0)
                {
                    var table = _documentBuilder.AddTable().SetMinimalCellWidth(69);
                    var headers = new[] { "CN Region" }.Concat(reader.Columns.Select(column => column.DisplayName)).ToArray();
                    var columns = reader.AsEnumerable().Select(row => (new[] { row.ID } as IEnumerable<string>).Concat((row.ColumnValues as object[]).Select(value => value == null ? string.Empty : value.ToString()))).Transpose().ToArray();
                    for (int i = 0; i < headers.Length; i++)
                    {
                        table.AddColumn(headers[i], columns[i]);
                    }
                }
                else
                {
                    _documentBuilder.AddList(new[] { Tuple.Create("Table Data", "missing") });
                }
            }
        }
        
        /// <summary>
        /// Decides whether CreateDocument adds the CN sample summary: the workflow must be
        /// discovery or fixed-region, with its report present.
        /// </summary>
        private bool HasCNSummarySection => HasCNDiscoverySummarySection || HasCNFixedRegionSummarySection;

        private bool HasCNDiscoverySummarySection => _analysisResult.WorkflowMode.WorkflowName == "copy_number_discovery" && _analysisResult.PartExists(@"CNData\AxiomHMM.report.txt");

        private bool HasCNFixedRegionSummarySection => _analysisResult.WorkflowMode.WorkflowName == "copy_number_fixed" && _analysisResult.AnyPartExists(@"CNData\AxiomCN.report.txt", @"CNData\AxiomCNVMix.report.txt");
        
        /// <summary>
        /// Discovery returns the AxiomHMM.cnv.a5 path under the result's FilePath without checking
        /// that it exists. Fixed-region returns the first existing of two files, and any other
        /// workflow gets an empty string.
        /// </summary>
        private string GetCNDataFile()
        {
            if (HasCNDiscoverySummarySection)
                return Path.Combine(_analysisResult.FilePath, @"CNData\AxiomHMM.cnv.a5");
            else if (HasCNFixedRegionSummarySection)
                return _analysisResult.FirstFilenameThatExists(@"CNData\AxiomCN.cnv.a5", @"CNData\AxiomCNVMix.cnv.a5");
            else
                return "";
        }

        private static string FormatSpecialValue(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || !value.Contains('@'))
                return value;
            var replacements = value
                .Split(' ')
                .Select(s =>
                {
                    var result = s;
                    if (!string.IsNullOrEmpty(s) && s.Contains('@') && s != "@" && double.TryParse(s.Substring(1), NumberStyles.Float, Utils.EnglishCulture, out var number))
                        result = number.ToString();
                    return result;
                });
            return string.Join(" ", replacements);
        }
    }
}
