/*
 * Table view model for the SNP summary. It adds choosing a probeset list, whose title and height
 * have defaults, and running actions on a row. It also checks whether a list is in use as a filter
 * and loads chosen annotation columns from a file.
 */
using System;

namespace AGATHA_ResultViews.Table.SNPSummary
{
    public interface ISNPSummaryTableVM : ITableVM, IDisposable
    {
        bool ChooseSNPList(bool isEditable, out string snpListName, string title = "Choose ProbeSet List", int height = 175);

        void ExecuteTableRowAction(Row.RowVM row, TableRowAction action, TableRowSubAction subAction);
        bool IsSNPListInUseAsFilter(string snpListName);
        void LoadAnnotationColumns(string annotationFilePath, string[] columnsToSelect);
    }
}
