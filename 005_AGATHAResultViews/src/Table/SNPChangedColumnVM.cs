/*
 * Boolean table column showing whether each row's call has been modified. The constructor resolves
 * every row's probeset index once, storing them in the same order as fullCollection. A retriever
 * then maps a row to its index and asks the current SNP reader whether that entry has changed. The
 * string form wraps the bool retriever with a string converter.
 */
using System;
using DataAccess.Services;
using DataAccess.Interfaces;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;

namespace AGATHA_ResultViews.Table
{
public class SNPChangedColumnVM : ColumnVM
    {
        private readonly int[] _indices;

        public SNPChangedColumnVM(IDialogService dialogService, IAnalysisResult analysisResult, RowVM[] fullCollection)
            : base("ChangedCall", "Call Modified", SupportedColumnValueType.Bool, dialogService, analysisResult)
        {
            // Indices are stored by position, so each row's RowIndex must be its position in this
            // same collection.
            int count = fullCollection.Length;
            _indices = new int[count];
            IRawDataReader ds = analysisResult.CurrentSNPDataReader;
            for (int i = 0; i < count; i++)
            {
                var snpInfo = ds.GetProbesetIndex(fullCollection[i].ID);
                _indices[i] = snpInfo.Index;
            }
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.Normal; }
        }

        public override IValueRetriever<bool> GetBoolValueRetriever()
        {
            // A new retriever is built per call and reads CurrentSNPDataReader at that moment, so
            // it uses whichever reader is current then.
            return new SNPChangedRetriever(_analysisResult.CurrentSNPDataReader, _indices);
        }

        public override IValueRetriever<string> GetStringValueRetriever()
        {
            return new ColumnValueRetrieverWithConverter<string, bool>(GetBoolValueRetriever(), new ColumnStringConverter());
        }

        /// <summary>
        /// A copy shares the probeset indices resolved for this column.
        /// </summary>
        public override ColumnVM Clone()
        {
            return new SNPChangedColumnVM(_dialogService, _analysisResult, _indices);
        }

        /// <summary>
        /// Takes already resolved indices so a copy skips the reader lookups.
        /// </summary>
        private SNPChangedColumnVM(IDialogService dialogService, IAnalysisResult analysisResult, int[] indices)
            : base("ChangedCall", "Call Modified", SupportedColumnValueType.Bool, dialogService, analysisResult)
        {
            _indices = indices;
        }

        #region SNPChangedRetriever

        private class SNPChangedRetriever : IValueRetriever<bool>
        {
            private readonly IRawDataReader _snpDataReader;
            private readonly int[] _indices;

            public SNPChangedRetriever(IRawDataReader snpDataReader, int[] indices)
            {
                _snpDataReader = snpDataReader;
                _indices = indices;
            }

            public bool TryGetValue(RowVM row, out bool value)
            {
                value = _snpDataReader.HasChanged(new BlobRowInfo(_indices[row.RowIndex], -1, -1));
                // Always reports a value, so RowConverter never falls back to its default for this
                // column.
                return true;
            }
        }
        #endregion
    }
}
