/*
 * Wraps a probabilities file reader under a name and path and answers cluster-model queries by
 * passing a model type to it. Haploid and diploid models can be fetched per SNP, or as generic
 * models for a set of alleles. OTV models come per SNP only when the reader reports having them;
 * otherwise an empty sequence is returned. Disposing the builder disposes the reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph
{
	public class ClusterModelsBuilder : IDisposable
	{
		private readonly IProbabilitiesFileReader _probabilitiesFileReader;

		public string Name { get; private set; }
		public string Path { get; private set; }

		/// <summary>
		/// The reader defaults to null, and Dispose tolerates that through its null-conditional
		/// call.
		/// </summary>
		public ClusterModelsBuilder(string name, string path, IProbabilitiesFileReader probabilitiesFileReader = null)
		{
			Name = name;
			Path = path;
			_probabilitiesFileReader = probabilitiesFileReader;
		}

		/// <inheritdoc />
		public void Dispose()
		{
			_probabilitiesFileReader?.Dispose();
		}

		public IEnumerable<ClusterModel> GetHaploidModels(string snp, Alleles alleles)
		{
			return _probabilitiesFileReader.GetModelsBySnp(snp, alleles, ClusterType.Haploid);
		}

		public IEnumerable<ClusterModel> GetDiploidModels(string snp, Alleles alleles)
		{
			return _probabilitiesFileReader.GetModelsBySnp(snp, alleles, ClusterType.Diploid);
		}

		public IEnumerable<ClusterModel> GetGenericHaploidModels(Alleles alleles)
		{
			return _probabilitiesFileReader.GetGenericModels(alleles, ClusterType.Haploid);
		}

		public IEnumerable<ClusterModel> GetGenericDiploidModels(Alleles alleles)
		{
			return _probabilitiesFileReader.GetGenericModels(alleles, ClusterType.Diploid);
		}

		public IEnumerable<ClusterModel> GetOtvModels(string snp, Alleles alleles)
		{
			if (!_probabilitiesFileReader.HasOtv())
			{
				return Enumerable.Empty<ClusterModel>();
			}

			return _probabilitiesFileReader.GetModelsBySnp(snp, alleles, ClusterType.OTV);
		}
	}
}
