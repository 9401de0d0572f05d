using System.Collections.Generic;

namespace Zensaro.Data.Calvin
{
    /// <summary>
    /// A named group of data sets in a Calvin file.
    /// </summary>
    public class DataGroup
    {
        public DataGroup(string name, IEnumerable<DataSet> dataSets)
        {
            Name = name;
            DataSets = new List<DataSet>(dataSets);
        }

        public string Name { get; private set; }

        public IList<DataSet> DataSets { get; private set; }
    }

    /// <summary>
    /// The description of a table in a Calvin data group: its name, parameters and columns. The
    /// rows are read through CalvinProcessor.
    /// </summary>
    public class DataSet
    {
        public DataSet(string name, IEnumerable<IParameter> parameters, IEnumerable<IColumn> columns)
        {
            Name = name;
            Parameters = new List<IParameter>(parameters);
            Columns = new List<IColumn>(columns);
        }

        public string Name { get; private set; }

        public IList<IParameter> Parameters { get; private set; }

        public IList<IColumn> Columns { get; private set; }
    }
}
