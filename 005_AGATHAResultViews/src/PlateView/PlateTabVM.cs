/*
 * Turns table rows into plate view models by grouping them on the plate barcode column and keeping
 * only the plates that hold at least one readable well. The metric shown in each well follows the
 * color picker's column. UpdateColumn caches a string retriever for that column, and GetValue uses
 * it on behalf of the plates. When the table selection changes, 384-well quadrant plates are
 * marked selected and a scroll request goes out for the first plate with a selected well. The
 * expanded state of 384-well plates is saved into graph settings by barcode and restored from
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Graph;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;
using DataAccess.Services;

namespace AGATHA_ResultViews.PlateView
{
    /// <summary>
    /// The view model for a PlateView.
    /// </summary>
    public class PlateTabVM : GraphTabVM, IPlateTabVM
    {
        private IValueRetriever<string> _valueRetriever;
        private IDialogService _dialogService;
        private readonly bool _usePlateName;
        private List<PlateVM> _plates;

        public event EventHandler<DatabindableEventArgs> ScrollToPlateEvent;

        /// <summary>
        /// The column for the Well values.
        /// </summary>
        public ColumnVM WellColumn { get; }

        /// <summary>
        /// The column for the Plate Barcode values.
        /// </summary>
        public ColumnVM PlateBarcodeColumn { get; }

        /// <summary>
        /// Gets a list of plates.
        /// </summary>
        public List<PlateVM> Plates
        {
            get => _plates;
            private set
            {
                _plates = value;
                OnPropertyChanged(nameof(Plates));
            }
        }

        /// <summary>
        /// For example, a column named "Intensity" gives "Intensity by Plate", and no column gives
        /// " by Plate".
        /// </summary>
        public string Title => (ColumnX?.ColumnName ?? string.Empty) + " by Plate";


        public PlateTabVM(ITableVM table, ColumnVM metricColumn, ColumnVM wellColumn, ColumnVM plateBarcodeColumn,
            IDialogService dialogService, bool isDefault, bool usePlateName) :
            base(GraphHelper.GetDefaultGraphName(GraphType.PlateView), table, metricColumn, null, null,
                new ColorPickerVM(table, "None"), isDefault)
        {
            _dialogService = dialogService;
            _usePlateName = usePlateName;
            WellColumn = wellColumn;
            PlateBarcodeColumn = plateBarcodeColumn;

            // The color column is assigned before the handler is attached, so UpdateColumn is
            // called explicitly below to pick up this first value.
            ColorPicker.ColorColumn = metricColumn;
            ColorPicker.PropertyChanged += ColorPicker_PropertyChanged;

            UpdateColumn();

            // Runs after UpdateColumn so the plates are built while the value retriever is already
            // in place.
            LoadPlates();
        }

        public void Reload(ColumnVM metricColumn)
        {
            // If the picker raises PropertyChanged for ColorColumn, the handler refreshes the
            // column and retriever, and then the plates are rebuilt.
            ColorPicker.ColorColumn = metricColumn;
            LoadPlates();
        }

        private void ColorPicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e?.PropertyName == nameof(ColorPicker.ColorColumn))
                UpdateColumn();
        }

        protected override void OnColumnUpdatedOrRemoved()
        {
            UpdateColumn();
            base.OnColumnUpdatedOrRemoved();
        }

        private void UpdateColumn()
        {
            // ColumnX mirrors the picker's column. The retriever is cached here so GetValue does
            // not create one for each well.
            ColumnX = ColorPicker?.ColorColumn;
            //Get the value retriever for the changed column
            _valueRetriever = ColumnX?.GetStringValueRetriever();
            OnPropertyChanged(nameof(Title));
            RefreshFlag++;
        }

        public string GetValue(RowVM row)
        {
            string result;
            // Returns null when there is no row, no column is chosen, or the row has no value for
            // the column.
            return row == null ||
                   _valueRetriever == null ||
                   !_valueRetriever.TryGetValue(row, out result)
                ? null
                : result;
        }

        protected override void OnTableSelectionChanged()
        {
            // Returning here when there is no table also keeps the code away from Plates before
            // any load.
            if (Table == null)
                return;
            RefreshFlag++;

            // Mark the child plates of the 384-well plates as selected if any of their wells are selected.
            foreach (var plate384 in Plates.Where(plate => plate.Format == PlateFormat.Plate384))
            {
                foreach (var childPlate in plate384.ChildPlates)
                {
                    childPlate.IsSelected = childPlate.ValidWells.Any(well => well.Row.IsSelected);
                }
            }

            // Now scroll to the first plate that has a selected well.
            if (ScrollToPlateEvent != null)
            {
                // Plates are scanned in list order, and the first selected well found decides the
                // plate, so at most one scroll event is raised for each selection change.
                foreach (var plate in Plates)
                {
                    foreach (WellVM well in plate.ValidWells.Where(well => well.Row.IsSelected))
                    {
                        // Invoke blocks until the delegate runs. Background priority lets pending
                        // work at higher priority go first.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                ScrollToPlateEvent?.Invoke(this, new DatabindableEventArgs(plate));
                            }));
                        // Stops after the first hit, so later plates with selected wells are
                        // ignored.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads when <see cref="ITableVM.Collection"/> if changed.
        /// </summary>
        protected override void OnTableCollectionChanged()
        {
            LoadPlates();
            base.OnTableCollectionChanged();
        }

        /// <summary>
        /// Loads the plate data.
        /// </summary>
        private void LoadPlates()
        {
            // Without a table the current Plates list is left as it is.
            if (Table == null)
            {
                return;
            }

            var plates = new List<PlateVM>();

            // If either column is missing, Plates becomes an empty list.
            if (PlateBarcodeColumn != null && WellColumn != null)
            {
                // Group the rows by Plate Barcode
                var groupManager = new NormalGroupManagerVM(PlateBarcodeColumn, Table.Collection.ToList(), null, int.MaxValue);
                var wellRetriever = WellColumn.GetStringValueRetriever();
                IValueRetriever<string> plateNameRetriever = null;
                if (_usePlateName)
                {
                    // Get a retriever for the Plate Name column, that way the plates can be named from existing data.
                    var plateNameColumn =
                        Table.AllColumns.FirstOrDefault(c => c.ColumnName.Equals("Plate Name", StringComparison.InvariantCultureIgnoreCase));
                    plateNameRetriever = plateNameColumn?.GetStringValueRetriever();
                }

                // Go through each group to get the Well values
                foreach (CustomGroup group in groupManager.Groups)
                {
                    string plateName = null;
                    if (plateNameRetriever != null)
                    {
                        // Only the group's first row supplies the name.
                        plateNameRetriever.TryGetValue(group.Rows.FirstOrDefault(), out plateName);
                    }
                    // For example, the name "Assay 1" replaces the barcode group name, while a
                    // blank or missing name keeps the group name.
                    var barcode = string.IsNullOrWhiteSpace(plateName) ? group.GroupName : plateName;
                    var plate = new PlateVM(this, barcode, group.Rows, wellRetriever);
                    // Plates whose rows have no well name that parses, such as "Q5" or "A25", are
                    // dropped.
                    if (plate.IsValid)
                    {
                        plates.Add(plate);
                    }
                }
            }

            // The list is replaced as a whole, which raises PropertyChanged for Plates.
            Plates = plates;
            RefreshFlag++;
        }

        public override GraphType GraphType
        {
            get => GraphType.PlateView;
            // Assignments are ignored, so this tab always reports PlateView.
            set {}
        }

        protected override FrameworkElement CreateView()
        {
            return new PlateTabView(_dialogService);
        }

        protected override GraphSettings CreateGraphSettings(string tabName, string columnX, string columnY, GraphType graphType, bool isDefault)
        {
            // Only 384-well plates are saved. Grouping by barcode keeps duplicate display names,
            // which can happen when plate names repeat, from breaking ToDictionary, and the first
            // plate in each group supplies the state.
            return new GraphSettingsWithPlates(tabName, columnX, columnY, graphType, isDefault, _usePlateName)
            {
                PlateSettings = Plates.Where(plate => plate.Format == PlateFormat.Plate384).GroupBy(plate => plate.Barcode).ToDictionary(group => group.Key,
                    group => new PlateSettings()
                    {
                        IsExpanded = group.First().IsExpanded
                    })
            };
        }

        public override GraphSettings GetGraphSettings()
        {
            var graphSettings = base.GetGraphSettings();
            // Settings saved from this tab carry no color setting.
            graphSettings.ColorSetting = null;
            return graphSettings;
        }

        public override void ApplySettings(GraphSettings settings)
        {
            // Base settings are applied first. Each saved barcode is then matched by exact,
            // case-sensitive comparison, and barcodes with no matching plate are skipped.
            base.ApplySettings(settings);
            if (settings is GraphSettingsWithPlates plateSettings)
            {
                foreach (var pair in plateSettings.PlateSettings)
                {
                    // With duplicate barcodes, only the first matching plate receives the saved
                    // state.
                    var plate = Plates.FirstOrDefault(p => string.Equals(p.Barcode, pair.Key));
                    if (plate != null)
                    {
                        plate.IsExpanded = pair.Value.IsExpanded;
                    }
                }
            }
        }
    }
}
