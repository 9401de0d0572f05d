/*
 * View model for one sample in the whole-genome view, exposing its row's index and ID alongside a
 * colour and a display position. ColorChanged and DisplayIndexChanged fire only when SetField
 * reports that the value changed.
 */
using AGATHA_Resources;
using AGATHA_ResultViews.Table.Row;
using System;
using System.Windows.Media;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSampleVM : BaseVM
    {
        private Color _sampleColor;
        public event EventHandler? ColorChanged;

        private int _displayIndex;
        public event EventHandler? DisplayIndexChanged;

        private RowVM SampleRow { get; }

        public int RowIndex => SampleRow.RowIndex;
        public string SampleName => SampleRow.ID;

        public Color SampleColor
        {
            get => _sampleColor;
            set
            {
                if (!SetField(ref _sampleColor, value)) return;
                ColorChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int DisplayIndex
        {
            get => _displayIndex;
            set
            {
                if (!SetField(ref _displayIndex, value)) return;
                DisplayIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The constructor writes the backing fields directly, so building a sample raises neither
        /// change event.
        /// </summary>
        public WGVSampleVM(RowVM sampleRow, Color sampleColor, int displayIndex)
        {
            SampleRow = sampleRow;
            _sampleColor = sampleColor;
            _displayIndex = displayIndex;
        }
    }
}
