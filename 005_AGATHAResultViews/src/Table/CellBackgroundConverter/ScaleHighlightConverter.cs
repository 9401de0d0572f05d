/*
 * Picks a cell background by comparing a row's value against an ordered list of upper bounds, each
 * paired with a brush darkened through GetDarkerBrush. Values that are hex color strings starting
 * with '#' instead get a brush of that color when valid and supported. Rows without a value get
 * DefaultBrush.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AGATHA_ResultViews.Table.Row;
using DataAccess;

namespace AGATHA_ResultViews.Table.CellBackgroundConverter
{
    public class ScaleHighlightConverter<T> : CellBackgroundConverter
    {
        private readonly IValueRetriever<T> _valueRetriever;
        private readonly IList<Tuple<T, Brush>> _valueBrushes;
        private Brush _defaultBrush = Brushes.Transparent;

        private ScaleHighlightConverter(IValueRetriever<T> valueRetriever)
        {
            _valueRetriever = valueRetriever;
            // The default brush comes from the base's GetDefaultBackground and is frozen through
            // the DefaultBrush setter when possible.
            DefaultBrush = GetDefaultBackground();
        }
 
        public ScaleHighlightConverter(IValueRetriever<T> valueRetriever, IList<Tuple<T, Color>> valueColors) : this(valueRetriever)
        {
            _valueBrushes = new List<Tuple<T, Brush>>(valueColors.Select(item => new Tuple<T, Brush>(item.Item1, GetDarkerBrush(item.Item2))));
        }

        public ScaleHighlightConverter(IValueRetriever<T> valueRetriever, IList<Tuple<T, Brush>> valueBrushes) : this(valueRetriever)
        {
            _valueBrushes = new List<Tuple<T, Brush>>(valueBrushes.Select(item => new Tuple<T, Brush>(item.Item1, GetDarkerBrush(item.Item2))));
        }

        public Brush DefaultBrush
        {
            get { return _defaultBrush; }
            set 
            { 
                _defaultBrush = value;
                if(_defaultBrush != null && _defaultBrush.CanFreeze)
                    _defaultBrush.Freeze();
            }
        }
		
        /// <summary>
        /// A negative index returns -1 without change. An index past the end appends rather than
        /// inserting at that position: with 3 entries, index 7 adds a fourth and returns 3.
        /// Otherwise the entry at the index is replaced.
        /// </summary>
        public int UpdateBrush(int index, T value, Color color)
        {
            if (index < 0)
                return -1;
            else if (index > _valueBrushes.Count - 1)
            {
                _valueBrushes.Add(new Tuple<T, Brush>(value, GetDarkerBrush(color)));
                return _valueBrushes.Count - 1;
            }
            else
            {
                _valueBrushes[index] = new Tuple<T, Brush>(value, GetDarkerBrush(color));
                return index;
            }
        }

        public int UpdateBrush(int index, T value, Brush brush)
        {
            if (index < 0)
                return -1;
            else if (index > _valueBrushes.Count - 1)
            {
                _valueBrushes.Add(new Tuple<T, Brush>(value, GetDarkerBrush(brush)));
                return _valueBrushes.Count - 1;
            }
            else
            {
                _valueBrushes[index] = new Tuple<T, Brush>(value, GetDarkerBrush(brush));
                return index;
            }
        }

        protected override Brush GetBrush(RowVM row)
		{
			T value;
			if (!_valueRetriever.TryGetValue(row, out value))
			{
				return DefaultBrush;
            }
            
            if(value!= null && value.ToString().StartsWith("#"))
            {
                if (!Utils.IsValidHexColor(value.ToString()) || !Utils.IsSupportedColor(value.ToString()))
                {
                    return DefaultBrush;
                }
                else
                {
                    return new SolidColorBrush(Utils.GetColorByHexValue(value.ToString()));
                }
            }

            var comparer = Comparer<T>.Default;
            
            // The first entry whose bound is greater than or equal to the value wins, so entries
            // must be in ascending order; e.g. bounds 10 and 20 give the second brush for 15 and
            // DefaultBrush for 25. For reference types, Comparer<T>.Default orders null before any
            // value, so null takes the first entry.
            for (int i = 0; i < _valueBrushes.Count; i++)
			{
				if (comparer.Compare(value, _valueBrushes[i].Item1) <= 0)
					return _valueBrushes[i].Item2;
			}

			return DefaultBrush;
		}
	}
}
