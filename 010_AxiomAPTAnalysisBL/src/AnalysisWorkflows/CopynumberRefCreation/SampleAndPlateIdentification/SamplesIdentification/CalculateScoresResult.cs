/*
 * Holds per-sample identification results: three call strings per sample (best match, best-match
 * deviations, next-fewest deviations) and integer distances from each sample to each reference. It
 * is built either from dictionaries through the public constructor or from a score file through
 * Load. The Load parser expects comment lines starting with #, a header beginning with HapMap
 * Sample, the three call rows in fixed order, then one row per reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess;

namespace AxiomAPTAnalysisBL.AnalysisWorkflows.CopynumberRefCreation.SampleAndPlateIdentification.SamplesIdentification
{
    class CalculateScoresResult
    {
        public const string HAP_MAP_SAMPLE_ID_COLUMN_NAME = "HapMap Sample";

        public CalculateScoresResult(Dictionary<string, string[]> calls, Dictionary<string, Dictionary<string, int>> distances)
        {
            Calls = calls;
            Distances = distances;
            // Reference names come from the first sample's distance map, so distances must be
            // non-empty or First throws.
            Refs = distances.Values.First().Keys.ToList();
            Samples = calls.Keys.ToList();
        }

        private CalculateScoresResult(){}

        public Dictionary<string, Dictionary<string, int>> Distances { get; private set; }

        public Dictionary<string, string[]> Calls { get; private set; }
        
        public List<string> Samples { get; private set; }
        
        public List<string> Refs { get; private set; }

        public const char COLUMN_SEPARATOR = '\t';

        public static CalculateScoresResult Load(string scoreResultsFile)
        {
            var result = new CalculateScoresResult();
            // ReSharper disable once PossibleNullReferenceException
            using (var sr = new FileStream(scoreResultsFile, FileMode.Open))
            using (var reader = new StreamReader(sr))
            { 
                result.ReadStream(reader);    
            }
            return result;
        }

        private void ReadStream(StreamReader reader)
        {
            var line = "#";
            // Skips leading # lines; if the stream has ended by the time a non-comment line is
            // read, it returns with every property left null.
            while (!reader.EndOfStream && line.StartsWith("#"))
            {
                line = reader.ReadLine();
            }

            if (reader.EndOfStream)
            {
                return;
            }

            var headers = line.Split(COLUMN_SEPARATOR);
            if (headers[0] != HAP_MAP_SAMPLE_ID_COLUMN_NAME)
            {
                throw new ArgumentException("Wrong file format ");
            }
            // Sample columns follow the label column, so cell i+1 of every later row belongs to
            // sampleNames[i].
            var sampleNames = headers.Skip(1).ToList();
            Samples = sampleNames;

            var callsData = new Dictionary<string, string[]>();
            var distanceData = new Dictionary<string, Dictionary<string, int>>();

            var headerLine1 = reader.ReadLine();
            
            var bmLine = headerLine1.Split(COLUMN_SEPARATOR);
            if (bmLine[0] != "Best Match")
            {
                throw new ArgumentException("Wrong file format ");
            }

            //Call Best match
            ReadCalls(bmLine.Skip(1).ToArray(), callsData, sampleNames, 0);

            // Call Best match deviations
            var bmdLine = reader.ReadLine().Split(COLUMN_SEPARATOR);
            if (bmdLine[0] != "Best Match Deviations")
            {
                throw new ArgumentException("Wrong file format ");
            }

            ReadCalls(bmdLine.Skip(1).ToArray(), callsData, sampleNames, 1);

            //Call Next Fewest 
            var nfdLine = reader.ReadLine().Split(COLUMN_SEPARATOR);
            if (nfdLine[0] != "Next Fewest Deviations")
            {
                throw new ArgumentException("Wrong file format ");
            }

            ReadCalls(nfdLine.Skip(1).ToArray(), callsData, sampleNames, 2);

            Refs = new List<string>();

            // Each remaining row is a reference: non-integer cells are skipped, and a repeated
            // reference name overwrites the earlier distances. Example: row R1, 5, empty, 7 with
            // samples S1 to S3 stores S1:5 and S3:7, and leaves S2 without an R1 entry.
            while (!reader.EndOfStream)
            {
                var vals = reader.ReadLine().Split(COLUMN_SEPARATOR);
                var refName = vals[0];
                Refs.Add(refName);
                for (int i = 1; i < vals.Length; i++)
                {
                    int res;
                    if (!Int32.TryParse(vals[i], out res))
                    {
                        continue;
                    }
                    if (!distanceData.ContainsKey(sampleNames[i - 1]))
                    {
                        distanceData.Add(sampleNames[i - 1], new Dictionary<string, int>());
                    }

                    if (!distanceData[sampleNames[i - 1]].ContainsKey(refName))
                    {
                        distanceData[sampleNames[i - 1]].Add(refName, res);
                    }
                    else
                    {
                        distanceData[sampleNames[i - 1]][refName] = res;
                    }
                }
            }
            Calls = callsData;
            Distances = distanceData;
        }

       
        /// <summary>
        /// Cell i goes to samples[i]; each sample gets a three-slot array on first use, and
        /// callIndex picks the slot this row fills.
        /// </summary>
        private static void ReadCalls(string[] vals, Dictionary<string, string[]> calls, List<string> samples, int callIndex)
        {
            for (var i = 0; i < vals.Length; i++)
            {
                var val = vals[i];
                if (!calls.ContainsKey(samples[i]))
                {
                    calls.Add(samples[i], new[] { "", "", "" });
                }
                calls[samples[i]][callIndex] = val;
            }
        }





    }
}
