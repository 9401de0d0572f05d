/*
 * Identifies each sample in a run against reference samples from signature SNP calls, checks that
 * the samples sit in their expected plate wells, and writes QC lookups, a filtered CEL list and,
 * optionally, a per-CEL fixed copy-number region calls file. Execute drives the work: it loads
 * signature references, calls and confidences, scores samples with SamplesIdentifier, and matches
 * them to references with SamplesMatcher. It then joins those matches with the wells in the CEL
 * headers and the library plate map. The private helpers build the dictionaries that join sample
 * names, CEL entries, reference names and wells, all keyed through the CEL file name without
 * extension. Execute stops early through context.Terminate when identification yields no calls or
 * an enabled rate check fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zensaro.Data.Hdf5;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.MatchSamples;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification;
using AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification.Writers;
using DataAccess;
using DataAccess.Hdf5;
using DataAccess.Interfaces;
using DataAccess.TextFile;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification
{
    public class SampleAndPlateIdentificationStep : RefPipelineAction
    {
        /// <summary>
        /// The thresholds are copied from context.Settings at the start of Execute and stay at zero
        /// until then.
        /// </summary>
        private float _maxConfThreshold;
        private float _hmThreshold;
        private float _minMatchedSamplesRate;
        private float _minMatchedWellsRate;
        private string _refFolder;
        private string _outFolder;
        private string _libFolder;
        private string _qcFolder;

        private SampleAndPlateIdentificationSettings _settings;
       

        /// <summary>
        /// The constructor only derives folder paths from the workflow output and library
        /// locations; nothing is read or created until Execute.
        /// </summary>
        public SampleAndPlateIdentificationStep(IWorkflowInfo workflow, double stepWeight)
            : base(workflow, stepWeight, null)
        {
            _refFolder = Path.Combine(workflow.OutputPath,"CNRef");
            _outFolder = workflow.OutputPath;
            _qcFolder = Path.Combine(workflow.OutputPath,"QC");
            _libFolder = workflow.LibraryPath;
        }

        public override string Name
        {
            get{ return "Sample and plate identification"; }
        }

        public override void Execute(ICopynumberRefCreationContext context)
        {
            // Settings and thresholds are cached in fields before any work, because the later
            // steps of this method read them from the fields.
            _settings = context.SampleAndPlateIdentificationSettings;

            _maxConfThreshold = context.Settings.MaxConfidenceThreshold;
            _minMatchedWellsRate = context.Settings.MinMatchedWellsRate;
            _minMatchedSamplesRate = context.Settings.MinMatchedSamplesRate;
            _hmThreshold = context.Settings.HmThreshold;

            // CNRef is created up front because the fixed-region calls file is written there near
            // the end of this method.
            if (!Directory.Exists(_refFolder))
            {
                Directory.CreateDirectory(_refFolder);
            }

            // The signature references are loaded first because their probeset design map is
            // needed to parse the QC calls file.
            var signatureRefs = SignatureSNPsReference.Load(LibHelper.GetLibFileByExt(context, "signatureSNPs.refs.txt", false));
            var signatureSnpCalls = SignatureSnpCalls.Load(Path.Combine(context.Workflow.OutputPath,
                                                                        "QC", "AxiomSS1.calls.txt"),
                                                           signatureRefs.ProbesetDesignMap);
            var confs = AxiomSS1Confidences.Load(Path.Combine(context.Workflow.OutputPath,
                                                              "QC", "AxiomSS1.confidences.txt"));

            var identifier = new SamplesIdentifier(signatureSnpCalls, signatureRefs, confs, _maxConfThreshold);


            var siResult = identifier.IdentifySampleByCalls();

            
            SetProgress(0.3);

            // Identification counts as failed when it produced no call table or an empty one; the
            // run stops before any QC file is written.
            if (siResult.SnpCalls == null || !siResult.SnpCalls.Calls.Any())
            {
                context.Terminate("Sample identification failed. None of samples passed identification.", null);
                return;
            }
            
            SampleIdentificationDataWriter.Write(siResult.SnpCalls, Path.Combine(_qcFolder, "data_signature_analysis.txt"));
            SampleIdentificationResultWriter.Write(siResult.CalculateScoresResult, Path.Combine(_qcFolder, "signature_analysis.txt"));

            var celList = ReadCelListWithHeader(Path.Combine(_workflow.OutputPath, "AxiomAnalysisSuiteData\\SigSnpCelList.txt"));
            // Maps each CEL file name without extension to the CEL entry as listed; every later
            // join between samples, wells and CEL files goes through this key.
            var celBySampleName = GetCelFileBySampleNameMap(celList);

            var matcher = new SamplesMatcher(siResult.CalculateScoresResult, _hmThreshold);
            var matchResult = matcher.MatchSamples();

            SetProgress(0.6);

            // This is a copy, so that samples in mismatched wells can be removed below without
            // changing matchResult.NameLookup, which still feeds the sample match rate.
            var nameLookup = new Dictionary<string, string>(matchResult.NameLookup);
            // Re-keys the sample-to-reference matches by CEL entry; it throws if a matched sample
            // has no CEL file in the list.
            var celNameLookup = GetCelNameLookup(nameLookup, celBySampleName);

            // Taken before any removal, so the well rate below is measured against all matched
            // samples.
            int initialMatchedSamplesCount = celNameLookup.Count;
            var matchedSamplesLookupLoc = Path.Combine(_qcFolder, "SampleNameLookup.txt");

            var refWellsByCelName = GetWellByCelNameLookup(celBySampleName);

            
            var refPlateMap = GetRefPlateMap(context);
            var refWellsByName = GetRefWellsLookup(refPlateMap);

            // Writes SampleNameLookup.txt and returns the CEL entries whose matched reference is
            // missing from the plate map or lists none of the CEL's wells.
            var mismatchedWellsSamples = CreateSampleLookup(celNameLookup, refWellsByName, refWellsByCelName,
                                                            matchedSamplesLookupLoc);

            // Example: 40 matched samples with 3 in mismatched wells give 37 samples in expected
            // wells.
            var matchedWellsCount = initialMatchedSamplesCount - mismatchedWellsSamples.Count;
            
            //Sample filtering
            var perMatchedSamples = ((float)matchResult.NameLookup.Count / celList.Count) * 100;

            // The rate is the percentage of listed CEL files matched to a reference. For example,
            // 45 of 50 gives 90, and with a minimum of 95 and ChkMatchedSamplesRate on, the run
            // stops. With the check off, the rate is computed but not enforced.
            if (perMatchedSamples < _minMatchedSamplesRate && _settings.ChkMatchedSamplesRate)
            {
                context.Terminate(
                    string.Format("ERROR. {0}% of CEL files are matched to expected samples. Expect at least {1} % to match.",
                                  perMatchedSamples, _minMatchedSamplesRate), null);
                return;
            }

            // Recomputes the same rate from the matcher's counters (samples minus skipped minus
            // contaminated); any difference is only logged and the run continues.
            var samplesRateCalc = ((float)(matchResult.sigSampleCount - matchResult.sigSkip - matchResult.sigContam) / celList.Count) * 100;
            if(samplesRateCalc != perMatchedSamples)
            {
                context.WorkflowLogError("Match result signature stats doesn't correspond to name lookup count.");
            }

            // Removal comes after matchedWellsCount was taken, so it changes which CEL files move
            // on but not the well rate. CEL entries are removed from celNameLookup directly and
            // from nameLookup by their base name, since that dictionary is keyed by sample name.
            if (_settings.RemoveSamplesWithMismatchWells)
            {
                //remove mismatched wells sample from consideration
                foreach (var celfile in mismatchedWellsSamples)
                {
                    celNameLookup.Remove(celfile);
                    nameLookup.Remove(Path.GetFileNameWithoutExtension(celfile));
                }
            }
            
            //Well filtering
            var perMatchedWellsCount = ((float)matchedWellsCount / celList.Count) * 100;
            // The rate is the percentage of all listed CEL files that are in expected wells, so
            // unmatched files count in the denominator. For example, 37 of 50 gives 74.
            if (perMatchedWellsCount < _minMatchedWellsRate && _settings.ChkMatchedWellRate)
            {
                context.Terminate(
                    string.Format("ERROR. {0}% of samples are in expected wells.  Expect at least {1}% to be in expected wells.",
                                  perMatchedWellsCount, _minMatchedWellsRate), null);
                return;
            }

            // With PassAllSamplesThruToNextStep every listed CEL file goes on; otherwise only
            // matched ones go on, minus any removed for wrong wells when that option is on.
            var outCelList = _settings.PassAllSamplesThruToNextStep ? celBySampleName.Values.ToList() : celNameLookup.Keys.ToList();
            CreateCelsTxtFile(outCelList, Path.Combine(_qcFolder, Constants.OUT_CEL_FILE_PLATE_ID));

            //Fixed region call file
            var callFile = LibHelper.GetLibFileByExt(context, "cn_region_refcalls", false);

            
            //Inverted lookup (sample -> CEL file(s))
            var sampleLookup = InvertLookup(nameLookup);
            
            //Copy filtered fixed CN calls file and rename updates every call to every CEL in sample
            var callFileReader = new CNRegionRefCallsTableReader();
            // The region calls table is read from the library folder whether or not the
            // fixed-regions file is written.
            var cnCallFileLoc = Path.Combine(_libFolder, callFile);
            using (Stream input = new FileStream(cnCallFileLoc, FileMode.Open))
            {
                callFileReader.Initialize(input);
            }

            if (_settings.WriteFixedRegionsCallsFile)
            {
                //initialization
                var outputFixedCNsReader = new CustomTableReader("cel_files", new[] { "CN_Region", "CN_State" }, null);
                outputFixedCNsReader.Initialize();

                //filter
                var cnModelsTemplateFile = LibHelper.GetLibFileByExt(context, "cn_models_template", false);
                // This is the set of region IDs found in the CN models template; only calls for
                // these regions are copied.
                var headers = ReadCNModelsTemplate(cnModelsTemplateFile);
                var cnRegionColumn =
                    callFileReader.Columns.FirstOrDefault(c => c.Name == "CN_Region");
                // Without a CN_Region column the calls cannot be filtered, so the step fails with
                // an exception instead of terminating.
                if (cnRegionColumn == null)
                {
                    throw new CNRefCreationWorkflowException("Error " + cnCallFileLoc + " has wrong structure");
                }

                // Each row's ID is a reference sample name, and a kept row is copied once per
                // sample matched to that reference, renamed to the sample name plus .CEL. Example:
                // reference R1 matched by S1 and S2 yields rows S1.CEL and S2.CEL with identical
                // values. Samples removed for wrong wells are already gone from nameLookup, so
                // they get no rows.
                foreach (var row in callFileReader.Rows)
                {
                    if (headers.Contains(row.ColumnValues[cnRegionColumn.ColumnIndex].ToString())
                        && sampleLookup.ContainsKey(row.ID))
                    {
                        foreach (var fName in sampleLookup[row.ID])
                        {
                            outputFixedCNsReader.CreateRow(fName + ".CEL",
                                                          row.ColumnValues);
                        }
                    }
                }
                //write
                using (Stream output = new FileStream(Path.Combine(_refFolder, Constants.FIXED_REGIONS_CALLS_FILE), FileMode.Create))
                {
                    TextTableWriter.Write(output, outputFixedCNsReader);
                }
            }

            SetProgress(1.0);
        }

        /// <summary>
        /// Reads the ID column of the AxiomCNLibraryData/VCFannotations table from the HDF5
        /// template into a set. Any failure, including Open returning false and leaving the table
        /// null, surfaces as a CNRefCreationWorkflowException wrapping the cause.
        /// </summary>
        private static HashSet<string> ReadCNModelsTemplate(string cnModelsTemplateLibFile)
        {
            try
            {
                SimpleTable cnModelSTable = null;
                using (var reader = new Hdf5RefModelReader())
                {
                    if (reader.Open(cnModelsTemplateLibFile))
                    {
                        cnModelSTable = reader.ReadDataTableToSimpleTable("AxiomCNLibraryData",
                                                                          "VCFannotations");
                    }
                }

                var idColInd = cnModelSTable.Columns.IndexOf("ID");

                return new HashSet<string>(cnModelSTable.Rows.Select(r => r[idColInd].ToString()));
            }
            catch(Exception e)
            {
                throw new CNRefCreationWorkflowException("Unable to read cn_models_template library file",e);
            }
        }

        /// <summary>
        /// For every CEL with a recorded well, writes a row keyed by CEL file name to lookupFile
        /// with the columns Sample, CelWell and RefWell, and collects mismatches. A matched CEL is
        /// a mismatch when its reference is absent from the plate map or none of the reference's
        /// wells equals the CEL well. Unmatched CELs use their own base name as Sample and an empty
        /// RefWell, and never count as mismatches.
        /// </summary>
        private static List<string> CreateSampleLookup(Dictionary<string, string> refByCelNameLookup, Dictionary<string, List<string>> wellsByRefNames,
                                                Dictionary<string, string> wellByCelName ,string lookupFile)
        {
            var lookupFileReader = new CustomTableReader("cel_files",
                                                         new[] {"Sample", "CelWell", "RefWell"}, null);
            lookupFileReader.Initialize();

            var mismatchWells = new List<string>();
            foreach (var keyValue in wellByCelName)
            {
                string refName;
                string refWell = null;
                var celWell = keyValue.Value;
                if (refByCelNameLookup.TryGetValue(keyValue.Key, out refName))
                {
                    //get all reference wells for this reference sample.
                    var wells = (wellsByRefNames.ContainsKey(refName)) ? wellsByRefNames[refName] : null;

                    //get the first reference well for this sample.
                    var firstRefWell = -1;
                    // Defaults to the first listed well, so a mismatch row still shows a reference
                    // well. Example: reference wells [A1, B3] with CEL well B3 give RefWell B3 and
                    // no mismatch, while CEL well C2 gives RefWell A1 and a mismatch.
                    refWell = (wells != null ? wells.FirstOrDefault() : null);
                   
                    if(wells != null)
                    {
                        firstRefWell = wells.IndexOf(celWell);
                        if(firstRefWell == -1)
                        {
                            mismatchWells.Add(keyValue.Key);
                        }
                        else
                        {
                            refWell = wells[firstRefWell];
                        }
                    }
                    else
                    {
                        mismatchWells.Add(keyValue.Key);
                    }
                }
                else
                {
                    refName = Path.GetFileNameWithoutExtension(keyValue.Key);
                }

                // When the reference is absent from the plate map, refWell stays null and is
                // written as an empty cell.
                lookupFileReader.CreateRow(Path.GetFileName(keyValue.Key), new[] {refName, celWell, refWell ?? ""});
            }
            //Write
            using (Stream output = new FileStream(lookupFile, FileMode.Create))
            {
                TextTableWriter.Write(output, lookupFileReader);
            }
            return mismatchWells;
        }

        /// <summary>
        /// Writes a single-column lookup from CEL file name to matched sample and returns an empty
        /// list, since no wells are compared here.
        /// </summary>
        private static List<string> CreateSampleLookup(Dictionary<string, string> refByCelNameLookup, string lookupFile)
        {
            var lookupFileReader = new CustomTableReader("cel_files",
                                                         new[] {"Sample"}, null);
            lookupFileReader.Initialize();

            var mismatchWells = new List<string>();

            foreach (var keyValue in refByCelNameLookup)
            {
                lookupFileReader.CreateRow(Path.GetFileName(keyValue.Key), new[] { keyValue.Value });
            }
            //Write
            using (Stream output = new FileStream(lookupFile, FileMode.Create))
            {
                TextTableWriter.Write(output, lookupFileReader);
            }
            return mismatchWells;
        }

        /// <summary>
        /// Turns the sample-to-reference map into reference-to-samples, keeping samples in the
        /// input's enumeration order; several samples matched to one reference share one list.
        /// </summary>
        private static Dictionary<string, List<string>> InvertLookup(IDictionary<string, string> nameLookup)
        {
            var invertedLookup = new Dictionary<string, List<string>>();
            foreach (var keyValue in nameLookup)
            {
                if (!invertedLookup.ContainsKey(keyValue.Value))
                {
                    invertedLookup.Add(keyValue.Value, new List<string>());
                }

                invertedLookup[keyValue.Value].Add(keyValue.Key);
            }
            return invertedLookup;
        }

        /// <summary>
        /// Builds a map from CEL entry to well using the plate well position column of
        /// cel_headers.txt. Row IDs are CEL file names; each is reduced to its base name and mapped
        /// through celBySampleName, throwing if absent. Duplicate row IDs make ToDictionary throw.
        /// </summary>
        private Dictionary<string, string> GetWellByCelNameLookup(Dictionary<string, string> celBySampleName)
        {
            var celHeadersFilePath = Path.Combine(_workflow.OutputPath, "AxiomAnalysisSuiteData",
                                                  "cel_headers.txt");
            var celReader = new CustomTableReader("cel_files",
                                                  new[] { "zensaro-plate-peg-wellposition" }, null);
            using (Stream input = new FileStream(celHeadersFilePath, FileMode.Open))
            {
                celReader.Initialize(input);
            }

            var celWellCol =
                celReader.Columns.FirstOrDefault(col => col.Name == "zensaro-plate-peg-wellposition");
            if (celWellCol == null)
            {
                throw new Exception("Failed to read cel_headers.txt file.");
            }

            //build celFileName->well lookup
            var allWells = celReader.Rows.ToDictionary(r => r.ID, r => (string)r.ColumnValues[celWellCol.ColumnIndex]);

            //convert celFileName->well to CEL->well lookup
            var celWells = new Dictionary<string, string>();
            foreach (var kvp in allWells)
            {
                var sampleName = Path.GetFileNameWithoutExtension(kvp.Key);
                if (!celBySampleName.ContainsKey(sampleName))
                {
                    throw new Exception("Couldn't find " + kvp.Key + " in initial cel list.");
                }
                celWells.Add(celBySampleName[sampleName], kvp.Value);
            }
            return celWells;
        }

        /// <summary>
        /// Throws if a matched sample name has no CEL entry in the initial list.
        /// </summary>
        private Dictionary<string, string> GetCelNameLookup(IDictionary<string, string> nameLookup, IDictionary<string,string> celBySampleName)
        {
            var celNameToSampleLookup = new Dictionary<string, string>();

            foreach (var keyVal in nameLookup)
            {
                if (!celBySampleName.ContainsKey(keyVal.Key))
                {
                    throw new Exception("Couldn't find " + keyVal.Key + " in initial cel list.");
                }

                celNameToSampleLookup.Add(celBySampleName[keyVal.Key], keyVal.Value);
            }

            return celNameToSampleLookup;
        }

        /// <summary>
        /// Keys each CEL entry by its file name without extension; blank names are skipped, and two
        /// entries sharing a base name make Add throw.
        /// </summary>
        private static Dictionary<string, string> GetCelFileBySampleNameMap(List<string> celFiles)
        {
            var celMap = new Dictionary<string, string>();
            foreach (var celFile in celFiles)
            {
                var sampleName = Path.GetFileNameWithoutExtension(celFile);
                if (!String.IsNullOrWhiteSpace(sampleName))
                {
                    celMap.Add(sampleName, celFile);
                }
            }
            return celMap;
        }

        // gets lookup of 96-well (A1, A2, A3...) names for a given sample.
        private static Dictionary<string, List<string>> GetRefWellsLookup(CustomTableReader refPlateMap)
        {
            var wellCol = refPlateMap.Columns.FirstOrDefault(col => col.Name == "well");
            if (wellCol == null)
            {
                throw new Exception("Failed to read reference plate map library file.");
            }
            var wellInd = wellCol.ColumnIndex;

            // A sample listed on several plate-map rows collects all its wells in file order, and
            // CreateSampleLookup accepts a CEL in any of them.
            var lookup = new Dictionary<string, List<string>>();
            foreach(var row in refPlateMap.Rows)
            {
                if(!lookup.ContainsKey(row.ID))
                {
                    lookup.Add(row.ID, new List<string>(1));
                }

                lookup[row.ID].Add((string)row.ColumnValues[wellInd]);
            }
            return lookup;
        }

        /// <summary>
        /// Reads the library plate map keyed by sample_name, keeping the plate_name and well
        /// columns.
        /// </summary>
        private static CustomTableReader GetRefPlateMap(ICopynumberRefCreationContext context)
        {
            var refPlateMapFile = LibHelper.GetLibFileByExt(context, "plate_map.txt", false);

            var refPlateMap = new CustomTableReader("sample_name",
                                                  new[] {"plate_name", "well"}, null);
            using (Stream input = new FileStream(refPlateMapFile, FileMode.Open))
            {
                refPlateMap.Initialize(input);
            }
            return refPlateMap;
        }

        #region Configuration
        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="workflow">The workflow.</param>
        /// <returns>The configuration file in use</returns>
        public static List<Threshold> ReadThresholdConfiguration(IWorkflowInfo workflow)
        {
            ThresholdConfiguration configuration = workflow.GetThresholdConfig();
            // With no configuration the result is null rather than an empty list.
            if(configuration == null)
            {
                return null;
            }

            var newConfig = new List<Threshold>();

            foreach (var category in configuration.Categories)
            {
                // A null category makes the whole result null, even if thresholds were already
                // collected from earlier categories.
                if (category == null)
                {
                    return null;
                }

                // Only thresholds of this category are kept, each cloned with its value passed
                // through ConvertFloatToDecimal; an empty list means the category was absent or
                // empty.
                if (category.Name == "initial_copynumber_ref_creation")
                {
                    foreach (var curr in category.Thresholds)
                    {
                        var newRef = curr.Clone();
                        newRef.Value = ConfigurationInfoHelper.ConvertFloatToDecimal(curr.Value);
                        newConfig.Add(newRef);
                    }
                }
            }
            return newConfig;
        }

        #endregion
    }
}
