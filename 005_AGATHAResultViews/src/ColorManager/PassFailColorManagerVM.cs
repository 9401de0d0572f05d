/*
 * Colors each row by whether its group is named "Pass" or "Fail". GetRgb asks the group manager
 * for the row's group index. GetColorByGroupIndex then reads that group's name, and ToRgb splits
 * the chosen color into bytes. A negative index, a missing manager or any other name gives dim
 * gray.
 */
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table.Row;
using System.Windows.Media;

namespace AGATHA_ResultViews.ColorManager
{
    public class PassFailColorManagerVM : GroupColorManagerVM
    {
        private static readonly Color _passColor = (Color)ColorConverter.ConvertFromString("#FF99E999");
        private static readonly Color _failColor = (Color)ColorConverter.ConvertFromString("#FFFFC4C4");
        private static readonly Color _unknownColor = Colors.DimGray;
        public PassFailColorManagerVM(GroupManagerVM groupManager) : base(groupManager: groupManager, supportedColors: null)
        {
        }

        /// <summary>
        /// Name matching is exact and case-sensitive, so a group named "pass" falls back to gray.
        /// </summary>
        protected override Color GetColorByGroupIndex(int groupIndex)
        {
            if (groupIndex < 0)
            {
                return _unknownColor;
            }
            var group = GroupManager.Groups[groupIndex];
            if (group.GroupName == "Pass")
            {
                return _passColor;
            }
            else if (group.GroupName == "Fail")
            {
                return _failColor;
            }
            return _unknownColor;
        }

        protected override void GetRgb(RowVM data, out byte R, out byte G, out byte B)
        {
            // Without a group manager there is no group to look up, so every row gets the gray
            // fallback.
            if (GroupManager != null)
            {
                int groupIndex = GetGroupIndex(data);
                ToRgb(GetColorByGroupIndex(groupIndex), out R, out G, out B);
            }
            else
            {
                ToRgb(_unknownColor, out R, out G, out B);
            }
        }
    }
}
