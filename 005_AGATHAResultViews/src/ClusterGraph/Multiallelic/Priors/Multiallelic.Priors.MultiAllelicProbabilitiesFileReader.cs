/*
 * Serves cluster models for the graph from a multiallelic priors stream. The first request parses
 * the whole stream through PriorsReader and caches the priors, and later requests filter that
 * cache. A request keeps priors with the requested probeset id and allele count whose genotype
 * uses only the requested X and Y alleles. It then keeps copy numbers above 1 for diploid or
 * exactly 1 for haploid requests. Each remaining prior is projected onto a two-dimensional model
 * using the X and Y means, the X and Y variances and the XY covariance. Generic models are the
 * same lookup with the probeset id "GENERIC". The reader owns the stream and disposes it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using DataAccess.PackageManager;

namespace AGATHA_ResultViews.ClusterGraph.Multiallelic.Priors
{
    public class MultiAllelicProbabilitiesFileReader : IProbabilitiesFileReader, IDisposable
    {
        private readonly Stream _stream;

        private readonly ClusterModelType _modelType;

        /// <summary>
        /// Genotype names that convert to ClusterGenoType members by name; any other genotype is
        /// mapped to ClusterGenoType.Other.
        /// </summary>
        private readonly string[] _commonGenotypes = new[] { "AA", "AB", "BB", "A", "B" };

        /// <summary>
        /// Stays null until the first successful parse; holding an array means the stream is never
        /// read again.
        /// </summary>
        private IEnumerable<MultiAllelicPrior> _cache;

        public MultiAllelicProbabilitiesFileReader(Stream stream, ClusterModelType modelType)
        {
            _stream = stream;
            _modelType = modelType;
        }

        public bool HasOtv()
        {
            // This reader always reports that there is no OTV cluster.
            return false;
        }

        public List<ClusterModel> GetModelsBySnp(string snpId, Alleles alleles, ClusterType clusterType)
        {
            var priors = ReadAllPriors();

            var filteredPriors = GetPriorsByAllelesAndSNP(snpId, alleles, priors);

            if (!filteredPriors.Any())
            {
                // A fresh empty list is returned, so callers can add to the result without
                // affecting the reader.
                return Enumerable.Empty<ClusterModel>().ToList();
            }

            switch (clusterType)
            {
                case ClusterType.Diploid:
                    return GetDiploidClusterModels(filteredPriors, alleles);

                case ClusterType.Haploid:
                    return GetHaploidClusterModels(filteredPriors, alleles);

                default:
                    return Enumerable.Empty<ClusterModel>().ToList();
            }
        }

        private IEnumerable<MultiAllelicPrior> ReadAllPriors()
        {
            // ToArray forces the whole file to be parsed here, so a malformed row throws on the
            // first request. The cache is only assigned after parsing succeeds, so a failed
            // attempt leaves it null and the next call tries again.
            return _cache ?? (_cache = PriorsReader.Read(_stream.GetLines(), GetFileName(_stream)).ToArray());
        }

        public List<ClusterModel> GetGenericModels(Alleles alleles, ClusterType clusterType)
        {
            return GetModelsBySnp("GENERIC", alleles, clusterType);
        }

        private string GetFileName(Stream stream)
        {
            
            // This name is only used to tag models with their source: the path for a file stream,
            // the part name for a package stream, otherwise "unknown".
            if (stream is FileStream fs)
            {
                return fs.Name;
            }

            if (stream is PackageStream ps)
            {
                return ps.PartName;
            }

            return "unknown";
        }

        private static MultiAllelicPrior[] GetPriorsByAllelesAndSNP(string snpId, Alleles alleles, IEnumerable<MultiAllelicPrior> priors)
        {
            return priors.Where(prior => MatchesAllelesAndSNP(prior, snpId, alleles)).ToArray();
        }

        static bool MatchesAllelesAndSNP(MultiAllelicPrior prior, string snpId, Alleles alleles)
        {
            // The probeset id comparison is exact and case-sensitive.
            return prior.ProbesetId == snpId &&
                   prior.NumAlleles == alleles.NumAlleles &&
                   IsMatchingAlleles(prior.ClusterGenoType, alleles);
        }

        private static bool IsMatchingAlleles(string genotype, Alleles alleles)
        {
            // A genotype matches when it is made only of X, only of Y, or contains both X and Y;
            // with X="A" and Y="C", the genotypes "AA", "C" and "AC" match but "AB" does not.
            return genotype.All(c => c.ToString() == alleles.X) ||
                   genotype.All(c => c.ToString() == alleles.Y) ||
                   (genotype.Contains(alleles.X) && genotype.Contains(alleles.Y));
        }

        private List<ClusterModel> GetDiploidClusterModels(IEnumerable<MultiAllelicPrior> priors, Alleles alleles)
        {
            // Any copy number above 1 counts as diploid, so a copy number of 3 lands here, while 0
            // or negative values are in neither group.
            return CreateClusterModels(priors.Where(p => p.CopyNumber > 1), alleles);
        }

        private List<ClusterModel> GetHaploidClusterModels(IEnumerable<MultiAllelicPrior> priors, Alleles alleles)
        {
            return CreateClusterModels(priors.Where(p => p.CopyNumber == 1), alleles);
        }

        private List<ClusterModel> CreateClusterModels(IEnumerable<MultiAllelicPrior> priors, Alleles alleles)
        {
            return priors.Select(p => CreateClusterGraphModel(p, alleles)).ToList();
        }

        private ClusterModel CreateClusterGraphModel(MultiAllelicPrior prior, Alleles alleles)
        {
            ClusterGenoType commonGenotype = GetClusterCommonGenotype(prior);
            var originalGenotype= prior.ClusterGenoType;

            // Mean, Variance and Covariance are indexed by allele letters, so X and Y must both be
            // among the prior's letters. X must also come before Y, because the covariance lookup
            // only holds ascending pairs such as "AC".
            return new ClusterModel(
                (float) prior.Mean[alleles.X],
                (float) prior.Variance[alleles.X],
                (float) prior.Mean[alleles.Y],
                (float) prior.Variance[alleles.Y],
                (float) prior.Covariance[alleles.X + alleles.Y],
                _modelType,
                commonGenotype, originalGenotype)
            {
                CopyNumber = prior.CopyNumber,
                SnpId = prior.ProbesetId,
                FileName = prior.FileName,
                LineNumber = prior.LineNumber
            };
        }

        private ClusterGenoType GetClusterCommonGenotype(MultiAllelicPrior prior)
        {
            if (_commonGenotypes.Contains(prior.ClusterGenoType))
            {
                // The conversion is by member name and is case-sensitive; it only runs for names
                // in the common list.
                return (ClusterGenoType) Enum.Parse(typeof(ClusterGenoType), prior.ClusterGenoType);
            }

            return ClusterGenoType.Other;
        }

        public void Dispose()
        {
            // The cache is kept after disposal, so later requests are still answered from it if it
            // was already filled.
            _stream.Dispose();
        }
    }
}
