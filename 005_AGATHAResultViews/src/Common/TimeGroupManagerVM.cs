/*
 * Groups table rows of a Time column by day, for coloring and filtering. Each row that passes the
 * predicate has its string value parsed as a date, converted to local time and keyed as
 * yyyy-MM-dd; unparsable values are keyed by their lowercased text. Rows with no value go to an
 * "N/A" group. When there are more keys than the maximum, the smallest groups merge into "(All
 * Others)". An array indexed by row.LastSortIndex records each row's group index for
 * GetGroupIndex, with -1 for rows the predicate rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Library;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common {
    public class TimeGroupManagerVM : GroupManagerVM {
        private readonly ColumnVM _column;
        /// <summary>
        /// A value below 1 falls back to 50; the default is 11.
        /// </summary>
        private readonly int _maxGroupCount;
        /// <summary>
        /// Sized to the row count and indexed by LastSortIndex, so those indices are expected to
        /// fall within 0..Count-1.
        /// </summary>
        private int[] _groupIndices;
        private readonly Predicate<RowVM> _isRowValid;

        public TimeGroupManagerVM(ColumnVM column, List<RowVM> collection, Predicate<RowVM> isRowValid, int maxGroupCount = 11) {
            _column = column;
            _isRowValid = isRowValid;

            if ( maxGroupCount < 1 ) {
                _maxGroupCount = 50;
            } else {
                _maxGroupCount = maxGroupCount;
            }

            UpdateGroups(collection);
        }

        public override void UpdateGroups(List<RowVM> collection) {
            SupportedColumnValueType valueType = _column.ValueType;

            if ( valueType == SupportedColumnValueType.Time ) {
                Groups = GroupByTime(collection);
            } else {
                // Only Time columns can be grouped here.
                throw new NotSupportedException(string.Format("The value type {0} is not supported.", _column.ValueType));
            }
        }

        private List<CustomGroup> GroupByTime(IReadOnlyCollection<RowVM> rows) {
            _groupIndices = new int[rows.Count];

            Dictionary<string, SimpleCustomGroup> groups = new Dictionary<string, SimpleCustomGroup>();
            List<RowVM> rowsWithEmptyValue = new List<RowVM>();
            IValueRetriever<string> retriever = _column.GetStringValueRetriever();
            foreach ( RowVM row in rows ) {
                if ( _isRowValid != null && !_isRowValid(row) ) {
                    // Rejected rows are marked -1 and left out of every group, including "N/A".
                    _groupIndices[row.LastSortIndex] = -1;
                    continue;
                }

                string value;
                if ( !retriever.TryGetValue(row, out value) || string.IsNullOrEmpty(value) ) {
                    rowsWithEmptyValue.Add(row);
                    continue;
                }

                string groupName = null;
                try {
                    // Convert.ToDateTime parses with the current culture. ToLocalTime treats a
                    // result of unspecified kind as UTC, so times without an offset are shifted by
                    // the local offset before taking the day.
                    DateTime dt = Convert.ToDateTime(value.ToLower());
                    dt = dt.ToLocalTime();
                    groupName = dt.ToString("yyyy-MM-dd");
                } catch {
                    groupName = value.ToLower();
                }
                
                if ( groups.ContainsKey(groupName) ) {
                    groups[groupName].AddRow(row);
                } else {
                    // This index follows insertion order and is replaced after sorting.
                    var group = new SimpleCustomGroup(groupName, groups.Count);
                    group.AddRow(row);

                    groups[groupName] = group;
                }
            }

            // Largest groups come first, with ties broken by display name. The query is lazy and
            // is enumerated by both Take and Skip.
            IOrderedEnumerable<SimpleCustomGroup> g2 = groups.Values.OrderByDescending(group => group.Rows.Count())
                .ThenBy(group => group.GroupDisplayName);

            List<RowVM> rowsOfOthers;
            // For example, with a maximum of 11 and 15 keys, the 10 largest are kept and the rest
            // merge into "(All Others)", which fills the eleventh slot.
            if ( groups.Count > _maxGroupCount ) {
                groups = CreateGroupsDictionary(g2.Take(_maxGroupCount - 1));
                var otherGroups = g2.Skip(_maxGroupCount - 1);
                rowsOfOthers = otherGroups.SelectMany(g => g.Rows).ToList();
            } else {
                groups = CreateGroupsDictionary(g2);
                rowsOfOthers = new List<RowVM>(0);
            }

            // Reassigns indices 0..n-1 over the kept groups.
            int groupIndex = 0;
            foreach ( var group in groups.Values )
                group.GroupIndex = groupIndex++;

            // Group names that parse as hex colors are shown by their color name instead.
            foreach ( var colorGroup in groups.Values.Where(group => group.GroupName.IsValidHexColor()) )
                colorGroup.GroupDisplayName = colorGroup.GroupName.GetColorByHexValue().GetColorName();

            return CreateGroups(groups.Values, rowsWithEmptyValue, rowsOfOthers, _groupIndices);
        }

        private static Dictionary<string, SimpleCustomGroup> CreateGroupsDictionary(
            IEnumerable<SimpleCustomGroup> groups) {
            // Sorts the kept groups by display name before rebuilding the lookup.
            return new Dictionary<string, SimpleCustomGroup>(groups.OrderBy(group => group.GroupDisplayName).ToDictionary(g => g.GroupName, g => g));
        }

        /// <summary>
        /// Appends "N/A" and then "(All Others)" after the kept groups, each taking the next index,
        /// then writes every grouped row's index into the shared array.
        /// </summary>
        private static List<CustomGroup> CreateGroups(IEnumerable<CustomGroup> groups, IReadOnlyCollection<RowVM> emptyValues, IReadOnlyCollection<RowVM> others, IList<int> groupIndices) {
            List<CustomGroup> orderedList = groups.OrderBy(g => g.GroupIndex).ToList();

            if ( emptyValues != null && emptyValues.Count > 0 ) {
                int groupIndex = orderedList.Count;
                var emptyValueGroup = new SimpleCustomGroup("N/A", groupIndex);
                emptyValueGroup.AddRows(emptyValues);
                orderedList.Add(emptyValueGroup);
            }

            if ( others != null && others.Count > 0 ) {
                int groupIndex = orderedList.Count;
                var othersGroup = new SimpleCustomGroup("(All Others)", groupIndex);
                othersGroup.AddRows(others);
                orderedList.Add(othersGroup);
            }

            foreach ( CustomGroup group in orderedList )
                foreach ( RowVM row in group.Rows ) {
                    groupIndices[row.LastSortIndex] = group.GroupIndex;
                }

            return orderedList;
        }

        public override int GetGroupIndex(RowVM row) {
            // An out-of-range sort index returns -1, the same as a rejected row.
            if ( row.LastSortIndex < 0 || row.LastSortIndex >= _groupIndices.Length ) {
                return -1;
            }

            return _groupIndices[row.LastSortIndex];
        }
    }
}
