/*
 * Colors rows and groups from a palette, which defaults to the shared supported colors, by taking
 * the group index modulo the palette length. A group whose name is a valid hex color uses that
 * color instead. Row colors come from the group manager's index for the row, and negative indexes
 * map to InvalidColor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table;

namespace AGATHA_ResultViews.ColorManager
{
    public class GroupColorManagerVM : ColorManagerVM
    {
        private readonly Color[] _supportedColors;

        public GroupColorManagerVM(GroupManagerVM groupManager, 
            Color[] supportedColors = null)
        {
            _supportedColors = supportedColors ?? DataAccess.Utils.SupportedColors;
            GroupManager = groupManager;
        }

        public GroupManagerVM GroupManager { get; }
        public virtual Color GetColor(CustomGroup group)
        {
            // Only this group overload uses a hex group name; row coloring in GetRgb always goes
            // by index.
            if (!IsValidHexColor(group.GroupName)) {
                return GetColorByGroupIndex(group.GroupIndex);
            }

            return GetColorByHexValue(group.GroupName);
        }

        private static bool IsValidHexColor(string color) {
            return DataAccess.Utils.IsValidHexColor(color);
        }

        protected virtual Color GetColorByHexValue(string hexColor) {
            return (Color)ColorConverter.ConvertFromString(hexColor);
        }

        protected virtual Color GetColorByGroupIndex(int groupIndex)
        {
            // A negative index, such as -1 when there is no group manager, gives InvalidColor;
            // with a palette of 10 colors, index 23 maps to 23 % 10 = 3.
            return groupIndex >= 0 ? GetColorByIndex(GetColorIndex(groupIndex)) : InvalidColor;
        }

        private Color GetColorByIndex(int colorIndex)
        {
            return GetColorPalette()[colorIndex];
        }

        private Color[] GetColorPalette()
        {
            return _supportedColors;
        }

        private int GetColorIndex(int groupIndex)
        {
            return groupIndex % GetColorPalette().Length;
        }

        protected override void GetRgb(RowVM data, out byte r, out byte g, out byte b) {
            // Without a group manager, every row gets the first palette color.
            ToRgb(GroupManager != null 
                ? GetColorByGroupIndex(GetGroupIndex(data)) 
                : GetColorPalette()[0],
                out r, out g, out b);
        }

        protected int GetGroupIndex(RowVM item) {
            return GroupManager?.GetGroupIndex(item) ?? -1;
        }

        public override void Update(List<RowVM> collection) {
            GroupManager.UpdateGroups(collection);
        }

        public override string GetSettings()
        {
            // Nothing is stored, so the settings string is empty and ApplySettings ignores its
            // input.
            return String.Empty;
        }

        public override void ApplySettings(string settings)
        {
        }
    }
}
