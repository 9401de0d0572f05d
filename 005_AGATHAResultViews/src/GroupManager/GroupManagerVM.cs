/*
 * Defines the group model that row grouping produces. A CustomGroup pairs a fixed name, an index
 * and a display name with a set of rows. A SimpleCustomGroup holds its rows directly, while a
 * BucketCustomGroup flattens the rows of child groups. GroupManagerVM holds the current group list
 * and raises a change notification whenever that list is replaced. Subclasses build the groups and
 * map each row to its group index.
 */
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;

namespace AGATHA_ResultViews.GroupManager
{
    public abstract class CustomGroup
    {
        public string GroupName { get; }
        /// <summary>
        /// Set internally so a grouping manager can renumber groups after sorting them.
        /// </summary>
        public int GroupIndex { get; internal set; }
        public string GroupDisplayName { get; set; }

        public abstract IEnumerable<RowVM> Rows { get; }

        protected CustomGroup(string groupName, int groupIndex)
        {
            GroupName = groupName;
            GroupIndex = groupIndex;
            // The display name starts as the raw name and may later be replaced for presentation,
            // while GroupName stays the lookup key.
            GroupDisplayName = groupName;
        }
    }

    public class SimpleCustomGroup : CustomGroup
    {
        private readonly List<RowVM> _rows;

        public SimpleCustomGroup(string groupName, int groupIndex) : base(groupName, groupIndex)
        {
            _rows = new List<RowVM>();
        }

        public override IEnumerable<RowVM> Rows => _rows.AsReadOnly();

        public void AddRow(RowVM row)
        {
            _rows.Add(row);
        }
        public void AddRows(IEnumerable<RowVM> rows)
        {
            _rows.AddRange(rows);
        }
    }

    public class BucketCustomGroup : CustomGroup
    {
        private readonly List<CustomGroup> _groups;

        public override IEnumerable<RowVM> Rows => GetRows();

        public BucketCustomGroup(string groupName, int groupIndex, IEnumerable<CustomGroup> children) : base(groupName,
            groupIndex)
        {
            _groups = new List<CustomGroup>(children);
        }

        private IEnumerable<RowVM> GetRows()
        {
            // Rows are gathered and copied on every read, so changes in the children appear on the
            // next read but not in a list already returned.
            return _groups.SelectMany(group => group.Rows).ToList().AsReadOnly();
        }
    }

    public abstract class GroupManagerVM : BaseVM
    {
        private List<CustomGroup> _groups;

        public List<CustomGroup> Groups
        {
            get => _groups;
            protected set
            {
                _groups = value;
                OnPropertyChanged(nameof(Groups));
            }
        }

        public CustomGroup GetGroup(RowVM row)
        {
            // Matches by row ID rather than by reference. SingleOrDefault throws if more than one
            // group contains a row with that ID and returns null if none does.
            return Groups.SingleOrDefault(g => g.Rows.Any(r => r.ID == row.ID));
        }

        public abstract int GetGroupIndex(RowVM row);
        public abstract void UpdateGroups(List<RowVM> collection);

        protected GroupManagerVM() { }
    }
}
