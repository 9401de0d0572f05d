using DataAccess.Services;

namespace AGATHA_ResultViews.Table.Column
{
    public class IDColumnVM : ColumnVM
    {
        /// <summary>
        /// The parameter order is name then key, which is the reverse of the base constructor's
        /// order.
        /// </summary>
        public IDColumnVM(string columnName, string columnKey, IDialogService dialogService, IAnalysisResult analysisResult)
            : base(columnKey, columnName, SupportedColumnValueType.String, dialogService, analysisResult)
        {
        }

        /// <summary>
        /// Gets the type of the column as ColumnType.ID, indicating that this column represents identifier values.
        /// </summary>
        public override ColumnType ColumnType => ColumnType.ID;

        /// <summary>
        /// Returns a string-based value retriever for this column.
        /// </summary>
        /// <returns>
        /// An <see cref="IValueRetriever{String}"/> that retrieves the column values as strings.
        /// </returns>
        public override IValueRetriever<string> GetStringValueRetriever() => new IDRetriever();

        /// <summary>
        /// Gets the default width for the column.
        /// </summary>
        /// <remarks>
        /// The value returned depends on the column key. For specific columns such as SampleID or probeset_id,
        /// a fixed width is returned. Otherwise, the base column's default width is used.
        /// </remarks>
        public override double DefaultWidth
        {
            get
            {
                switch (ColumnKey)
                {
                    // These keys get fixed widths that ignore the text measurement and the
                    // sort/filter allowance, so these columns never widen for a header indicator.
                    case ("SampleID"): return 170.0;
                    case ("probeset_id"): return 100.0;
                    default: return base.DefaultWidth;
                }
            }
        }

        /// <summary>
        /// Only the name, key and services are copied; the column's state starts fresh.
        /// </summary>
        public override ColumnVM Clone()
        {
            // A clone starts with default state: visibility, width, sort direction, filters and
            // IsAnnotation are not copied.
            return new IDColumnVM(ColumnName, ColumnKey, _dialogService, _analysisResult);
        }
    }
}
