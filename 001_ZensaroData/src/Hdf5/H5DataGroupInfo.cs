/*
 * Plain data holders for a tree of named, located, typed nodes, and for simple in-memory tables
 * whose rows are object arrays sized to the column list.
 */
using System.Collections.Generic;

namespace Zensaro.Data.Hdf5
{
    public class H5DataGroupInfo
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string TypeInString { get; set; }
        public List<H5DataGroupInfo> Children { get; private set; }

        public H5DataGroupInfo()
        {
            this.Children = new List<H5DataGroupInfo>();
        }
    }

    public class GroupInfo
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string TypeInString { get; set; }
        /// <summary>
        /// Unlike H5DataGroupInfo, nothing here creates this list, so it stays null until assigned.
        /// </summary>
        public List<GroupInfo> Children { get; set; }
    }

    public class SimpleTableSet
    {
        public List<SimpleTable> Tables { get; set; }

        public SimpleTableSet()
        {
            this.Tables = new List<SimpleTable>();
        }
    }
    public class SimpleTable
    {
        public List<string> Columns { get; private set; }
        public List<object[]> Rows { get; private set; }
        public string TableName { get; private set; }

        public SimpleTable(string tableName)
        {
            this.Columns = new List<string>();
            this.Rows = new List<object[]>();
            this.TableName = tableName;
        }

        /// <summary>
        /// The length is the column count at call time, so add every column first; with 2 columns
        /// this returns object[2], and that row stays length 2 after a third column is added.
        /// </summary>
        public object[] NewRow()
        {
            return new object[this.Columns.Count];
        }

        public void AddColumn(string name)
        {
            this.Columns.Add(name);
        }
    }
}
