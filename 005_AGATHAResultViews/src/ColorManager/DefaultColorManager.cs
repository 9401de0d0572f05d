using System;
using System.Collections.Generic;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.ColorManager
{
    /// <summary>
    /// Colours every row black; used while there is nothing to colour by.
    /// </summary>
    public class DefaultColorManager : ColorManagerVM
    {
        protected override void GetRgb(RowVM item, out byte r, out byte g, out byte b)
        {
            ToRgb(InvalidColor, out r, out g, out b);
        }

        public override void Update(List<RowVM> collection)
        {
        }

        public override string GetSettings()
        {
            return String.Empty;
        }

        public override void ApplySettings(string settings)
        {
        }
    }
}
