using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using DataAccess.Interfaces;
using DataAccess.Services;

namespace AGATHA_ResultViews.Concordance
{
    /// <summary>
    /// A table over a reader built in memory by a concordance run, with the run's thresholds and
    /// colours: changing a threshold re-rates the results, changing a colour repaints them.
    /// </summary>
    internal abstract class BaseTableVM : TableVM
    {
        private readonly ITableReader _tableReader;

        protected BaseTableVM(ITableReader tableReader, IAnalysisResult analysisResult, IDialogService dialogService,
            IConfigurationService configurationService, ConcordanceSettings concordanceSettings)
            : base(analysisResult, dialogService, configurationService)
        {
            _tableReader = tableReader;
            ConcordanceSettings = concordanceSettings ?? new ConcordanceSettings();
        }

        public ConcordanceSettings ConcordanceSettings { get; }

        protected override string IDColumnName => ConcordanceNames.IndexColumn;

        protected override string IDColumnKey => ConcordanceNames.IndexColumnKey;

        protected override ITableReader GetTableReader()
        {
            _tableReader.Reset();
            return _tableReader;
        }

        /// <summary>
        /// The reader is built for this one table and is never read again, so saved views of
        /// another run do not apply.
        /// </summary>
        protected override bool UseSavedTableSettings()
        {
            return false;
        }

        public double LowThreshold
        {
            get { return ConcordanceSettings.LowThreshold; }
            set
            {
                ConcordanceSettings.LowThreshold = value;
                OnPropertyChanged(nameof(LowThreshold));
                UpdateResultsValues();
            }
        }

        public double HighThreshold
        {
            get { return ConcordanceSettings.HighThreshold; }
            set
            {
                ConcordanceSettings.HighThreshold = value;
                OnPropertyChanged(nameof(HighThreshold));
                UpdateResultsValues();
            }
        }

        public Color LowColor
        {
            get { return ConcordanceSettings.LowColor; }
            set
            {
                ConcordanceSettings.LowColor = value;
                OnPropertyChanged(nameof(LowColor));
                UpdateResultsColors();
            }
        }

        public Color MiddleColor
        {
            get { return ConcordanceSettings.MiddleColor; }
            set
            {
                ConcordanceSettings.MiddleColor = value;
                OnPropertyChanged(nameof(MiddleColor));
                UpdateResultsColors();
            }
        }

        public Color HighColor
        {
            get { return ConcordanceSettings.HighColor; }
            set
            {
                ConcordanceSettings.HighColor = value;
                OnPropertyChanged(nameof(HighColor));
                UpdateResultsColors();
            }
        }

        /// <summary>
        /// Re-applies filters and sorting, so values that depend on the thresholds are read again.
        /// </summary>
        protected virtual void UpdateResultsValues()
        {
            UpdateFilterAndSort();
        }

        /// <summary>
        /// Redraws the cells with the current colours.
        /// </summary>
        protected virtual void UpdateResultsColors()
        {
            RaiseColumnsChanged(false);
        }

        /// <summary>
        /// Wide enough for the column's header at about 7 units a character, never below its
        /// default width.
        /// </summary>
        protected static double DesiredWidth(ColumnVM column)
        {
            return Math.Max(column.DefaultWidth, (column.ColumnName ?? string.Empty).Length * 7 + 10);
        }
    }
}
