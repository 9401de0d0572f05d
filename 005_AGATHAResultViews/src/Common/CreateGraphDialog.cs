/*
 * Builds the option panel shown before a graph is created. The constructor fills the X and Y
 * column lists for the given graph type and preselects columns from the last choices stored per
 * graph type in the configuration service. Validate checks the selection, and
 * SaveDialogConfiguration writes the choices back under the same keys, so the next dialog for that
 * graph type opens with them. The control binds to itself, so its properties are what the XAML
 * displays.
 */
using AGATHA_ResultViews.Annotations;
using AGATHA_ResultViews.Graph;
using DataAccess.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;

namespace AGATHA_ResultViews.Common
{
    /// <summary>
    /// Interaction logic for CreateGraphDialog.xaml
    /// </summary>
    public partial class CreateGraphDialog : UserControl, IValidateDialog, INotifyPropertyChanged
    {
        /// <summary>
        /// Decides which axes exist, their labels and which stored settings apply, since every
        /// setting is keyed by this value's name.
        /// </summary>
        private readonly GraphType _graphType;
        private readonly IConfigurationService _configurationService;

        private ColumnVM _columnX;
        private ColumnVM _columnY;
        
        public CreateGraphDialog(GraphType graphType, ITableVM table, IConfigurationService configurationService, IAnalysisResult analysisResult)
        {
            _graphType = graphType;
            _configurationService = configurationService;

            InitializeComponent();

            // The X and Y lists are built the same way. Pathway columns are always left out, and
            // non-numeric columns are also left out when the graph type needs a numeric axis. The
            // second OrderBy is stable, so it puts visible columns first and keeps index order
            // inside each group. For example, A (index 2, visible), B (index 1, hidden) and C
            // (index 3, visible) come out as A, C, B.
            if (HasColumnX)
            {
                if (GraphHelper.IsColumnXNumericOnly(_graphType))
                {
                    ColumnCollectionX = table.AllColumns.Where(c => c.ColumnType != ColumnType.Pathway && c.IsNumericColumn)
                                                        .OrderBy(c => c.ColumnOrderIndex).OrderBy(c => !c.IsVisible).ToList();
                }
                else
                {
                    ColumnCollectionX = table.AllColumns.Where(c => c.ColumnType != ColumnType.Pathway)
                                                        .OrderBy(c => c.ColumnOrderIndex).OrderBy(c => !c.IsVisible).ToList();
                }

                // The stored key is compared ignoring case. If that column is no longer in the
                // list, the lookup yields null and the fallbacks below take over.
                var lastX = _configurationService.GetCurrentProfileSetting("Viewer.LastPickedColumnX", _graphType.ToString());

                if (!string.IsNullOrEmpty(lastX))
                {
                    ColumnX = ColumnCollectionX.FirstOrDefault(c => c.ColumnKey.Equals(lastX, System.StringComparison.OrdinalIgnoreCase));
                }

                // Box plots fall back to a fixed column key before falling back to the first
                // column. ColumnX stays null only if the list is empty.
                if (ColumnX == null && _graphType == GraphType.BoxPlot)
                {
                    ColumnX = ColumnCollectionX.FirstOrDefault(c => c.ColumnKey.Equals("zensaro-plate-barcode"));
                }

                if(ColumnX == null)
                {
                    ColumnX = ColumnCollectionX.FirstOrDefault();
                }
            }

            if (HasColumnY)
            {
                if (GraphHelper.IsColumnYNumericOnly(_graphType))
                {
                    ColumnCollectionY = table.AllColumns.Where(c => c.ColumnType != ColumnType.Pathway && c.IsNumericColumn)
                                                        .OrderBy(c => c.ColumnOrderIndex).OrderBy(c => !c.IsVisible).ToList();
                }
                else
                {
                    ColumnCollectionY = table.AllColumns.Where(c => c.ColumnType != ColumnType.Pathway)
                                                        .OrderBy(c => c.ColumnOrderIndex).OrderBy(c => !c.IsVisible).ToList();
                }

                var lastY = _configurationService.GetCurrentProfileSetting("Viewer.LastPickedColumnY", _graphType.ToString());

                if (!string.IsNullOrEmpty(lastY))
                {
                    ColumnY = ColumnCollectionY.FirstOrDefault(c => c.ColumnKey.Equals(lastY, System.StringComparison.OrdinalIgnoreCase));
                }

                // ColumnY stays null only when ColumnCollectionY is empty.
                if(ColumnY == null)
                {
                    ColumnY = ColumnCollectionY.FirstOrDefault();
                }
            }
            
            // When both fallbacks land on the same column, Y moves to the first other column. If
            // Y's list holds nothing else, ColumnY becomes null and Validate reports it.
            if (HasColumnX && HasColumnY && ColumnX != null && ColumnY != null && ColumnX == ColumnY)
            {
                ColumnY = ColumnCollectionY.FirstOrDefault(c => c != ColumnX);
            }

            if (graphType == GraphType.PlateView)
            {
                //teraz sobie test z tabeli czy jest taka kolumna a jak jest to odpowiedni checkbox na ta kolumne w ustawieniach
                PlateNameExists = table.AllColumns.Any(c => c.ColumnName.Equals("Plate Name", System.StringComparison.InvariantCultureIgnoreCase));

                // The checkbox state is restored only if the table has a "Plate Name" column and
                // the stored text parses as a bool. Otherwise UsePlateName keeps its default of
                // false.
                if(PlateNameExists && bool.TryParse(_configurationService.GetCurrentProfileSetting("Viever.LastUsePlateNameCheckboxState", _graphType.ToString()), out bool res))
                {
                    UsePlateName = res;
                }
            }

            // Set last because ColumnCollectionX, ColumnCollectionY and UsePlateName raise no
            // change notification. The bindings therefore have to read them after they are filled.
            this.DataContext = this;
        }

