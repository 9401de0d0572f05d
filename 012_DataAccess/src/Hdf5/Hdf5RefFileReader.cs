using System.Collections.Generic;
using System.Data;
using Zensaro.Data.Hdf5;

namespace DataAccess.Hdf5
{
    /// <summary>
    /// Reads the HDF5 files of a batch's copy-number data and reference: any HDF5 file opens (the
    /// reference normals file has no file type of its own), its tables are read with
    /// ReadDataTableToSimpleTable, and the parameters of a group are the key/val rows of its
    /// tables (the "_&amp;keyvals" tables of a result file) or, in a table without those columns,
    /// its "key=value" text cells.
    /// </summary>
    public class Hdf5RefFileReader : Hdf5Reader
    {
        /// <summary>
        /// The parameters held in the named dataset, or in the datasets of the named group, in file
        /// order. A missing group gives an empty list.
        /// </summary>
        public override List<KeyValuePair<string, string>> GetAllParameters(string groupName = "")
        {
            var parameters = new List<KeyValuePair<string, string>>();
            GroupInfo group = HasGroup(groupName);
            if (group == null)
                return parameters;

            if (group.Children == null)
            {
                AddParameters(ReadDataSet(group.Location, group.Name), parameters);
            }
            else
            {
                foreach (GroupInfo child in group.Children)
                {
                    if (child.Children == null)
                        AddParameters(ReadDataSet(child.Location, child.Name), parameters);
                }
            }
            return parameters;
        }

        protected override bool RetrieveParameter(string key, ref object value, string groupName = "")
        {
            value = null;
            foreach (KeyValuePair<string, string> p in GetAllParameters(groupName))
            {
                if (p.Key == key)
                {
                    value = p.Value;
                    return true;
                }
            }
            return false;
        }

        private static void AddParameters(DataTable table, List<KeyValuePair<string, string>> parameters)
        {
            if (table == null)
                return;
            if (table.Columns.Contains("key") && table.Columns.Contains("val"))
            {
                foreach (DataRow row in table.Rows)
                    parameters.Add(new KeyValuePair<string, string>(row["key"]?.ToString() ?? string.Empty, row["val"]?.ToString() ?? string.Empty));
                return;
            }
            // Each text cell of the form "key=value" (leading and trailing '#' and '%' removed)
            // gives one parameter.
            foreach (DataRow row in table.Rows)
            {
                foreach (object cell in row.ItemArray)
                {
                    string text = cell as string;
                    if (text == null)
                        continue;
                    string[] p = text.Trim('#', '%').Split('=');
                    if (p.Length == 2)
                        parameters.Add(new KeyValuePair<string, string>(p[0], p[1]));
                }
            }
        }
    }
}
