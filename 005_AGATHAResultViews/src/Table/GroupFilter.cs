/*
 * Combines any number of row predicates into the single predicate exposed as Filter, either all
 * must pass (And) or any one must pass (Or), a choice fixed in the constructor. Filter reads the
 * list on each call, so predicates added later with AddFilter take effect without rebuilding it.
 */
using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
    public class GroupFilter
    {
        public int Count
        {
            get { return _filters.Count; }
        }

        public Predicate<RowVM> Filter { get; private set; }

        public GroupFilter(Column.ColumnFilterMode mode)
        {
            _filters = new List<Predicate<RowVM>>();

            switch (mode)
            {
                case Column.ColumnFilterMode.And:
                    Filter = InternalFilter_And;
                    break;
                case Column.ColumnFilterMode.Or:
                    Filter = InternalFilter_Or;
                    break;
                default:
                    // Only And and Or are handled; any other mode fails at construction.
                    throw new Exception("Unsupported FilterMode: " + mode);
            }
        }

        private bool InternalFilter_And(RowVM o)
        {
            int count = _filters.Count;
            for (int i = 0; i < count; i++)
            {
                if (!_filters[i](o))
                    return false;
            }

            // With no predicates, And accepts every row.
            return true;
        }

        private bool InternalFilter_Or(RowVM o)
        {
            int count = _filters.Count;
            for (int i = 0; i < count; i++)
            {
                if (_filters[i](o))
                    return true;
            }

            // With no predicates, Or rejects every row.
            return false;
        }

        public void AddFilter(Predicate<RowVM> filter)
        {
            _filters.Add(filter);
        }

        /// <summary>
        /// Or mode with no predicates, so Filter returns false for every row until something is
        /// added to this shared instance.
        /// </summary>
        public static GroupFilter EmptyFilter = new GroupFilter(Column.ColumnFilterMode.Or);
        private List<Predicate<RowVM>> _filters;
    }
}
