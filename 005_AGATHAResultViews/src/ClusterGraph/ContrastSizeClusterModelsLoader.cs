using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// Collects the cluster models to draw for a probeset: the prior models (the probeset's own,
    /// else the generic ones), then the posterior models and the OTV cluster. Haploid models are
    /// added for probesets that the special SNPs file gives one copy in males or in females.
    /// </summary>
    public class ContrastSizeClusterModelsLoader
    {
        private readonly ClusterModelsBuilder _posteriors;
        private readonly ClusterModelsBuilder _priors;
        private readonly SpecialSNPReader _specials;
        private readonly Func<Alleles> _getAlleles;

        public ContrastSizeClusterModelsLoader(ClusterModelsBuilder posteriors,
            ClusterModelsBuilder priors, SpecialSNPReader specials,
            Func<Alleles> getAlleles)
        {
            _posteriors = posteriors;
            _priors = priors;
            _specials = specials;
            _getAlleles = getAlleles;
        }

        public List<ClusterModel> Load(string snpId)
        {
            var alleles = _getAlleles();
            var haploid = HasHaploidCopy(snpId);
            var models = new List<ClusterModel>();

            if (_priors != null)
            {
                var diploid = _priors.GetDiploidModels(snpId, alleles).ToList();
                models.AddRange(diploid.Count > 0 ? diploid : _priors.GetGenericDiploidModels(alleles));

                if (haploid)
                {
                    var haploidModels = _priors.GetHaploidModels(snpId, alleles).ToList();
                    models.AddRange(haploidModels.Count > 0 ? haploidModels : _priors.GetGenericHaploidModels(alleles));
                }
            }

            if (_posteriors != null)
            {
                models.AddRange(_posteriors.GetDiploidModels(snpId, alleles));
                if (haploid)
                {
                    models.AddRange(_posteriors.GetHaploidModels(snpId, alleles));
                }
                models.AddRange(_posteriors.GetOtvModels(snpId, alleles));
            }

            return models;
        }

        private bool HasHaploidCopy(string snpId)
        {
            return _specials != null && _specials.TryGetSpecialSNP(snpId, out var data) &&
                   (data.copy_male == 1 || data.copy_female == 1);
        }
    }
}
