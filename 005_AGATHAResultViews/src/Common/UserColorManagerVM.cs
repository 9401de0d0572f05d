/*
 * Colors rows by reading each group's name as a color string parsed by ColorConverter. Rows with
 * no group, or in the "N/A" group, get white. Names that fail to parse give transparent.
 */
using System;
using System.Windows.Media;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.Common {
    public class UserColorManagerVM : GroupColorManagerVM {
        #region Static

        private const string Unknown = "N/A";

        private static readonly Color UnknownColor = Colors.White;

        #endregion
        #region Constructor

        public UserColorManagerVM(GroupManagerVM groupManager) : base(groupManager, null) { }

        #endregion

        protected override Color GetColorByGroupIndex(int groupIndex) {
            if (groupIndex < 0)
            {
                return UnknownColor;
            }

            CustomGroup group = GroupManager.Groups[groupIndex];
            return GetColorByHexValue(group.GroupName);
        }

        protected override Color GetColorByHexValue(string hexColor) {
            try {
                // A null name throws here and is caught below, returning transparent.
                if (hexColor.Equals(Unknown)) {
                    return UnknownColor;
                }
                
                object convertedColor = ColorConverter.ConvertFromString(hexColor);

                // A failed conversion, whether null or thrown, gives a fully transparent color.
                return convertedColor != null ? (Color) convertedColor : Colors.Transparent;
            }catch {
                return Colors.Transparent;
            }
        }

        protected override void GetRgb(RowVM row, out byte r, out byte g, out byte b) {
            // With no group manager, every row gets white.
            if (GroupManager != null)
            {
                var groupIndex = GetGroupIndex(row);
                ColorManagerVM.ToRgb(GetColorByGroupIndex(groupIndex), out r, out g, out b);
            }
            else
            {
                ColorManagerVM.ToRgb(UnknownColor, out r, out g, out b);
            }
        }
    }
}
