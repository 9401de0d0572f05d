using AGATHA_Library;
using AGATHA_Resources;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_ResultViews.Table.Row;
using DataAccess.Interfaces;
using DataAccess.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AGATHA_ResultViews.Table {
    /// <summary>
    /// Shared view model for the result tables, with columns, rows, filtering and sorting.
    /// </summary>
    public interface ITableVM : IDisposable {
      
        IAnalysisResult AnalysisResult { get; }

        IDialogService DialogService { get; }

        IConfigurationService ConfigurationService { get; }

        /// <summary>
        /// Every column loaded, where CurrentColumns gives the ones shown.
        /// </summary>
        ObservableCollection<ColumnVM> AllColumns { get; }
        
        IEnumerable<ColumnVM> CurrentColumns { get; }

        /// <summary>
        /// All rows unfiltered, where Collection gives what is shown as ShowFilteredOnly decides.
        /// </summary>
        RowVM[] FullCollection { get; }

        RowCollection Collection { get; }

        /// <summary>
        /// Rows kept apart as failed.
        /// </summary>
        List<RowVM> FailedCollection { get; }

        /// <summary>
        /// ColumnsUpdated and CurrentColumnsChanged fire through RaiseColumnsChanged.
        /// </summary>
        event EventHandler ColumnsUpdated;
        event EventHandler CurrentColumnsChanged;

        /// <summary>
        /// If showFilteredOnly is true, Collection only contains rows that passed all filters set on
        /// the current table. If ShowFilteredOnly is false, Collection = FullCollection.
        /// Note: This will not reset any selecitons made to the rows without calling updateFilter
        /// </summary>
        bool ShowFilteredOnly { get; set; }

        ITableReader LoadedTableReader { get; set; }

        /// <summary>
        /// Corresponds to button for Analysis summary command from the analysis report that we are viewing.
        /// </summary>
        ObservableCollection<NamedGenericCommand> ExportCommands { get; }

        /// <summary>
        /// GenomeVersion, GenomeSpecies, NcbiVersion and JalbeLixVersion come from the annotation in
        /// use.
        /// </summary>
        string GenomeVersion { get; }

        string GenomeSpecies { get; }

        string NcbiVersion { get; }

        string JalbeLixVersion { get; }

        /// <summary>
        /// Columns whose keys match under colKeyComparison are replaced, and originalColumnIndex of
        /// -1 leaves the position unset.
        /// </summary>
        void AddOrReplaceColumns(
            ITableReader reader,
            bool isAnnotation = false,
            StringComparison colKeyComparison = StringComparison.OrdinalIgnoreCase,
            int originalColumnIndex = -1);

        /// <summary>
        /// When idsOnly is true, only the ID column values are copied.
        /// </summary>
        void CopySelection(bool idsOnly = false);

        /// <summary>
        /// Builds one text line from the values of the given columns.
        /// </summary>
        string GetRow(RowVM row, IEnumerable<IValueRetriever<string>> columns);

        /// <summary>
        /// Must be called before the table is used, and showInitializeProgress shows a progress
        /// indicator.
        /// </summary>
        void Initialize(bool showInitializeProgress);

        void Reload();

        /// <summary>
        /// Scrolls the data grid so that the row passed in is visible in the current view.  When we use
        /// this command we try to put this row in the center of the displayed rows if possible.
        /// </summary>
        /// <param name="row"></param>
        void ScrollToRow(RowVM row);

        void ScrollToSelection();

        /// <summary>
        /// Run this after any filter or sort change so that Collection stays current.
        /// </summary>
        void UpdateFilterAndSort();

        /// <summary>
        /// Pass true when columns were updated or removed, not just reordered.
        /// </summary>
        void RaiseColumnsChanged(bool columnsUpdatedOrRemoved);
    }
}
