/*
 * Groups table rows by the local calendar day in a time column, keeping at most a set number of
 * groups and recording which group each row joined. The constructor stores the column, the row
 * filter and the group cap, then calls UpdateGroups at once, so a column that is not a time column
 * makes construction throw. GroupByTime fills _groupIndices, which is indexed by each row's
 * LastSortIndex, and chooses the groups to keep. CreateGroups appends the "N/A" and "(All Others)"
 * groups and writes the final indices. GetGroupIndex reads that array, so its answers reflect the
 * most recent UpdateGroups call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using DataAccess;

namespace AGATHA_ResultViews.GroupManager
{
    public class TimeGroupManagerVM : GroupManagerVM
    {
        private readonly ColumnVM _column;
        /// <summary>
        /// Cap on the groups returned, counting "(All Others)" but not "N/A"; a value below 1
        /// passed to the constructor becomes 50.
        /// </summary>
        private readonly int _maxGroupCount;
        /// <summary>
        /// Group index per row, indexed by RowVM.LastSortIndex and rebuilt on each UpdateGroups;
        /// rows rejected by _isRowValid hold -1.
        /// </summary>
        private int[] _groupIndices;
        private readonly Predicate<RowVM> _isRowValid;

        public TimeGroupManagerVM(ColumnVM column, List<RowVM> collection, Predicate<RowVM> isRowValid,
            int maxGroupCount = 11)
        {
            _column = column;
            _isRowValid = isRowValid;
            if (maxGroupCount < 1)
            {
                _maxGroupCount = 50;
            }
            else
            {
                _maxGroupCount = maxGroupCount;
            }

            UpdateGroups(collection);
        }

        public override void UpdateGroups(List<RowVM> collection)
        {
            if (_column.ValueType == SupportedColumnValueType.Time)
            {
                Groups = GroupByTime(collection);
            }
            else
            {
                throw new NotSupportedException($"The value type {_column.ValueType} is not supported.");
            }
        }

        private List<CustomGroup> GroupByTime(IReadOnlyCollection<RowVM> rows)
        {
            // Sized to the row count, so every LastSortIndex must lie in 0..Count-1 for the writes
            // here and in CreateGroups to land.
            _groupIndices = new int[rows.Count];
            var groupsContainer = new Dictionary<string, SimpleCustomGroup>();
            var emptyValues = new List<RowVM>();

            var stringValueRetriever = _column.GetStringValueRetriever();
            foreach (var row in rows)
            {
                if (_isRowValid != null && !_isRowValid(row))
                {
                    _groupIndices[row.LastSortIndex] = -1;
                    continue;
                }

                // Rows with no value or an empty string are not grouped by day; they are collected
                // for the trailing "N/A" group.
                if (!stringValueRetriever.TryGetValue(row, out var strValue) || string.IsNullOrEmpty(strValue))
                {
                    emptyValues.Add(row);
                    continue;
                }

                string groupName = null;
                try
                {
                    // Two timestamps on the same local day share one group; text that does not
                    // parse lands in the catch, and its lowercased form becomes a group of its
                    // own.
                    var timestamp = Convert.ToDateTime(strValue.ToLower());
                    timestamp = timestamp.ToLocalTime();
                    groupName = timestamp.ToString("yyyy-MM-dd");
                } 
                catch
                {
                    groupName = strValue.ToLower();
                } 
                if (groupName != null)
                {
                    if (!groupsContainer.ContainsKey(groupName))
                    {
                        var grp = new SimpleCustomGroup(groupName, groupsContainer.Count);
                        grp.AddRow(row);
                        groupsContainer[groupName] = grp;
                    }
                    else
                    {
                        groupsContainer[groupName].AddRow(row);
                    }
                }
            }

            // Order by counts
            var sortedGroups =
                groupsContainer.Values.OrderByDescending(group => group.Rows.Count())
                    .ThenBy(group => group.GroupDisplayName);
            // Groups are ranked largest first, with ties broken by display name. With a cap of 11
            // and 15 groups, the 10 largest are kept and the rows of the other 5 are pooled into
            // others, so "(All Others)" brings the count back to 11.
            List<RowVM> others;
            if (groupsContainer.Count > _maxGroupCount)
            {
                groupsContainer = CreateGroupsDictionary(sortedGroups.Take(_maxGroupCount - 1));
                others = sortedGroups.Skip(_maxGroupCount - 1).SelectMany(g => g.Rows).ToList();
            }
            else
            {
                groupsContainer = CreateGroupsDictionary(sortedGroups);
                others = new List<RowVM>(0);
            }

            // Set group indices
            var currentIndex = 0;
            // Renumbers the kept groups from 0 in the order the rebuilt dictionary returns them.
            // This replaces the creation-order indices assigned when each group was made.
            foreach (var group in groupsContainer.Values)
            {
                group.GroupIndex = currentIndex++;
            }

            // Replace color hex with color name
            foreach (var group in groupsContainer.Values.Where(group => Utils.IsValidHexColor(group.GroupName)))
            {
                // Only the display name changes; GroupName keeps the hex text and stays the
                // dictionary key. This runs after ranking, so a color name never changes which
                // groups are kept.
                group.GroupDisplayName = Utils.GetColorName(Utils.GetColorByHexValue(group.GroupName));
            }

            return CreateGroups(groupsContainer.Values, emptyValues, others, _groupIndices);
        }

        private static Dictionary<string, SimpleCustomGroup> CreateGroupsDictionary(
            IEnumerable<SimpleCustomGroup> groups)
        {
            // Kept groups are inserted in display-name order, so the final list is alphabetical
            // rather than ordered by size.
            return new Dictionary<string, SimpleCustomGroup>(groups.OrderBy(group => group.GroupDisplayName)
                .ToDictionary(g => g.GroupName, g => g));
        }

        private static List<CustomGroup> CreateGroups(IEnumerable<CustomGroup> groups,
            IReadOnlyCollection<RowVM> emptyValues, IReadOnlyCollection<RowVM> others, IList<int> groupIndices)
        {
            // Special groups follow the kept groups with the next free indices. With 10 kept
            // groups, "N/A" gets 10 and "(All Others)" gets 11, or 10 when there are no empty
            // rows.
            var result = groups.OrderBy(g => g.GroupIndex).ToList();
            // Add and empty group if exists
            if (emptyValues != null && emptyValues.Count > 0)
            {
                var idx = result.Count;
                var emptyGroup = new SimpleCustomGroup("N/A", idx);
                emptyGroup.AddRows(emptyValues);
                result.Add(emptyGroup);
            }

            // Add others group if exists
            if (others != null && others.Count > 0)
            {
                var idx = result.Count;
                var otherGroup = new SimpleCustomGroup("(All Others)", idx);
                otherGroup.AddRows(others);
                result.Add(otherGroup);
            }

            foreach (var group in result)
            {
                foreach (var row in group.Rows)
                {
                    // Writes the final index for every grouped row; slots already set to -1 for
                    // filtered-out rows stay at -1, because those rows belong to no group.
                    groupIndices[row.LastSortIndex] = group.GroupIndex;
                }
            }

            return result;
        }

        public override int GetGroupIndex(RowVM row)
        {
            // Rows whose LastSortIndex falls outside the array from the last grouping get -1, the
            // same value filtered-out rows return.
            if (row.LastSortIndex < 0 || row.LastSortIndex >= _groupIndices.Length)
            {
                return -1;
            }

            return _groupIndices[row.LastSortIndex];
        }
    }
}
