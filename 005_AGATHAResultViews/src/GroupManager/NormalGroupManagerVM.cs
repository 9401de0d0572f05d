/*
 * Groups table rows by the values of one column. String and bool columns are grouped by distinct
 * text, and numeric columns are split into equal-width value ranges. The constructor fixes the
 * group limit and runs UpdateGroups, which replaces Groups and rebuilds _groupIndices. That array
 * is indexed by each row's LastSortIndex and holds the row's group index, or -1 for rows the
 * predicate rejects. Both grouping paths end in CreateGroups, which appends the "N/A" and "(All
 * Others)" groups and fills the array. GetGroupIndex reads the array, so it reflects only the last
 * UpdateGroups call.
 */
using DataAccess;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AGATHA_ResultViews.GroupManager
{
    public class NormalGroupManagerVM : GroupManagerVM
    {
        private readonly ColumnVM _column;
        private readonly int _maxGroupCount;
        private int[] _groupIndices;
        /// <summary>
        /// Optional; when null, every row is accepted.
        /// </summary>
        private readonly Predicate<RowVM> _isRowValid;

        public NormalGroupManagerVM(ColumnVM column, List<RowVM> collection, Predicate<RowVM> isRowValid, int maxGroupCount = 11)
        {
            _column = column;
            _isRowValid = isRowValid;
            if (maxGroupCount < 1)
            {
                _maxGroupCount = column.IsNumericColumn ? 5 : 50;
            }
            else
            {
                _maxGroupCount = maxGroupCount;
            }

            // Numeric columns always end up with 5 buckets, whatever limit was passed. For other
            // columns a limit below 1 falls back to 50.
            if (column.IsNumericColumn)
            {
                _maxGroupCount = 5;
            }
            UpdateGroups(collection);
        }

        public override void UpdateGroups(List<RowVM> collection)
        {
            // Bool values are grouped as text, and all four numeric types go through the float
            // path; any other type throws.
            switch (_column.ValueType)
            {
                case SupportedColumnValueType.String:
                case SupportedColumnValueType.Bool:
                    Groups = GroupByString(collection);
                    break;
                case SupportedColumnValueType.Float:
                case SupportedColumnValueType.Double:
                case SupportedColumnValueType.Int:
                case SupportedColumnValueType.Long:
                    Groups = GroupByFloat(collection);
                    break;
                default:
                    throw new NotSupportedException($"The value type {_column.ValueType} is not supported.");
            }
        }

        private List<CustomGroup> GroupByString(IReadOnlyCollection<RowVM> rows)
        {
            // Sized by row count and indexed by LastSortIndex, so each row's LastSortIndex must
            // lie in 0 to count-1. With a limit of 1, Groups is empty and the array keeps its
            // default zeros.
            _groupIndices = new int[rows.Count];
            if (_maxGroupCount <= 1)
            {
                return new List<CustomGroup>(0);
            }

            var groupDictionary = new Dictionary<string, SimpleCustomGroup>(); // ToLower as Key, SimpleCustomGroup as Value
            var emptyValues = new List<RowVM>();
            var retriever = _column.GetStringValueRetriever();
            foreach (var row in rows)
            {
                if (_isRowValid != null && !_isRowValid(row))
                {
                    _groupIndices[row.LastSortIndex] = -1;
                    continue;
                }

                if (retriever.TryGetValue(row, out string value) && !string.IsNullOrEmpty(value))
                {
                    // Keys are lower-cased, so "Pass" and "pass" share one group, which is named
                    // with the casing seen first.
                    string valueLower = value.ToLower();
                    if (groupDictionary.ContainsKey(valueLower))
                    {
                        groupDictionary[valueLower].AddRow(row);
                    }
                    else
                    {
                        var group = new SimpleCustomGroup(value, groupDictionary.Count);
                        group.AddRow(row);
                        groupDictionary[valueLower] = group;
                    }
                }
                else
                {
                    emptyValues.Add(row);
                }
            }

            // Largest groups come first, with ties broken by name, so a limit keeps the most
            // frequent values.
            var sorted = groupDictionary
                .Values
                .OrderByDescending(group => group.Rows.Count())
                .ThenBy(group => group.GroupDisplayName);

            var others = new List<RowVM>();
            // Over the limit, the top limit-1 values keep their own groups and the rest merge into
            // "(All Others)". With limit 11 and 15 distinct values, 10 are kept and 5 are merged.
            if (groupDictionary.Count > _maxGroupCount)
            {
                groupDictionary = CreateGroupsDictionary(sorted.Take(_maxGroupCount - 1));
                others = sorted.Skip(_maxGroupCount - 1).SelectMany(g => g.Rows).ToList();
            }
            else
            {
                groupDictionary = CreateGroupsDictionary(sorted);
            }

            // Indices follow the dictionary's enumeration order, which for a freshly filled
            // Dictionary is insertion order, that is, display-name order.
            int i = 0;
            foreach (var group in groupDictionary.Values)
            {
                group.GroupIndex = i++;
            }

            // Fix pure hex values.
            foreach (var g in groupDictionary.Values.Where(group => Utils.IsValidHexColor(group.GroupName)))
            {
                // The display name becomes a readable color name, while GroupName keeps the hex
                // string that UserColorManagerVM parses.
                g.GroupDisplayName = Utils.GetColorName(Utils.GetColorByHexValue(g.GroupName));
            }
            return CreateGroups(groupDictionary.Values, emptyValues, others, _groupIndices);
        }

        /// <summary>
        /// Keyed by the original GroupName, which cannot collide because names are already unique
        /// ignoring case. Display names are still raw at this point.
        /// </summary>
        private static Dictionary<string, SimpleCustomGroup> CreateGroupsDictionary(
            IEnumerable<SimpleCustomGroup> groups)
        {
            return new Dictionary<string, SimpleCustomGroup>(groups
                .OrderBy(group => group.GroupDisplayName)
                .ToDictionary(g => g.GroupName, g => g));
        }

        /// <summary>
        /// Orders value groups by index and appends "N/A" and "(All Others)" with the next indices.
        /// It then writes each row's group index at its LastSortIndex, replacing the zeros left for
        /// accepted rows.
        /// </summary>
        private static List<CustomGroup> CreateGroups(IEnumerable<CustomGroup> groups, IReadOnlyCollection<RowVM> emptyValues, IReadOnlyCollection<RowVM> others, IList<int> groupIndices)
        {
            var customGroups = groups
                .OrderBy(g => g.GroupIndex)
                .ToList();
            if (emptyValues != null && emptyValues.Count > 0)
            {
                var group = new SimpleCustomGroup("N/A", customGroups.Count);
                group.AddRows(emptyValues);
                customGroups.Add(group);
            }

            if (others != null && others.Count > 0)
            {
                var group = new SimpleCustomGroup("(All Others)", customGroups.Count);
                group.AddRows(others);
                customGroups.Add(group);
            }

            foreach (var group in customGroups)
            {
                foreach (var row in group.Rows)
                {
                    groupIndices[row.LastSortIndex] = group.GroupIndex;
                }
            }

            return customGroups;
        }

        private List<CustomGroup> GroupByFloat(List<RowVM> collection)
        {
            _groupIndices = new int[collection.Count];
            if (_maxGroupCount <= 1)
            {
                return new List<CustomGroup>(0);
            }

            var retriever = _column.GetFloatValueRetriever();
            var validFloats = new List<float>();
            // This first pass only finds the value range. It covers every row with a number,
            // including rows the predicate rejects later, and skips NaN or unreadable values.
            for (int i = 0; i < collection.Count; i++)
            {
                RowVM row = collection[i];
                if (retriever.TryGetValue(row, out float value) && !float.IsNaN(value))
                {
                    validFloats.Add(value);
                }
            }

            if (validFloats.Count < 1)
            {
                return new List<CustomGroup>(0);
            }

            validFloats.Sort();

            var groups = new List<SimpleCustomGroup>(_maxGroupCount);
            // Holds limit+1 edges: min, then limit-1 inner edges rounded to 3 decimals, then max.
            // With limit 5, min 0 and max 10, the edges are 0, 2, 4, 6, 8, 10.
            var buckets = new float[_maxGroupCount + 1];
            float min = validFloats[0];
            float max = validFloats[validFloats.Count - 1];
            buckets[0] = min;
            for (int i = 1; i < buckets.Length - 1; i++)
            {
                buckets[i] = (float)Utils.RoundFloat(min + ((max - min) / _maxGroupCount * i), 3);
            }

            buckets[buckets.Length - 1] = max;
            for (int i = 1; i < buckets.Length - 1; i++)
            {
                // Inner buckets are half-open, and the last one is closed so that max falls inside
                // it.
                groups.Add(new SimpleCustomGroup($"[{Utils.RoundFloatToString(buckets[i - 1])} , {Utils.RoundFloatToString(buckets[i])})", i - 1));
            }

            groups.Add(new SimpleCustomGroup($"[{Utils.RoundFloatToString(buckets[buckets.Length - 2])} , {Utils.RoundFloatToString(buckets[buckets.Length - 1])}]", buckets.Length - 2));
            var emptyValues = new List<RowVM>();
            for (int i = 0; i < collection.Count; i++)
            {
                RowVM row = collection[i];
                if (_isRowValid != null && !_isRowValid(row))
                {
                    _groupIndices[row.LastSortIndex] = -1;
                    continue;
                }

                if (retriever.TryGetValue(row, out float value) && !float.IsNaN(value))
                {
                    int bucket = -1;
                    // Finds the first inner edge above the value. With the edges above, 4 is not
                    // below 2 or 4 but is below 6, so it lands in bucket 2, [4 , 6).
                    for (int j = 1; j < buckets.Length - 1; j++)
                    {
                        if (value < buckets[j])
                        {
                            bucket = j - 1;
                            break;
                        }
                    }

                    // Values not below any inner edge, including max, go to the last bucket. If
                    // all values are equal, every row lands there.
                    if (bucket == -1)
                    {
                        bucket = groups.Count - 1;
                    }

                    groups[bucket].AddRow(row);
                }
                else
                {
                    emptyValues.Add(row);
                }
            }

            // Numbers get no "(All Others)" group, and empty buckets stay in the list.
            return CreateGroups(groups, emptyValues, new List<RowVM>(0), _groupIndices);
        }

        public override int GetGroupIndex(RowVM row)
        {
            // Gives -1 for a row outside the array built by the last grouping, just as for rows
            // the predicate rejected.
            if (row.LastSortIndex < 0 || row.LastSortIndex >= _groupIndices.Length)
            {
                return -1;
            }
            return _groupIndices[row.LastSortIndex];
        }
    }
}
