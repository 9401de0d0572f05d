/*
 * Base for view models that turn a table row into a display color: GetColor asks the subclass for
 * RGB bytes through GetRgb and builds the color from them. Subclasses also regroup rows in Update
 * and save or restore their settings as a string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.ColorManager
{
    public abstract class ColorManagerVM : AGATHA_Resources.BaseVM
    {
        public static readonly Color InvalidColor = Colors.Black;

        public event EventHandler ColorPropertyChanged;
        protected virtual void OnColorPropertyChanged()
        {
            ColorPropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        public Color GetColor(RowVM item) {
            GetRgb(item, out byte r, out byte g, out byte b);
            // FromRgb gives a fully opaque color, and ToRgb copies only R, G and B, so any alpha
            // in a subclass color is lost.
            return Color.FromRgb(r, g, b);
        }

        public virtual Color GetBorderColor(RowVM item)
        {
            return Colors.Black;
        }

        protected static void ToRgb(Color color, out byte r, out byte g, out byte b)
        {
            r = color.R;
            g = color.G;
            b = color.B;
        }

        protected abstract void GetRgb(RowVM item, out byte r, out byte g, out byte b);
        public abstract void Update(List<RowVM> collection);
        public abstract string GetSettings();
        public abstract void ApplySettings(string settings);
    }
}
