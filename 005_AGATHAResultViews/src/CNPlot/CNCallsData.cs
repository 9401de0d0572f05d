namespace AGATHA_ResultViews.CNPlot
{
    /// <summary>
    /// One sample's call in one CN region: the CN state, the value plotted on the y axis (the
    /// median log2 ratio), the plate barcode it is placed under and the sample ID. Tag holds the
    /// sample table row, and the ReferenceNormal members the sample's flag in the reference normal
    /// table, when there is one.
    /// </summary>
    public class CNCallsData
    {
        public CNCallsData(string state, float ratio, string barcode, string sampleId)
        {
            State = state;
            Ratio = ratio;
            Barcode = barcode;
            SampleId = sampleId;
        }

        public string State { get; }

        public float Ratio { get; }

        public string Barcode { get; }

        public string SampleId { get; }

        public object Tag { get; set; }

        public bool ReferenceNormal { get; set; }

        public bool ReferenceNormalOriginal { get; set; }

        /// <summary>
        /// Index of the sample's row in the reference normal table; null when it has none.
        /// </summary>
        public int? ReferenceNormalRowIndex { get; set; }
    }
}
