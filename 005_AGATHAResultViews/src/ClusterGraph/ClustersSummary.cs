using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.ClusterGraph
{
    /// <summary>
    /// What the cluster graph shows for a probeset: the model files in use and the clusters
    /// drawn from each.
    /// </summary>
    public class ClustersSummary
    {
        public string SnpId { get; }
        public string PriorName { get; }
        public string PosteriorName { get; }
        public IReadOnlyList<ClusterModel> Priors { get; }
        public IReadOnlyList<ClusterModel> Posteriors { get; }

        public ClustersSummary(string snpId, string priorName, string posteriorName, IEnumerable<ClusterModel> models)
        {
            SnpId = snpId;
            PriorName = priorName;
            PosteriorName = posteriorName;
            var list = models?.ToList() ?? new List<ClusterModel>();
            Priors = list.Where(m => m.Type == ClusterModelType.Prior).ToList();
            Posteriors = list.Where(m => m.Type == ClusterModelType.Posterior).ToList();
        }
    }
}
