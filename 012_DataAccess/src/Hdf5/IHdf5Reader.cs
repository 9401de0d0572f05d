/*
 * Declares a disposable HDF5 reader. A caller opens a file by name, then queries its data groups,
 * subgroups, parameters and data sets. The data can be read as ADO.NET DataSet or DataTable
 * objects, or in SimpleTable form.
 */
using Zensaro.Data.Hdf5;

using System;
using System.Collections.Generic;
using System.Data;

namespace DataAccess.Hdf5
{
    public interface IHdf5Reader : IDisposable
    {
        string AnnotationFile { get; }

        string ArrayType { get; }

        Hdf5FileType FileType { get; }

        string JalbeLixVersion { get; }

        void Close();

        bool ContainParameter(string key, string groupName = "");

        bool ContainsDataGroup(string groupName);

        List<string> GetAllDataGroups();

        List<KeyValuePair<string, string>> GetAllParameters(string groupName = "");

        List<string> GetAllSubGroups(string parentGroup);

        int GetDataSetTableRowCount(string groupName, string dataSetName);

        string GetParameterValue(string key, string groupName = "");

        string GetUuid(string groupName = "");

        bool Open(string fileName);

        /// <summary>
        /// The file type is passed by ref, so the caller's value goes in and the reader can write a
        /// type back. Both Open overloads return a bool for success.
        /// </summary>
        bool Open(string fileName, ref Hdf5FileType fileType);

        DataSet ReadDataSet(string groupName, bool includeChildren = true);

        SimpleTableSet ReadDataSetToSimpleTableSet(string groupName, bool includeChildren = true);

        DataTable ReadDataTable(string groupName, string dataSetName);

        SimpleTable ReadDataTableToSimpleTable(string groupName, string dataSetName);

        DataTable ReadDataTableWithTypes(string groupName, string dataSetName);
    }
}
