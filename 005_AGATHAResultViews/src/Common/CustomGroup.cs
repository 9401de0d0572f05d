/*
 * Groups table rows for custom grouping. The base class holds the group name and a display name
 * that starts out equal to it, plus an index that only this assembly can change. SimpleCustomGroup
 * owns a flat list of rows. BucketCustomGroup combines child groups and exposes all of their rows,
 * concatenated in child order.
 */
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common
{
    public abstract class CustomGroup
    {       
        public abstract IEnumerable<RowVM> Rows { get; }
        public string GroupName { get; }
        public int GroupIndex { get; internal set; }
        public string GroupDisplayName { get; set; }
        protected CustomGroup(string groupName, int groupIndex)
        {
            GroupName = groupName;
            GroupIndex = groupIndex;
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

        /// <summary>
        /// AsReadOnly wraps the live list, so callers cannot change it, yet rows added later still
        /// show through any wrapper obtained earlier.
        /// </summary>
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

        public BucketCustomGroup(string groupName, int groupIndex, IEnumerable<CustomGroup> children) : base(groupName, groupIndex)
        {
            // The children are copied into a new list, so later changes to the passed sequence do
            // not alter which groups belong to the bucket.
            _groups = new List<CustomGroup>(children);
        }

        private IEnumerable<RowVM> GetRows()
        {
            // Rows are gathered again on each access and then materialised, so every read reflects
            // the children's current rows. Nested buckets are flattened recursively through their
            // own Rows.
            return _groups.SelectMany(group => group.Rows).ToList().AsReadOnly();
        }        
    }    
}
