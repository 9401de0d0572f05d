namespace ZenviTro
{
    using DataAccess.Services;

    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Compares the arrays offered by JalbeLix with the array types of the library folder: marks
    /// the arrays that are installed, the files that are missing or changed, and sets a comment on
    /// each installed array that needs an update or a repair.
    /// </summary>
    public class ArrayTypeInteragator
    {
        private readonly IConfigurationService _configurationService;
        private readonly ILibraryService _libraryService;
        private readonly ILoggingService _loggingService;

        public ArrayTypeInteragator(IConfigurationService configurationService, ILibraryService libraryService, ILoggingService loggingService)
        {
            _configurationService = configurationService;
            _libraryService = libraryService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Raised after each array with the fraction of arrays checked (0 to 1).
        /// </summary>
        public event Action<double> ProgressUpdated;

        public JalbeLixArrayCollection Arrays { get; set; }

        /// <summary>
        /// When false only the installed arrays are checked; when true the files of the arrays not
        /// installed are checked too, so they can be offered for download.
        /// </summary>
        public bool ShowAllArrays { get; set; }

        public string ErrorMsg { get; private set; }

        /// <summary>
        /// Checks every array in Arrays against the library folder and hands vm back.
        /// </summary>
        public LibraryListVM CheckArrays(LibraryListVM vm)
        {
            ErrorMsg = null;
            if (Arrays == null)
            {
                ErrorMsg = "No array information was received from the JalbeLix Download Center.";
                return vm;
            }

            var localArrays = _libraryService.GetArrayTypes().ToList();
            var libraryPath = _configurationService.LibraryPath;
            for (int i = 0; i < Arrays.Count; i++)
            {
                var array = Arrays[i];
                var local = localArrays.FirstOrDefault(l => string.Equals(l.PackageName, array.PackageName, StringComparison.OrdinalIgnoreCase));
                array.IsLocal = local != null;
                array.IsCatelog = local == null;
                array.Comment = null;
                array.Update = false;
                array.UpdatableFiles.Clear();
                if (array.Files == null) array.Files = new JalbeLixFileCollection();

                if (array.IsLocal || ShowAllArrays)
                {
                    var newVersion = array.IsLocal && !string.Equals(local.Version, array.Version, StringComparison.OrdinalIgnoreCase);
                    foreach (var file in array.Files) file.RequiresUpdate = false;
                    if (newVersion || array.ForceCheck)
                    {
                        array.Files.SetAllToRequired();
                    }
                    var folder = array.IsLocal ? local.Path : libraryPath;
                    foreach (var file in array.Files)
                    {
                        if (!file.RequiresUpdate)
                        {
                            var path = Path.Combine(folder, file.FileName);
                            file.RequiresUpdate = !File.Exists(path)
                                || (!string.IsNullOrEmpty(file.FileChecksum) && !file.FileChecksum.Equals(JalbeLixClient.GetChecksum(path), StringComparison.OrdinalIgnoreCase));
                        }
                        if (file.RequiresUpdate) array.UpdatableFiles.Add(file.FileName);
                    }

                    if (newVersion)
                        array.Comment = "Version " + array.Version + " is available (installed: " + local.Version + ").";
                    else if (array.IsLocal && array.UpdatableFiles.Count > 0)
                        array.Comment = array.UpdatableFiles.Count + " library file(s) missing or changed.";
                    array.Update = !string.IsNullOrEmpty(array.Comment);
                }

                ProgressUpdated?.Invoke((i + 1) / (double)Arrays.Count);
            }

            _loggingService.Information("Library folder check: " + Arrays.Count(a => a.Update) + " of " + Arrays.Count + " array type(s) need updates.");
            return vm;
        }

        /// <summary>
        /// Converts custom export data of APT1 libraries to the APT2 tracking files.
        /// </summary>
        /// <remarks>
        /// Neither the APT1 custom export data nor the APT2 tracking file is described anywhere in
        /// the code, so there is nothing known to convert: the call only logs that it ran.
        /// </remarks>
        public static void Apt1ToApt2Conversion(IConfigurationService configurationService, ILoggingService loggingService)
        {
            loggingService.Information("APT1 to APT2 custom export conversion: no conversion is known.");
        }
    }
}
