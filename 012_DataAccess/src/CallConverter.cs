using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAccess
{
    /// <summary>
    /// The genotype call codes of the open batch. BlobReader fills CallMap (call code to call
    /// name and the code to store for it) from the genotype index, then the lookups below.
    /// </summary>
    public static class CallConverter
    {
        /// <summary>
        /// False when the index carried no call codes and a default map is used.
        /// </summary>
        public static bool IsCallMapValid { get; set; }

        public static Dictionary<sbyte, Tuple<string, sbyte>> CallMap { get; set; }

        public static string BlobFormatVersion { get; set; }

        /// <summary>
        /// Most alleles of any probeset in the batch.
        /// </summary>
        public static int MaximumAlleles { get; set; }

        /// <summary>
        /// For each allele count from 2 to MaximumAlleles, the call names allowed for a probeset
        /// with that many alleles.
        /// </summary>
        public static Dictionary<int, List<string>> NumAllelesCallMap { get; private set; }

        /// <summary>
        /// Call name to the call code that is stored for it.
        /// </summary>
        public static Dictionary<string, sbyte> DicCallsToNCCallCodes { get; private set; }

        /// <summary>
        /// A genotype name such as "AB" allows n alleles when each of its letters is one of the
        /// first n allele letters (A, B, C, ...). Names that are not genotypes (NoCall, OTV, ...)
        /// are allowed for every allele count.
        /// </summary>
        public static void PopulateNumAllelesCallMap()
        {
            NumAllelesCallMap = new Dictionary<int, List<string>>();
            var names = (CallMap ?? new Dictionary<sbyte, Tuple<string, sbyte>>()).Values.Select(v => v.Item1).Distinct().ToList();
            for (int alleles = 2; alleles <= Math.Max(2, MaximumAlleles); alleles++)
            {
                var count = alleles;
                NumAllelesCallMap[alleles] = names.Where(n => !IsGenotype(n) || n.All(c => c - 'A' < count)).ToList();
            }
        }

        public static void PopulateDicCallsToNCCallCodes()
        {
            DicCallsToNCCallCodes = new Dictionary<string, sbyte>();
            if (CallMap == null)
                return;
            foreach (var entry in CallMap.OrderBy(e => e.Key))
            {
                if (!DicCallsToNCCallCodes.ContainsKey(entry.Value.Item1))
                    DicCallsToNCCallCodes.Add(entry.Value.Item1, entry.Value.Item2);
            }
        }

        /// <summary>
        /// The code stored for a call name (the CallMap key whose name it is).
        /// </summary>
        public static sbyte Convert(string call)
        {
            foreach (var entry in CallMap)
            {
                if (entry.Value.Item1 == call)
                    return entry.Key;
            }
            throw new ArgumentException("Unknown call: " + call, nameof(call));
        }

        /// <summary>
        /// The call names of the call map allowed for a probeset with that many alleles.
        /// </summary>
        public static List<string> GetCallsFromCallMap(int numAlleles)
        {
            if (NumAllelesCallMap != null && NumAllelesCallMap.TryGetValue(numAlleles, out var calls))
                return calls.ToList();
            return (CallMap ?? new Dictionary<sbyte, Tuple<string, sbyte>>()).Values.Select(v => v.Item1).Distinct().ToList();
        }

        /// <summary>
        /// The allele pairs a probeset with that many alleles can be drawn by, each written
        /// "second/first" with the later allele letter first: B/A, C/A, C/B, ...
        /// </summary>
        public static List<string> GetCallsFromCallMapWithFunctionalNaming(int numAlleles)
        {
            var pairs = new List<string>();
            for (int second = 1; second < numAlleles; second++)
            {
                for (int first = 0; first < second; first++)
                    pairs.Add((char)('A' + second) + "/" + (char)('A' + first));
            }
            return pairs;
        }

        /// <summary>
        /// The first alleleCount allele letters: A, B, C, ...
        /// </summary>
        public static List<string> GetAlleleCharactersBasedOnAlleleCount(int alleleCount)
        {
            return Enumerable.Range(0, alleleCount).Select(i => ((char)('A' + i)).ToString()).ToList();
        }

        /// <summary>
        /// Reads a call given as text: a number is the code itself, a name is looked up in the call
        /// map. False when it is neither.
        /// </summary>
        public static bool TryParseCallString(string callString, out sbyte callCode)
        {
            callCode = 0;
            if (string.IsNullOrWhiteSpace(callString))
                return false;
            if (sbyte.TryParse(callString.Trim(), System.Globalization.NumberStyles.Integer, Utils.EnglishCulture, out callCode))
                return true;
            foreach (var entry in CallMap ?? new Dictionary<sbyte, Tuple<string, sbyte>>())
            {
                if (string.Equals(entry.Value.Item1, callString.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    callCode = entry.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks a numeric call code for a probeset with that many alleles: it must be in the call
        /// map, and its call must be one allowed for that allele count. On success callCode is set.
        /// </summary>
        public static bool ConvertFromAptCallCode(int aptCallCode, int numAlleles, ref sbyte callCode)
        {
            if (aptCallCode < sbyte.MinValue || aptCallCode > sbyte.MaxValue || CallMap == null)
                return false;
            Tuple<string, sbyte> call;
            if (!CallMap.TryGetValue((sbyte)aptCallCode, out call))
                return false;
            if (!GetCallsFromCallMap(numAlleles).Contains(call.Item1))
                return false;
            callCode = (sbyte)aptCallCode;
            return true;
        }

        private static bool IsGenotype(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 2 && name.All(c => c >= 'A' && c <= 'Z');
        }
    }
}
