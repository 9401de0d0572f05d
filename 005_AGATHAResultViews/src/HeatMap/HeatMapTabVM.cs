/*
 * Turns the rows of a results table into one heat map per chromosome. The constructor first builds
 * a segments reader from the table's sample IDs and their "computed_sex" values, then reads the
 * distinct chromosomes from that reader and creates one HeatMapVM per chromosome. Views bind to
 * Plates, ChromosomeList and CurrentChromosome, and can follow chromosome changes through
 * ChromosomeUpdated. The reader is shared by every plate and stays reachable through Reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.ColorManager;
using System.Windows;

using DataAccess.Services;
using DataAccess.Interfaces;
using AGATHA_ResultViews.Table.Row;
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using AGATHA_Library.Comparers;
using HDF5DotNet;
using AGATHA_Library;

namespace AGATHA_ResultViews.HeatMap
{
    public class HeatMapTabVM : GraphTabVM
    {
        /// <summary>
        /// Raised on every assignment to CurrentChromosome, including an assignment of the value it
        /// already holds.
        /// </summary>
        public event EventHandler ChromosomeUpdated;

        readonly ITableVM _table;
        readonly IDialogService _dialogService;
        readonly ILibraryService _libraryService;
        readonly IAnalysisResult _analysisResult;

        private List<HeatMapVM> _plates;
        public List<HeatMapVM> Plates
        {
            get => _plates;
            private set
            {
                _plates = value;
                OnPropertyChanged("Plates");
            }
        }

        private string _currentChromosome;
        public string CurrentChromosome
        {
            get => _currentChromosome;
            set
            {
                // There is no equality check, so every assignment raises both the property change
                // and ChromosomeUpdated.
                _currentChromosome = value;
                OnPropertyChanged("CurrentChromosome");

                // Fire any pending event handlers attached to this event.
                ChromosomeUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Title { get => "Heat Map Plot"; }

        private List<string> _chromosomeList;
        public List<string> ChromosomeList 
        {
            get => _chromosomeList;
            private set
            {
                _chromosomeList = value;
                OnPropertyChanged("ChromosomeList");
            }
        }

        public ICNDiscoverySegmentsTableReader Reader { get; set; }

        public HeatMapTabVM(ITableVM table, IDialogService dialogService, IAnalysisResult analysisResult, ILibraryService libraryService)
            : base(GraphHelper.GetDefaultGraphName(GraphType.HeatMap), table, null, null, null,
                  new ColorPickerVM(table, "None"), false)
        {
            _dialogService = dialogService;
            _libraryService = libraryService;
            _analysisResult = analysisResult;

            _table = table;
            // GetReader must run first, because LoadPlates returns without doing anything while
            // Reader is null.
            GetReader();
            LoadPlates();
        }

        private void GetReader()
        {
            var columnNameMapping = new List<Tuple<string, string>>();

            // Null when the table has no "computed_sex" column, and then every sample is paired
            // with a null gender.
            IValueRetriever<string> genderRetriever = _table.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals("computed_sex"))?.GetStringValueRetriever();

            foreach (var row in _table.Collection)
            {
                // Takes the first row in the collection whose ID matches the current row's ID.
                var actualRow = _table.Collection.First(s => s.ID == row.ID);

                // See if we can retrieve a string value.
                string genderValue = null;

                if (genderRetriever != null)
                {
                    genderRetriever.TryGetValue(actualRow, out genderValue);
                }

                // Adds one (sample ID, gender) pair per row, with the pairs in the collection's
                // order.
                columnNameMapping.Add(
                    new Tuple<string, string>(row.ID, genderValue));      
            }

            // Check for missing sample IDs
            if (columnNameMapping.Count != _table.Collection.Count)
                throw new InvalidOperationException("Samples appear to be missing from the CNV data file.");

            // The sample IDs are passed in the same order as the collection.
            var sampleIds = _table.Collection.Select(row => row.ID).ToList();

            // Pass the mapping list to the reader.
            var reader = Bootstrapper.Resolve<ICNDiscoverySegmentsTableReader>();
            // The reader gets the analysis result, the ordered IDs, the ID-to-gender pairs and the
            // library service.
            reader.Initialize(_analysisResult, sampleIds, columnNameMapping, _libraryService);

            Reader = reader;
        }

        private void LoadPlates()
        {
            // Reader is public and settable, so this guard keeps ChromosomeList and Plates unset
            // when no reader is present.
            if (Reader == null)
                return;

            var heatmaps = new List<HeatMapVM>();

            ChromosomeList = GetChromosomeList(Reader);
            // This assignment raises ChromosomeUpdated before Plates is assigned, so handlers run
            // before the new plates exist. An empty list sets the chromosome to null.
            CurrentChromosome = ChromosomeList.FirstOrDefault();

            // Each plate filters the shared reader's rows for its own chromosome, so N chromosomes
            // scan the rows N more times.
            foreach (var item in ChromosomeList)
            {
                var heatmap = new HeatMapVM(Reader, item);                    
                heatmaps.Add(heatmap);
            }

            // The list is assigned only after every plate is built, so the view gets a single
            // change notification.
            Plates = heatmaps;
        }

        private List<string> GetChromosomeList(ICNDiscoverySegmentsTableReader reader)
        {
            // Column 1 of each reader row is treated as the chromosome name. Duplicates are
            // removed, and the names are sorted with ChromosomePositionComparer instead of plain
            // string order.
            return reader.Rows                
                      .Select(x => (string)x.ColumnValues[1])
                      .Distinct()
                      .OrderBy(x => x, new ChromosomePositionComparer())
                      .ToList();
        }


        ////////////////////////////////////////////
        // GraphTabVM  implementations
        ////////////////////////////////////////////
        public override GraphType GraphType { get => GraphType.HeatMap; set { } }

        /// <summary>
        /// The view gets this tab model as its data source.
        /// </summary>
        protected override FrameworkElement CreateView()
        {
            return new HeatMapView(this);
        }
    }
}
