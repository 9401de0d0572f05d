/*
 * A plate tab's view model: the well column, the plate barcode column, the plates shown, and a
 * title.
 */
using AGATHA_ResultViews.Table.Column;
using System.Collections.Generic;

namespace AGATHA_ResultViews.PlateView
{
    public interface IPlateTabVM
    {
        ColumnVM WellColumn { get; }
        ColumnVM PlateBarcodeColumn { get; }
        List<PlateVM> Plates { get; }
        string Title { get; }
    }
}
