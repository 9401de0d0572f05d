/*
 * Turns a list of ConcordanceInfo pairs into table rows. Initialize stores the infos and settings,
 * calls the base Initialize with "IndexID", and declares two int columns. It then appends one row
 * per info, with values in the order base sample, reference sample, called count, concordant count
 * and percent. The row enumerator is taken last, so it covers every row. ConcordanceIndex names
 * the position of the percent so other classes can read it from a row's values.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess;
using DataAccess.Interfaces;

namespace AGATHA_ResultViews.Concordance
{
    struct TupleStruct
    {
        public TupleStruct(int item1, int item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
        public int Item1;
        public int Item2;
    };
    public struct ConcordanceInfo
    {
        public ConcordanceInfo(string b, string r, int concordanceSnps, int calledSnps, float cv) : this()
        {
            this.BaseSample = b;
            this.RefSample = r;
            this.CalledSnps = calledSnps;
            this.ConcordantSnps = concordanceSnps;
            this.ConcordanceValue = cv;
        }

        public string BaseSample { get; }
        public string RefSample { get; }
        public int ConcordantSnps { get; }
        public int CalledSnps { get; }
        public float ConcordanceValue { get; }
        /// <summary>
        /// Scales the stored value by 100; for example, 0.975 gives 97.5.
        /// </summary>
        public float ConcordancePercent => this.ConcordanceValue * 100;
    }
    
    public class ConcordanceTableReader : CollectionTableReader, IConcordanceTableReader
    {
        private ConcordanceSettings _concordanceSettings;
        private IList<ConcordanceInfo> _infos;
        /// <summary>
        /// Position of ConcordancePercent in each row's values array; ConcordanceTableVM and
        /// ResultColumnVM read the float from this slot.
        /// </summary>
        public const int ConcordanceIndex = 4;

        public ConcordanceTableReader() : base()
        {
        }

        public void Initialize(IList<ConcordanceInfo> infos, ConcordanceSettings concordanceSettings)
        {
            this._infos = infos;
            this._concordanceSettings = concordanceSettings;
            base.Initialize("IndexID");

            // Only the two count columns are declared here, with 2 and 3 matching the slots of
            // CalledSnps and ConcordantSnps below; ConcordanceTableVM builds the name and percent
            // columns itself.
            this.Columns = new ITableColumn[]
            {
                new TableColumn<int>("#SNPs Called", 2),
                new TableColumn<int>("#Concordant SNPs", 3)
            };

            // Row keys are 1-based while row indexes stay 0-based, so the first info gets key "1"
            // and index 0.
            this._rows.AddRange(_infos.Select(info => new object[]
            {
                info.BaseSample,
                info.RefSample,
                info.CalledSnps,
                info.ConcordantSnps,
                info.ConcordancePercent
            }).Select((values, index) => new TableRow((index + 1).ToString("D"), values, index)));

            this._rowEnum = this._rows.GetEnumerator();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
