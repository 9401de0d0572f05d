/*
 * Holds the file entries of one array; SetAllToRequired marks each entry as needing update.
 */
namespace ZenviTro
{
    using System;
    using System.Collections.ObjectModel;

    public class JalbeLixFileCollection : Collection<JalbeLixFile>
    {
        /// <summary>
        /// Sets RequiresUpdate on every entry and clears none; an empty collection is left
        /// unchanged.
        /// </summary>
        public void SetAllToRequired()
        {
            foreach (JalbeLixFile n in this)
            {
                n.RequiresUpdate = true;
            }
        }
    }

    /// <summary>
    /// Describes one downloadable file. It carries its sizes, checksums and location, plus a
    /// RequiresUpdate flag that callers set.
    /// </summary>
    public class JalbeLixFile
    {

        public string FileType { get; set; }
        public long ActualSize { get; set; }
        /// <summary>
        /// Kept separate from ActualSize, so a file's size before and after compression can both be
        /// recorded.
        /// </summary>
        public long CompressedSize { get; set; }
        public string CompressedType { get; set; }
        public string UrlPath { get; set; }
        public DateTime CreatedDate { get; set; }
        public string FileName { get; set; }
        public string FileChecksum { get; set; }
        public string ZipChecksum { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public bool RequiresUpdate { get; set; }

    }
}
