/*
 * Data for one segment shown in a segment track: the chromosome, its own location, a type string,
 * the table row and table it came from, a value, and a flag choosing the second colour.
 */
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.WholeGenomeView.Lib;

namespace AGATHA_ResultViews.WholeGenomeView
{
    public class WGVSegment
    {
        public string ChrShortname { get; }
        /// <summary>
        /// This is the only settable property, and the constructor leaves it at default, so the
        /// code building segments must assign it.
        /// </summary>
        public GenomicLocation WGVLocation { get; set; } // This location is in Whole Genome View coordinates
        public GenomicLocation Location { get; }
        public string SegmentType { get; }
        public RowVM SegmentRow { get; }
        public ITableVM Table { get; }
        public float Value { get; }
        public bool UseColor2 { get; }


        public WGVSegment(string chrShortname, GenomicLocation location, string segmentType, RowVM segmentRow, ITableVM table, float value, bool useColor2)
        {
            ChrShortname = chrShortname;
            Location = location;
            SegmentType = segmentType;
            SegmentRow = segmentRow;
            Table = table;
            Value = value;
            UseColor2 = useColor2;
        }
    }
}
