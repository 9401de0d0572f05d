/*
 * Holds one array's descriptive fields, its file list and its update flags. UpdatableFiles is
 * created in the constructor, so it is never null on a constructed instance. Files stays null
 * until a caller assigns it.
 */
namespace ZenviTro
{
    using System.Collections.Generic;

    public class JalbeLixArray
    {
        /// <summary>
        /// Readonly fixes only the reference; callers still add and remove names in the list
        /// itself.
        /// </summary>
        public readonly List<string> UpdatableFiles;


        public JalbeLixArray()
        {
            this.UpdatableFiles = new List<string>();
            // ForceCheck starts false, as does Update, which the constructor does not set.
            this.ForceCheck = false;
        }

        public string DisplayName { get; set; }
        public string VersionDate { get; set; }
        public string ArrayName { get; set; }
        public string PackageName { get; set; }
        public string Version { get; set; }
        public JalbeLixFileCollection Files { get; set; }
        public bool Update { get; set; }
        public string Comment { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCatelog { get; set; }
        public bool ForceCheck { get; set; }
    }
}
