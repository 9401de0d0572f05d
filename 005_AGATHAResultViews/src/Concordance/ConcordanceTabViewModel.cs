using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AGATHA_Resources;
using AGATHA_ResultViews.Table;
using DataAccess.Services;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// The removable Concordance tab: the result of one concordance run as a table of compared
    /// pairs or as a sample matrix, rated Low/Marginal/High by the run's thresholds.
    /// </summary>
    public class ConcordanceTabViewModel : TabVM, IConcordanceTabViewModel
    {
        private ITableVM _table;

        private ConcordanceTabViewModel(ITableVM table, ConcordanceSettings concordanceSettings) : base("Concordance")
        {
            _table = table;
            ConcordanceSettings = concordanceSettings;
        }

        public ITableVM Table => _table;

        public ConcordanceSettings ConcordanceSettings { get; }

        /// <summary>
        /// Runs the concordance that the settings describe on the samples of the sample table (all,
        /// or the selected ones) and builds its tab. Progress and cancelling go through the dialog
        /// service; a cancelled run gives null.
        /// </summary>
        public static ConcordanceTabViewModel RunConcordance(IDialogService dialogService, IConfigurationService configurationService,
            IAnalysisResult analysisResult, ConcordanceSettings concordanceSettings, ITableVM sampleTable, ITableVM snpSummaryTable)
        {
            IList<string> samples = concordanceSettings.IsSelectedSamplesOnly
                ? sampleTable.Collection.SelectedRows.Select(row => row.ID).ToList()
                : sampleTable.FullCollection.Select(row => row.ID).ToList();
            ICollection<string> tableProbesets = snpSummaryTable?.Collection.Select(row => row.ID).ToList();

            dialogService.Message = "Running concordance...";
            ConcordanceSet concordanceSet = ConcordanceCalculator.Calculate(analysisResult, concordanceSettings.SNPMode,
                concordanceSettings.IsToReference, concordanceSettings.ReferenceFile, samples, tableProbesets,
                p => dialogService.Progress = p, () => dialogService.IsCancelling);
            if (dialogService.IsCancelling)
                return null;

            BaseTableVM table;
            if (concordanceSettings.ConcordanceViewType == ConcordanceViewType.Matrix && !concordanceSettings.IsToReference)
            {
                var reader = new ConcordanceMatrixReader();
                reader.Initialize(concordanceSet, samples);
                table = new ConcordanceMatrixTableVM(reader, analysisResult, dialogService, configurationService, concordanceSettings);
            }
            else
            {
                var reader = new ConcordanceTableReader();
                reader.Initialize(concordanceSet, concordanceSettings);
                table = new ConcordanceTableVM(reader, analysisResult, dialogService, configurationService, concordanceSettings);
            }
            table.Initialize(false);
            return new ConcordanceTabViewModel(table, concordanceSettings);
        }

        protected override FrameworkElement CreateView()
        {
            return new ConcordanceTabView { DataContext = this };
        }

        protected override void OnDispose()
        {
            if (_table != null)
            {
                _table.Dispose();
                _table = null;
            }
            base.OnDispose();
        }
    }
}
