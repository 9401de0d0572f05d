/*
 * Reads result files through the base reader and loads their parameters into a DataSet, with one
 * DataTable for each dataset found under the "Dset_IO_HDF5_Gdh" group. Open accepts only files
 * that the base reader detects as APT2_RESULT; others are closed and reported as not opened.
 * Datasets named "_&keyvals" take the name of the group that holds them. Tables with "key" and
 * "val" columns are the source for parameter lookups and listings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using HDF5DotNet;

namespace Zensaro.Data.Hdf5
{
    public class Hdf5ResultFileReader: Hdf5Reader
    {
        #region Properties (1) 

        protected DataSet _parameters;

        #endregion Properties 

        #region Public methods (1) 

        /// <summary>
        /// Returns null when no parameters are loaded or no table has that name.
        /// </summary>
        public DataTable GetParameterTable(string groupName)
        {
            if ((_parameters != null) && _parameters.Tables.Contains(groupName))
            {
                return _parameters.Tables[groupName];
            }

            return null;
        }

        public DataSet GetParameterDataSet()
        {
            return _parameters;
        }

        #endregion Public methods 

        #region Protected methods (12) 

        protected void ReadHeaderParameterFromResultFile()
        {
            _parameters = new DataSet();
            GroupInfo resultFileGroup = HasGroup("Dset_IO_HDF5_Gdh");
            ReadResultFileParameters(resultFileGroup, ref _parameters);
        }

        /// <summary>
        /// A "_&amp;keyvals" dataset is named after its enclosing group; every other dataset keeps
        /// its own name.
        /// </summary>
        protected override string GenerateDataTableName(string location, string dsName)
        {
            if ("_&keyvals" == dsName)
            {
                return ExtractDsNameInResultFile(location);
            }
            else
            {
                return dsName;
            }
        }

        /// <summary>
        /// Integer fields named "type" holding 0 to 35 are replaced by the entry of AptDtype2string
        /// at that index. Other values, including ones that don't parse as a 16-bit integer, pass
        /// through unchanged.
        /// </summary>
        protected override object FormatFieldValue(object val, string fieldName, H5T.H5TClass fieldClass)
        {
            if(val == null)
            {
                return val;
            }
            if (fieldClass == H5T.H5TClass.INTEGER)
            {
                if (fieldName == "type")
                {
                    short values = 0;
                    if (Int16.TryParse(val.ToString(), out values))
                    {
                        if (values >= 0 && values <= 35)
                        {
                            return AptDtype2string[values];
                        }
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Removes "/_&amp;keyvals" and keeps the text after the last slash:
        /// "/Dset_IO_HDF5_Gdh/Motor/_&amp;keyvals" gives "Motor". With no slash, or a slash only as
        /// the last character, the stripped string is returned whole.
        /// </summary>
        protected string ExtractDsNameInResultFile(string dsName)
        {
            dsName = dsName.Replace("/_&keyvals", "");
            int seperator = dsName.LastIndexOf('/');
            if (seperator >= 0 && seperator < dsName.Length - 1)
            {
                return dsName.Substring(seperator + 1);
            }
            return dsName;
        }

        /// <summary>
        /// Walks the subtree depth first, adding one table per dataset and recursing into nested
        /// groups with the same DataSet. Table names must differ within the DataSet, since
        /// DataTableCollection.Add rejects a duplicate name.
        /// </summary>
        protected void ReadResultFileParameters(GroupInfo resultFileGroup, ref DataSet dataForResultFile)
        {
            foreach (GroupInfo gi in resultFileGroup.Children)
            {
                if (gi.TypeInString.ToLower() == "dataset")
                {
                    DataTable dt = null;

                    if ("_&keyvals" == gi.Name)
                    {
                        dt = ReadDataSet(gi.Location, ExtractDsNameInResultFile(gi.Location));
                    }
                    else
                        dt = ReadDataSet(gi.Location, gi.Name);

                    if(dt != null)
                        dataForResultFile.Tables.Add(dt);
                }
                else if (gi.TypeInString.ToLower() == "group")
                {
                    ReadResultFileParameters(gi, ref dataForResultFile);
                }
            }
        }

        protected override void InitializeData()
        {
            // header paramters
            ReadHeaderParameterFromResultFile();
        }

        public override void Close()
        {
            base.Close();

            if (_parameters != null)
            {
                _parameters.Clear();
                _parameters = null;
            }
        }

        /// <summary>
        /// The type check runs before InitializeData, so parameters are read only from accepted
        /// files.
        /// </summary>
        public override bool Open(string fileName)
        {
            bool result = base.Open(fileName);
            if (result)
            {
                if (_fileType != Hdf5FileType.APT2_RESULT)
                {
                    base.Close();
                    result = false;
                }
                else
                {
                    InitializeData();
                }
            }

            return result;
        }

        /// <summary>
        /// An unknown group name returns false without trying other tables. Without a group name,
        /// tables are searched in collection order, and the first matching row returns. Keys are
        /// compared as exact, case-sensitive strings.
        /// </summary>
        protected override bool RetrieveParameter(string key, ref object value,string groupName = "")
        {
            value = null;
            DataTable dt = null;
            // With a group, the last matching row wins.
            if(!string.IsNullOrEmpty(groupName))
            {
                dt = GetParameterTable(groupName);
                if(dt != null)
                {
                    //just check if the table contains a key/val pair and don't retieve all parameters.
                    if (dt.Columns.Contains("key") && dt.Columns.Contains("val"))
                    {
                        foreach(DataRow dr in dt.Rows)       
                        {
                            if (dr["key"].ToString() == key)
                            {
                                value = dr["val"];
                            }
                        }    
                    }
                    return value != null;
                }
            }
            else
            {
                //we don't know which group to check so we loop all groups
                foreach (DataTable table in _parameters.Tables)
                {
                    //just check if the table contains a key/val pair and don't retieve all parameters.
                    if (table.Columns.Contains("key") && table.Columns.Contains("val"))
                    {
                        foreach (DataRow dr in table.Rows)
                        {
                            if (dr["key"].ToString() == key)
                            {
                                value = dr["val"];
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new list on each call; an unknown group or no key/val tables give an empty
        /// list. A DBNull cell passes the null check but still becomes an empty string, because its
        /// ToString is empty.
        /// </summary>
        public override List<KeyValuePair<string, string>> GetAllParameters(string groupName = "")
        {
            List<KeyValuePair<string, string>> allParam = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(groupName))
            {
                // Tables without key and val columns are skipped.
                foreach (DataTable table in _parameters.Tables)
                {
                    if (table.Columns.Contains("key") && table.Columns.Contains("val"))
                    {
                        foreach (DataRow dr in table.Rows)
                        {
                            string key = dr["key"] != null ? dr["key"].ToString() : "";
                            string value = dr["val"] != null ? dr["val"].ToString() : "";
                            allParam.Add(new KeyValuePair<string, string>(key, value));
                        }
                    }
                }
            } 
            else
            {
                DataTable table = GetParameterTable(groupName);
                if(table != null && table.Columns.Contains("key") && table.Columns.Contains("val"))
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        string key = dr["key"] != null ? dr["key"].ToString() : "";
                        string value = dr["val"] != null ? dr["val"].ToString() : "";
                        allParam.Add(new KeyValuePair<string, string>(key, value));
                    }       
                }
            }
            return allParam;
        }

        #endregion Protected methods 
    }
}
