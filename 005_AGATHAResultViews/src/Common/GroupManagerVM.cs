using System.Collections.Generic;
using AGATHA_ResultViews.Table;
using AGATHA_Resources;
using System.Linq;

namespace AGATHA_ResultViews.Common
{

    /// <summary>
    /// VM used to control the nodes on the legend. If Groups are enable, the VM will create the
    /// nodes from each group. If the Groups are not enabled, it will default to using a shape manager.
    /// </summary>
    public abstract class GroupManagerVM : BaseVM
    {
        /// <summary>
        /// Gets the list of group that created from the given list of data objects
        /// </summary>
        public List<CustomGroup> Groups
        {
            get { return _groups; }
            // Replacing the list raises Groups so bindings re-read it. Editing the list in place
            // raises nothing.
            protected set
            {
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }
        List<CustomGroup> _groups;

        /// <summary>
        /// Gets the group that contains this data point
        /// </summary>
        /// <param name="row">A row to find the group of</param>
        /// <returns>The group containing the row, or null if no group contains it</returns>
        public CustomGroup GetGroup(RowVM row)
        {
            // Rows are matched by ID, not by reference. SingleOrDefault throws if an ID sits in
            // more than one group, and it throws when Groups is still null.
            return Groups.SingleOrDefault(g => g.Rows.Any(r => r.ID == row.ID));
        }

        /// <summary>
        /// Gets the index of the group this object is put in.
        /// </summary>
        public abstract int GetGroupIndex(RowVM row);

        /// <summary>
        /// Creates the group of objects
        /// </summary>
        /// <param name="collection">The list of data objects to split into groups.</param>
        public abstract void UpdateGroups(List<RowVM> collection);
    }
}
