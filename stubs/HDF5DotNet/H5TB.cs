// Stand-in for HDF5DotNet's H5TB (the high-level table API), calling the HDF5 high-level C library.
namespace HDF5DotNet
{
    public class TableInfo
    {
        public long nFields;
        public long nRecords;
    }

    public static class H5TB
    {
        public static TableInfo getTableInfo(H5LocId locId, string tableName)
        {
            ulong fields;
            ulong records;
            H5Lib.Check(H5Native.H5TBget_table_info(locId.Id, tableName, out fields, out records), "H5TBget_table_info " + tableName);
            return new TableInfo { nFields = (long)fields, nRecords = (long)records };
        }
    }
}
