/*
 * Colors each row with the color written in its group's name, so the group names act as the color
 * values. GetRgb finds the row's group index through the group manager, and GetColorByGroupIndex
 * takes that group's name. GetColorByHexValue parses the name into a color, and ToRgb splits it
 * into bytes.
 */
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table.Row;
using System;
using System.Windows.Media;

namespace AGATHA_ResultViews.ColorManager
{
    public class UserColorManagerVM : GroupColorManagerVM
    {
        private static readonly Color UnknownColor = Colors.White;
        private const string Unknown = "N/A";
        public UserColorManagerVM(GroupManagerVM groupManager) : base(groupManager: groupManager, supportedColors: null)
        {
        }

        protected override Color GetColorByGroupIndex(int groupIndex)
        {
            if (groupIndex < 0)
            {
                return UnknownColor;
            }
            var group = GroupManager.Groups[groupIndex];
            return GetColorByHexValue(group.GroupName);
        }

        /// <summary>
        /// The "N/A" name, which NormalGroupManagerVM gives the group of empty values, maps to
        /// white. A name the converter cannot parse throws and is caught, giving transparent
        /// instead of failing the render. A null name also throws on Equals inside the try, so it
        /// too gives transparent.
        /// </summary>
        protected override Color GetColorByHexValue(string hexColor)
        {
            try
            {
                if (hexColor.Equals(Unknown) == true)
                {
                    return UnknownColor;
                }
                var colorFromHex = ColorConverter.ConvertFromString(hexColor);
                return colorFromHex == null ? Colors.Transparent : (Color)colorFromHex;
            }
            catch
            {
                return Colors.Transparent;
            }
        }

        protected override void GetRgb(RowVM row, out byte r, out byte g, out byte b)
        {
            // Without a group manager every row gets white.
            if (GroupManager != null)
            {
                int groupIndex = GetGroupIndex(row);
                ToRgb(GetColorByGroupIndex(groupIndex), out r, out g, out b);
            }
            else
            {
                ToRgb(UnknownColor, out r, out g, out b);
            }
        }
    }
}
