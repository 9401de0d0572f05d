/*
 * Colors table rows by the name of the group each row falls into. The row's group index comes from
 * the base GetGroupIndex, and GetColorByGroupIndex turns it into light green, light red or dim
 * gray. ColorManagerVM.ToRgb then splits that color into byte channels.
 */
using System.Windows.Media;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common {
    public class PassFailColorManagerVM : GroupColorManagerVM {
        #region Necessary Fields
        private static readonly Color _passColor = (Color)ColorConverter.ConvertFromString( "#FF99E999");
        private static readonly Color _failColor = (Color)ColorConverter.ConvertFromString( "#FFFFC4C4");
        private static readonly Color _unknownColor = Colors.DimGray;

        #endregion

        #region Constructor
        public PassFailColorManagerVM(GroupManagerVM groupManager) : base(groupManager, null) {
        }

        #endregion

        protected override Color GetColorByGroupIndex(int groupIndex) {
            // A negative index, such as -1 for a row outside every group, gets the neutral color.
            if (groupIndex < 0) {
                return _unknownColor;
            }

            // A non-negative index is used directly as a position in GroupManager.Groups.
            CustomGroup group = GroupManager.Groups[groupIndex];

            // The comparison is exact and case sensitive, so "pass" or "PASS" falls through to the
            // neutral color.
            if ((string)group.GroupName == "Pass") {
                return _passColor;
            }
            if ((string)group.GroupName == "Fail" ) {
                return _failColor;
            }

            return _unknownColor;
        }

        protected override void GetRgb(RowVM data, out byte R, out byte G, out byte B) {
            // With no group manager, every row gets the neutral color.
            if (GroupManager != null) {
                var groupIndex = GetGroupIndex(data);
                ColorManagerVM.ToRgb(GetColorByGroupIndex(groupIndex), out R, out G, out B);
            } else {
                ColorManagerVM.ToRgb(_unknownColor, out R, out G, out B);
            }
        }
    }
}
