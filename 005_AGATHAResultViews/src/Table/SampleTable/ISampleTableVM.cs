/*
 * Sample table view model that adds a UserColorChanged event to ITableVM.
 */
using AGATHA_Resources;
using DataAccess.Interfaces;
using System;

namespace AGATHA_ResultViews.Table.SampleTable
{
    public interface ISampleTableVM : ITableVM
    {        
        event EventHandler UserColorChanged;
    }
}
