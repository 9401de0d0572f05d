#region

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using DataAccess.CommonEventArgs.EventHandlers;

#endregion

namespace DataAccess
{
    /// <summary>
    /// Manages named SNP lists kept in a database. It is disposable, so release it after use.
    /// ExportSnpList takes the file name before the list name.
    /// </summary>
    public interface ISNPListManager : IDisposable
    {
        void AddToSnpList(string snpListName, IEnumerable<string> values);

        /// <summary>
        /// Creates SNP list or updates an existing one
        /// </summary>
        /// <param name="snpListName"></param>
        /// <param name="values"></param>
        void CreateOrUpdateSnpList(string snpListName, HashSet<string> values);

        /// <summary>
        /// Exports SNP list to a file
        /// </summary>
        /// <param name="snpListName"></param>
        /// <param name="fileName"></param>
        /// <param name="procChanged"></param>
        void ExportSnpList(string fileName, string snpListName, ProgressChangedEventHandler procChanged = null);

        /// <summary>
        /// Returns set of all snplists (current and archived)
        /// </summary>
        /// <param name="snpolisherFiles"></param>
        /// <returns></returns>
        List<string> GetAllSNPListNames(ISet<string> snpolisherFiles);

        /// <summary>
        /// Get or create new snpNameList
        /// </summary>
        /// <param name="snpListName"></param>
        /// <returns></returns>
        SNPList GetOrCreateSnpList(string snpListName);

        /// <summary>
        /// Removes specific values from snplist
        /// </summary>
        /// <param name="snpListName"></param>
        /// <param name="values"></param>
        void RemoveFromSnpList(string snpListName, IEnumerable<string> values);

        /// <summary>
        /// Removes a value from SNP list
        /// </summary>
        /// <param name="snpListName"></param>
        void RemoveSnpListName(string snpListName);

        /// <summary>
        /// Serializes all changes to the database
        /// </summary>
        void SaveAllChanges();

        /// <summary>
        /// Checks if SNP list is in the global ConcurrentDictionary and return true/false.
        ///  Adds the list to ConcurrentDictionary if it is in the Database.
        ///  
        /// </summary>
        /// <param name="name">
        /// Check if the snp name is in the Database.
        /// </param>
        /// <returns>
        /// True or False whether snp list exists in the database or not.
        /// </returns>
        bool SnpListExists(string name);
    }
}
