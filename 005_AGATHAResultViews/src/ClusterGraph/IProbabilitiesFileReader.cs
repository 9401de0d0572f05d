/*
 * Declares a disposable reader of cluster models, per SNP or generic, for given alleles and
 * cluster type, and reports whether OTV is present.
 */
using System;
using System.Collections.Generic;

namespace AGATHA_ResultViews.ClusterGraph
{
    public interface IProbabilitiesFileReader : IDisposable
    {
        bool HasOtv();

        List<ClusterModel> GetModelsBySnp(
            string snpId,
            Alleles alleles,
            ClusterType clusterType);

        List<ClusterModel> GetGenericModels(
            Alleles alleles,
            ClusterType clusterType);
    }
}
