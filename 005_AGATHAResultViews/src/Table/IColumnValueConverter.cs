/*
 * Converts a value of type T2 into type T1; visible only inside this assembly.
 */
using AGATHA_ResultViews.Table.Row;
using DataAccess.Interfaces;
using System;

namespace AGATHA_ResultViews.Table {
    internal interface IColumnValueConverter<T1, T2> {

        T1 Convert(T2 value);
    }

}
