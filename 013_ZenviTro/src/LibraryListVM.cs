namespace ZenviTro
{
    using AGATHA_Resources;
    using DataAccess.Services;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// View model of the "JalbeLix Update" list: reads the arrays offered by JalbeLix, shows one
    /// row per array and downloads the files of the checked rows into the library folder.
    /// </summary>
    public class LibraryListVM : DisposableVM
    {
        private readonly IConfigurationService _configurationService;
        private readonly IDialogService _dialogService;
        private readonly ILoggingService _loggingService;
        private readonly ILibraryService _libraryService;
        private JalbeLixClient _client;

        public LibraryListVM(IConfigurationService configurationService, IDialogService dialogService, ILoggingService loggingService, ILibraryService libraryService)
        {
            _configurationService = configurationService;
            _dialogService = dialogService;
            _loggingService = loggingService;
            _libraryService = libraryService;
            Arrays = new ObservableCollection<JalbeLixList>();
        }

        /// <summary>
        /// The arrays read from JalbeLix, or handed to Update.
        /// </summary>
        public JalbeLixArrayCollection ArrayTypes { get; private set; }

        /// <summary>
        /// The rows of the list view.
        /// </summary>
        public ObservableCollection<JalbeLixList> Arrays { get; private set; }

        /// <summary>
        /// Reads the array list from JalbeLix; runs in the background.
        /// </summary>
        public void Initialize()
        {
            if (_client == null) _client = new JalbeLixClient(_configurationService);
            ArrayTypes = _client.GetArrays();
        }

        /// <summary>
        /// Rebuilds the rows, from the given arrays or, when null, from those already read.
        /// </summary>
        public void Update(JalbeLixArrayCollection arrays)
        {
            if (arrays != null) ArrayTypes = arrays;

            Arrays.Clear();
            if (ArrayTypes == null) return;
            foreach (var array in ArrayTypes)
            {
                Arrays.Add(new JalbeLixList
                {
                    ArrayData = array,
                    Name = array.DisplayName,
                    ArrayName = array.ArrayName,
                    PackageName = array.PackageName,
                    Comments = array.Comment,
                    UpdatableFiles = string.Join(", ", array.UpdatableFiles),
                    IsLocal = array.IsLocal,
                    IsCatelog = array.IsCatelog,
                    Update = array.Update
                });
            }
        }

        public bool AnyCheckedForUpdate()
        {
            return Arrays.Any(a => a.Update || a.IsForceDownload);
        }

        /// <summary>
        /// Downloads the files of the checked rows: the files found missing or changed, every file
        /// of an array not yet installed, or every file when a download is forced. Installed
        /// arrays are updated in their own folder, new ones land in the library folder. Runs in
        /// the background; stops between files when the user cancels.
        /// </summary>
        public void DoDownload()
        {
            if (_client == null) _client = new JalbeLixClient(_configurationService);

            var downloads = new List<Tuple<JalbeLixFile, string>>();
            foreach (var row in Arrays.Where(a => a.Update || a.IsForceDownload))
            {
                var array = row.ArrayData;
                if (array.Files == null) continue;
                if (row.IsForceDownload || !array.IsLocal || !array.Files.Any(f => f.RequiresUpdate))
                {
                    array.Files.SetAllToRequired();
                }

                var folder = array.IsLocal ? _libraryService.GetPathByPackage(array.PackageName) : null;
                if (string.IsNullOrEmpty(folder)) folder = _configurationService.LibraryPath;
                downloads.AddRange(array.Files.Where(f => f.RequiresUpdate).Select(f => Tuple.Create(f, folder)));
            }

            var failed = new List<string>();
            for (int i = 0; i < downloads.Count; i++)
            {
                if (_dialogService.IsCancelling)
                {
                    _loggingService.Information("JalbeLix download cancelled by the user.");
                    break;
                }

                var file = downloads[i].Item1;
                _dialogService.Message = "Downloading " + file.FileName + " (" + (i + 1) + " of " + downloads.Count + ")...";
                try
                {
                    _client.DownloadFile(file, downloads[i].Item2);
                    file.RequiresUpdate = false;
                    _loggingService.Information("Downloaded " + file.FileName + " from JalbeLix.");
                }
                catch (Exception ex)
                {
                    _loggingService.Error(ex);
                    failed.Add(file.FileName + ": " + ex.Message);
                }
                _dialogService.Progress = (i + 1) / (double)downloads.Count;
            }

            if (failed.Count > 0)
            {
                _dialogService.ShowMessage("The following library files could not be downloaded:\n\n" + string.Join("\n", failed), "JalbeLix Update");
            }
        }

        protected override void OnDispose()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
            base.OnDispose();
        }
    }
}