        public bool HasColumnX => GraphHelper.HasColumnX(_graphType);

        public bool HasColumnY => GraphHelper.HasColumnY(_graphType);

        public string ColumnXLabel => GraphHelper.GetColumnXLabel(_graphType);

        public string ColumnYLabel => GraphHelper.GetColumnYLabel(_graphType);

        public bool PlateNameExists { get; }
        public bool UsePlateName { get; set; }

        public List<ColumnVM> ColumnCollectionX { get; private set; }
        public List<ColumnVM> ColumnCollectionY { get; private set; }

        public ColumnVM ColumnX
        {
            get => _columnX;
            set
            {
                _columnX = value;
                OnPropertyChanged(nameof(ColumnX));
            }
        }

        public ColumnVM ColumnY
        {
            get => _columnY;
            set
            {
                _columnY = value;
                OnPropertyChanged(nameof(ColumnY));
            }
        }

        public bool Validate(out string error)
        {
            // Checks run in order and only the first failure is reported: a missing X column, then
            // a missing Y column, then the same column on both axes.
            if (HasColumnX && ColumnX == null)
            {
                error = $"Please select the {ColumnXLabel} column";
            }
            else if (HasColumnY && ColumnY == null)
            {
                error = $"Please select the {ColumnYLabel} column";
            }
            else if (HasColumnX && HasColumnY && ColumnX == ColumnY)
            {
                error = "Please select two different columns";
            }
            else
            {
                error = null;
            }

            return error == null;
        }

        public void SaveDialogConfiguration()
        {
            // Uses the same keys and graph-type scope that the constructor reads. A null column is
            // not written, so an earlier stored choice stays in place.
            if (HasColumnX && ColumnX != null)
            {
                _configurationService.SetCurrentProfileSetting("Viewer.LastPickedColumnX", ColumnX.ColumnKey, _graphType.ToString());
            }

            if (HasColumnY && ColumnY != null)
            {
                _configurationService.SetCurrentProfileSetting("Viewer.LastPickedColumnY", ColumnY.ColumnKey, _graphType.ToString());
            }

            // The checkbox state is stored only when the checkbox applied, matching the condition
            // under which the constructor restores it.
            if (PlateNameExists)
            {
                _configurationService.SetCurrentProfileSetting("Viever.LastUsePlateNameCheckboxState", UsePlateName.ToString(),_graphType.ToString());
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises one PropertyChanged event per name passed. It does nothing when no handler is
        /// subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                foreach (var propertyName in propertyNames)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
