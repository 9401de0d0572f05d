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

        private static bool IsGenotype(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 2 && name.All(c => c >= 'A' && c <= 'Z');
        }
    }
}
