/*
 * Holds the posterior and prior cluster-model builders and the special-SNP reader; disposing
 * releases and clears both builders but leaves SpecialSNPs as it is.
 */
using System;
using DataAccess.TextFile;

namespace AGATHA_ResultViews.ClusterGraph
{
	internal class ClusterModelBuilders : IDisposable
	{
		public ClusterModelsBuilder Posteriors { get; set; }
		public ClusterModelsBuilder Priors { get; set; }
		public SpecialSNPReader SpecialSNPs { get; set; }

		/// <inheritdoc />
		public void Dispose()
		{
			Posteriors?.Dispose();
			Posteriors = null;

			Priors?.Dispose();
			Priors = null;
		}
	}
}
