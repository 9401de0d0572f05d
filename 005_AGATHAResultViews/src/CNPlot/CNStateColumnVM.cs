/*
 * A string column named CN_State whose values come from an injected retriever instead of the
 * table's own cells.
 */
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;

namespace AGATHA_ResultViews.CNPlot
{
    public class CNStateColumnVM : ColumnVM
    {
        private readonly IValueRetriever<string> _cnStateValueRetriever;

        public CNStateColumnVM(IValueRetriever<string> cnStateValueRetriever) : base("CN_State", "CN_State", SupportedColumnValueType.String, null, null)
        {
            _cnStateValueRetriever = cnStateValueRetriever;
        }

        public override ColumnType ColumnType => ColumnType.Normal;

        public override IValueRetriever<string> GetStringValueRetriever()
        {
            return _cnStateValueRetriever;
        }

        public override ColumnVM Clone()
        {
            // The clone shares the same retriever instance, so it reads the same underlying rows
            // as the original.
            return new CNStateColumnVM(_cnStateValueRetriever);
        }
    }
}
