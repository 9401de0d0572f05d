/*
 * Passes every constructor argument to the LOH segment table view model and overrides only the
 * failed-sample handler, which calls the missingSamples callback instead.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Table.CNDiscoveryLohSegments;
using AGATHA_ResultViews.Table;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.WholeGenomeView.Lib.Table
{
	internal class HistogramLOHSegmentsTableVM : CNDiscoveryLohSegmentsTableVM
	{
		private readonly Action _missingSamples;

		public HistogramLOHSegmentsTableVM( ITableVM sampleTableVM, IAnalysisResult analysisResult, IDialogService dialogService,
			IConfigurationService configurationService, ILibraryService libraryService, ICNDiscoveryLohSegmentsTableReader reader, Action missingSamples ) :
			base( sampleTableVM, analysisResult, dialogService, configurationService, libraryService, reader )
		{
			_missingSamples = missingSamples;
		}

		protected override void ShowMessageOnFailedSamples( ICNDiscoveryLohSegmentsTableReader reader, IReadOnlyList<string> sampleNamesForLoad )
		{
			// The reader and sample names are ignored, so the callback learns only that samples
			// failed, not which ones. A null callback makes this do nothing.
			_missingSamples?.Invoke();
		}
	}
}
