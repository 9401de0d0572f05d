/*
 * Splits table rows into display groups for one column, either by case-insensitive text value or
 * by equal-width numeric ranges. It also records each row's group number in an array indexed by
 * the row's LastSortIndex. The constructor fixes the group limit and calls UpdateGroups, which
 * picks the text or numeric path from the column's value type and assigns Groups. Both paths end
 * in CreateGroups, which appends the extra groups and fills the index array. GetGroupIndex reads
 * that array, so its answers reflect only the latest UpdateGroups call, and rows rejected by the
 * validity predicate get -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_Library;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common {
    public class NormalGroupManagerVM : GroupManagerVM {


        private readonly ColumnVM _column;
        private readonly int _maxGroupCount;
        private int[] _groupIndices;
        private readonly Predicate<RowVM> _isRowValid;

        public NormalGroupManagerVM(ColumnVM column, List<RowVM> collection, Predicate<RowVM> isRowValid, int maxGroupCount = 11) {
            this._column = column;
            this._isRowValid = isRowValid;


            if(maxGroupCount < 1) {
                this._maxGroupCount = column.IsNumericColumn ? 5 : 50;
            } else {
                this._maxGroupCount = maxGroupCount;
            }

            // Numeric columns always end with a limit of 5, whatever was passed in, so numeric
            // ranges are always five wide bands.
            if(column.IsNumericColumn) {
                this._maxGroupCount = 5;
            }

            UpdateGroups(collection);
        }
        
        public override void UpdateGroups(List<RowVM> collection) {
            switch(_column.ValueType) {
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

        private List<CustomGroup> GroupByString(IReadOnlyCollection<RowVM> rows) {

            // The array is sized by row count but indexed by each row's LastSortIndex, so those
            // indices must lie in 0..Count-1.
            this._groupIndices = new int[rows.Count];

            if (_maxGroupCount <= 1) {
                return new List<CustomGroup>(0);
            }

            var groupDictionary = new Dictionary<string, SimpleCustomGroup>();
            var emptyValues = new List<RowVM>();

            var valueRetriever = _column.GetStringValueRetriever();

            foreach(var row in rows) {

                if (_isRowValid != null && !_isRowValid(row)) {
                    this._groupIndices[row.LastSortIndex] = -1;
                    continue;
                }

                // Keys are lower-cased so "Red" and "red" share one group, and the first spelling
                // seen becomes the group's name.
                if(valueRetriever.TryGetValue(row, out var value) && !string.IsNullOrEmpty(value)) {
                    var lower = value.ToLower();
                    if(groupDictionary.ContainsKey(lower)) {
                        groupDictionary[lower].AddRow(row);
                    } else {
                        var group = new SimpleCustomGroup(value, groupDictionary.Count);
                        group.AddRow(row);
                        groupDictionary[lower] = group;
                    }
                } else {
                    emptyValues.Add(row);
                }
            }

            // Largest groups come first, with ties broken by display name, so trimming below keeps
            // the most common values.
            var sortedGroupsForCount = groupDictionary.Values.OrderByDescending(group => group.Rows.Count()).ThenBy(group => group.GroupDisplayName);

            List<RowVM> others;
            // For example, with a limit of 11 and 15 distinct values, the top 10 are kept and the
            // rows of the other 5 merge into "(All Others)", which becomes the eleventh group.
            if(groupDictionary.Count > _maxGroupCount) {
                groupDictionary = CreateGroupsDictionary(sortedGroupsForCount.Take(_maxGroupCount - 1));
                others = sortedGroupsForCount.Skip(_maxGroupCount - 1).SelectMany(g => g.Rows).ToList();
            } else {
                groupDictionary = CreateGroupsDictionary(sortedGroupsForCount);
                others = new List<RowVM>(0);
            }

            // Kept groups are renumbered 0, 1, 2... in enumeration order, so indices stay
            // contiguous after trimming.
            var groupIndex = 0;
            foreach(var group in groupDictionary.Values) {
                group.GroupIndex = groupIndex++;
            }

            // Hex color values are relabelled with a color name only after ordering, so their
            // position still follows the raw text.
            foreach(var colorGroup in groupDictionary.Values.Where(group => group.GroupName.IsValidHexColor())) {
                colorGroup.GroupDisplayName = colorGroup.GroupName.GetColorByHexValue().GetColorName();
            }

            return CreateGroups(groupDictionary.Values, emptyValues, others, _groupIndices);
        }

        /// <summary>
        /// The rebuilt dictionary is keyed by GroupName, the first-seen spelling, rather than the
        /// lower-cased key.
        /// </summary>
        private static Dictionary<string, SimpleCustomGroup> CreateGroupsDictionary(IEnumerable<SimpleCustomGroup> groups) {
            return new Dictionary<string, SimpleCustomGroup>(groups.OrderBy(group => group.GroupDisplayName).ToDictionary(g => g.GroupName, g => g));
        }

        /// <summary>
        /// The real groups are ordered by GroupIndex, then "N/A" and "(All Others)" are appended
        /// with the next free indices. For example, 3 groups plus both extras give N/A index 3 and
        /// Others index 4.
        /// </summary>
        private static List<CustomGroup> CreateGroups(IEnumerable<CustomGroup> groups, IReadOnlyCollection<RowVM> emptyValues, IReadOnlyCollection<RowVM> others, IList<int> groupIndices) {
            var finalGroups = groups.OrderBy(g => g.GroupIndex).ToList();
            if(emptyValues != null && emptyValues.Count > 0) {
                var emptyGroup = new SimpleCustomGroup("N/A", finalGroups.Count);
                emptyGroup.AddRows(emptyValues);
                finalGroups.Add(emptyGroup);
            }
            if(others != null && others.Count > 0) {
                var otherGroup = new SimpleCustomGroup("(All Others)", finalGroups.Count);
                otherGroup.AddRows(others);
                finalGroups.Add(otherGroup);
            }

            // Every grouped row's slot is written here, while slots of rejected rows keep the -1
            // set earlier.
            foreach(var group in finalGroups) {
                foreach(var row in group.Rows) {
                    groupIndices[row.LastSortIndex] = group.GroupIndex;
                }
            }

            return finalGroups;
        }

        private List<CustomGroup> GroupByFloat(List<RowVM> collection) {

            this._groupIndices = new int[collection.Count];

            if(_maxGroupCount <= 1) {
                return new List<CustomGroup>(0);
            }

            var valueRetriever = _column.GetFloatValueRetriever();

            var sortedValues = new List<float>();
            // This pass does not consult the validity predicate, so the range bounds span every
            // row that has a value, including rows that are skipped later.
            for(var i = 0; i < collection.Count; i++) {
                var row = collection[i];
                if(valueRetriever.TryGetValue(row, out var value) && !float.IsNaN(value)) {
                    sortedValues.Add(value);
                }
            }

            if(sortedValues.Count < 1) {
                return new List<CustomGroup>(0);
            }

            sortedValues.Sort();

            var groups = new List<SimpleCustomGroup>(_maxGroupCount);
            var boundsArray = new float[_maxGroupCount + 1];

            var min = sortedValues[0];
            var max = sortedValues[sortedValues.Count - 1];

            boundsArray[0] = min;
            // For example, with min 0, max 10 and 5 groups, the bounds are 0, 2, 4, 6, 8, 10. The
            // interior bounds are rounded.
            for(var i = 1; i < boundsArray.Length - 1; i++) {
                boundsArray[i] = (min + ((max - min) / this._maxGroupCount * i)).RoundFloat();
            }
            boundsArray[boundsArray.Length - 1] = max;

            // Every range but the last is half-open, like [2 , 4). The last one, added next, is
            // closed so it includes max.
            for(var i = 1; i < boundsArray.Length - 1; i++) {
                groups.Add(new SimpleCustomGroup($"[{boundsArray[i-1].RoundFloatToString()} , {boundsArray[i].RoundFloatToString()})", i-1));
            }
            groups.Add(new SimpleCustomGroup($"[{boundsArray[boundsArray.Length - 2].RoundFloatToString()} , {boundsArray[boundsArray.Length-1].RoundFloatToString()}]", boundsArray.Length - 2));

            var others = new List<RowVM>();

            for (var i = 0; i < collection.Count; i++) {
                var row = collection[i];

                if (_isRowValid != null && !_isRowValid(row)) {
                    this._groupIndices[row.LastSortIndex] = -1;
                    continue;
                }

                if(valueRetriever.TryGetValue(row, out var value) && !float.IsNaN(value)) {
                    var index = -1;
                    // This finds the first interior bound above the value. For example, 5 fails 5
                    // < 2 and 5 < 4, then passes 5 < 6 at j = 3, giving index 2, which is [4 , 6).
                    for(var j = 1; j < boundsArray.Length - 1; j++) {
                        if(value < boundsArray[j]) {
                            index = j - 1;
                            break;
                        }
                    }

                    // Values at or above the last interior bound, including max, fall into the
                    // final closed range.
                    if(index == -1) {
                        index = groups.Count - 1;
                    }
                    groups[index].AddRow(row);
                } else {
                    others.Add(row);
                }
            }

            // Rows without a usable value are passed in the emptyValues position, so they appear
            // under "N/A", not "(All Others)".
            return CreateGroups(groups, others, new List<RowVM>(0), _groupIndices);
        }

        public override int GetGroupIndex(RowVM row) {
            // Rows outside the range of the last grouping report -1, like rejected rows.
            if(row.LastSortIndex < 0 || row.LastSortIndex >= _groupIndices.Length) {
                return -1;
            }
            return _groupIndices[row.LastSortIndex];
        }
    }
}
