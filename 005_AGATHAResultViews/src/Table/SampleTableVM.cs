/*
 * Builds the view model for a per-sample results table on top of TableVM. It supplies the sample
 * table reader and the ID column, and a default view that shows a fixed set of QC and copy-number
 * columns in a fixed order. The threshold settings file in the analysis result folder is read once
 * in the constructor, and GetCellBackgroundConverter uses it to highlight Pass/Fail, MAPD,
 * WavinessSD and any float sample_qc threshold column. Set and remove user colour actions write
 * the selected row IDs through the result's UserColorManager, refresh the displayed colours and
 * raise UserColorChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using AGATHA_Library;
using AGATHA_Library.DataAccess;
using AGATHA_Resources;
using System.IO;

namespace AGATHA_ResultViews.Table
{
    public class SampleTableVM : TableVM
    {
        /// <summary>
        /// Stays null when the threshold settings part is absent, which is why every read below
        /// goes through a null check or a null-conditional operator.
        /// </summary>
        private ThresholdConfiguration _thresholdConfig;
        /// <summary>
        /// Kept separately from the base class so the import action can open its file dialog.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Both strings are turned into a new SolidColorBrush through ColorConverter each time a
        /// converter is built, so converters do not share brush instances.
        /// </summary>
        private const string PASS_BRUSH = "#6600C700"; // Semi transparent green for Pass values
        private const string FAIL_BRUSH = "#4CFF3939"; // Semi transparent red for Fail values

        /// <summary>
        /// Raised at the end of a set or remove colour action, but not after an import.
        /// </summary>
        public event EventHandler UserColorChanged;

        public SampleTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService) :
            base(analysisResult, dialogService, configurationService)
        {
            _dialogService = dialogService;

            // When the settings part is missing, the constructor returns here, so _thresholdConfig
            // stays null and OnRowsSelected is never attached to RowsSelectionChanged.
            if (!_analysisResult.PartExists("AxiomAnalysisSuiteData\\AnalysisConfiguration.threshold_settings"))
            {
                return;
            }

            // The reader is opened only for its BaseStream. LoadConfig has to finish reading
            // before the using block disposes the reader and its stream.
            using (var stream = new StreamReader(Path.Combine(_analysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\AnalysisConfiguration.threshold_settings")))
            {
                _thresholdConfig = ThresholdConfiguration.LoadConfig(stream.BaseStream);
            }

            Collection.RowsSelectionChanged += OnRowsSelected;
        }

        protected override string IDColumnName => "Sample Filename";

        /// <summary>
        /// Must match the "SampleID" key that the default view shows and places first.
        /// </summary>
        protected override string IDColumnKey => "SampleID";

        protected override ITableReader GetTableReader()
        {
            return _analysisResult.GetSampleTableReader();
        }

        protected override string TableKey => "Viewer.SampleTable";

        /// <summary>
        /// Yields a single view named "Default View" and runs lazily when the result is enumerated.
        /// Each column in AllColumns becomes a ColumnSetting with the Or filter mode. A column is
        /// visible only if its key is listed in the switch, and only the plate barcode column gets
        /// a sort direction.
        /// </summary>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            var def = new TableViewSettingVM("Default View", true);

            var allColumns = new List<ColumnSetting>();
            foreach (var col in AllColumns)
            {
                var visible = false;
                var sort = ColumnSortDirection.None;
                // Keys not matched here keep visible = false, so any new column stays hidden by
                // default until a case is added.
                switch (col.ColumnKey)
                {
                    case "SampleID":
                        visible = true;
                        break;
                    case "Pass/Fail":
                        visible = true;
                        break;
                    case "axiom_dishqc_DQC":
                        visible = true;
                        break;
                    case "qc_call_rate":
                        visible = true;
                        break;
                    case "call_rate":
                        visible = true;
                        break;
                    case "qc_het_rate":
                        visible = true;
                        break;
                    case "het_rate":
                        visible = true;
                        break;
                    case "qc_computed_gender":
                        visible = true;
                        break;
                    case "zensaro-plate-peg-wellposition":
                        visible = true;
                        break;
                    case "zensaro-plate-barcode":
                        visible = true;
                        // The plate barcode column is the only default sort column, in ascending
                        // order.
                        sort = ColumnSortDirection.Ascending;
                        break;
                    case "plate_qc_averagecallrate":
                        visible = true;
                        break;
                    case "plate_qc_percentsamplespassed":
                        visible = true;
                        break;
                    case "MAPD":
                        visible = true;
                        break;
                    case "computed_gender":
                        // Only one gender column is shown. If both qc_computed_gender and
                        // computed_gender exist, only the first is visible. If qc_computed_gender
                        // is absent, computed_gender is shown instead.
                        if (!AllColumns.Any(c => c.ColumnKey == "qc_computed_gender"))
                        {
                            visible = true;
                        }
                        break;
                    case "Control chosen":
                        visible = true;
                        break;
                    case "CN passes MAPD":
                        visible = true;
                        break;
                    case "CN passes WavinessSD":
                        visible = true;
                        break;
                    case "WavinessSD":
                        visible = true;
                        break;
                    case "CN passes QC":
                        visible = true;
                        break;
                    case "Control used":
                        visible = true;
                        break;
                    case "Number of controls for CN tuning":
                        visible = true;
                        break;
                    case "CN tuned using controls":
                        visible = true;
                        break;
                    case "Count of CN 0 Segments":
                        visible = true;
                        break;
                    case "Count of CN 1 Segments":
                        visible = true;
                        break;
                    case "Count of CN 2 Segments":
                        visible = true;
                        break;
                    case "Count of CN 3 Segments":
                        visible = true;
                        break;
                    case "Autosome % LOH":
                        visible = true;
                        break;
                }

                // The incoming ColumnOrderIndex is passed on but is overwritten by
                // GetDefaultOrder.
                allColumns.Add(new ColumnSetting(col.ColumnKey, col.ColumnOrderIndex, col.DefaultWidth, visible, sort, ColumnFilterMode.Or));
            }

            def.ColumnSettings.AddRange(GetDefaultOrder(allColumns));

            yield return def;
        }

        /// <summary>
        /// Sets each column's ColumnOrderIndex to its position in keyOrder and sorts by it. A key
        /// that is not in the list gets keyOrder.Count, which is 25, so it comes after "CN tuned
        /// using controls" at 24. Because OrderBy is stable, unlisted columns such as "Autosome %
        /// LOH" or computed_gender keep their input order among themselves.
        /// </summary>
        private static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns)
        {
            var keyOrder = new List<string>();
            keyOrder.Add("SampleID");
            keyOrder.Add("Pass/Fail");
            keyOrder.Add("axiom_dishqc_DQC");
            keyOrder.Add("qc_call_rate");
            keyOrder.Add("call_rate");
            keyOrder.Add("qc_het_rate");
            keyOrder.Add("het_rate");
            keyOrder.Add("qc_computed_gender");
            // This order puts the barcode before the well position, even though the visibility
            // switch lists them the other way round.
            keyOrder.Add("zensaro-plate-barcode");
            keyOrder.Add("zensaro-plate-peg-wellposition");
            keyOrder.Add("plate_qc_averagecallrate");
            keyOrder.Add("plate_qc_percentsamplespassed");
            keyOrder.Add("MAPD");
            keyOrder.Add("WavinessSD");
            keyOrder.Add("CN passes MAPD");
            keyOrder.Add("CN passes WavinessSD");
            keyOrder.Add("CN passes QC");
            keyOrder.Add("Count of CN 0 Segments");
            keyOrder.Add("Count of CN 1 Segments");
            keyOrder.Add("Count of CN 2 Segments");
            keyOrder.Add("Count of CN 3 Segments");
            keyOrder.Add("Control chosen");
            keyOrder.Add("Control used");
            keyOrder.Add("Number of controls for CN tuning");
            keyOrder.Add("CN tuned using controls");

            foreach (var column in columns)
            {
                var order = keyOrder.IndexOf(column.ColumnKey);
                if (order < 0)
                {
                    order = keyOrder.Count();
                }

                // Mutates the ColumnSetting objects themselves, so the caller's list also sees the
                // new indexes.
                column.ColumnOrderIndex = order;
            }

            // OrderBy is deferred, and the caller's AddRange enumerates it at once.
            return columns.OrderBy(c => c.ColumnOrderIndex);
        }

        protected override void OnInitialize(bool showInitializeProgress)
        {
            base.OnInitialize(showInitializeProgress);
        }

        /// <summary>
        /// Checks the column key in a fixed order: Pass/Fail, MAPD, WavinessSD, user_color, then
        /// any float threshold in the sample_qc category. Anything else falls through to the base
        /// converter.
        /// </summary>
        public override CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            // Pass/Fail is the only column that colours passing cells as well, with green for
            // "Pass" and red for "Fail". Empty cells stay transparent.
            if (column.ColumnKey.Equals("Pass/Fail"))
            {
                var checker = new StringThresholdChecker("Pass", "Fail");
                return new ThresholdHighlightConverter<string>(column.GetStringValueRetriever(), checker)
                {
                    PassBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(PASS_BRUSH)),
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = Brushes.Transparent
                };
            }
            if (column.ColumnKey.Equals("MAPD"))
            {
                // Looks up category "cn_sample_qc" and threshold "mapd-max" with exact,
                // case-sensitive name matches, unlike the case-insensitive sample_qc lookup
                // further down. A null _thresholdConfig makes the whole chain null.
                var mapdThreshold = _thresholdConfig?.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc")
                ?.Thresholds.FirstOrDefault(x => x.Name == "mapd-max");
                // Without a threshold or a value that parses, the base converter is used.
                if (mapdThreshold == null || !Utils.TryParseFloat(mapdThreshold.Value, out var mapdMax))
                {
                    return base.GetCellBackgroundConverter(column);
                }
                // The configured Operand decides the comparison direction. Only failing cells get
                // the red brush, while passing and empty cells stay transparent.
                var mapdChecker = new FloatThresholdChecker(mapdMax, mapdThreshold.Operand);
                return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), mapdChecker)
                {
                    PassBrush = Brushes.Transparent,
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = Brushes.Transparent
                };
            }
            if (column.ColumnKey.Equals("WavinessSD"))
            {
                // Uses the same category as MAPD, but looks for the threshold named
                // "waviness-sd-max".
                var wavinessThreshold = _thresholdConfig?.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc")
                ?.Thresholds.FirstOrDefault(x => x.Name == "waviness-sd-max");
                if (wavinessThreshold == null)
                {
                    return base.GetCellBackgroundConverter(column);
                }
                // The parse result is not checked before the value is used.
                Utils.TryParseFloat(wavinessThreshold.Value, out var wavinessMax);
                var wavinessChecker = new FloatThresholdChecker(wavinessMax, wavinessThreshold.Operand);
                return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), wavinessChecker)
                {
                    PassBrush = Brushes.Transparent,
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = Brushes.Transparent
                };
            }
            if (column.ColumnKey.Equals("user_color"))
            {
                // The checker is built from Utils.SupportedColors, and no brushes are assigned on
                // this converter.
                var checker = new ColorThresholdChecker(Utils.SupportedColors);
                return new ThresholdHighlightConverter<string>(column.GetStringValueRetriever(), checker);
            }
            else if (_thresholdConfig != null)
            {
                // The category name is compared case-insensitively, so "Sample_QC" also matches.
                var category = _thresholdConfig.Categories.FirstOrDefault(t => "sample_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                if (category != null)
                {
                    // A threshold applies to a column when its Name equals the column key,
                    // ignoring case. For example, a threshold named "QC_CALL_RATE" with DataType
                    // "float" and a parsable value gives the qc_call_rate column red highlighting
                    // on failing cells.
                    var treshold = category.Thresholds.FirstOrDefault(t => column.ColumnKey.Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                    if (treshold != null && "float".Equals(treshold.DataType, StringComparison.OrdinalIgnoreCase) && Utils.TryParseFloat(treshold.Value, out var f))
                    {
                        var checker = new FloatThresholdChecker(f, treshold.Operand);
                        return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), checker)
                        {
                            PassBrush = Brushes.Transparent,
                            FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                            EmptyBrush = Brushes.Transparent
                        };
                    }
                }
            }
            // Reached for columns without a matching threshold, and whenever the settings file was
            // not loaded.
            return base.GetCellBackgroundConverter(column);
        }

        /// <summary>
        /// Does nothing when the row, the action or Collection is null. The two user colour actions
        /// are handled here. Every other action goes to the base class with a null sub-action.
        /// </summary>
        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            if (row == null || action == null || Collection == null)
            {
                return;
            }

            switch (action.ActionString)
            {
                case "Set User Color":
                    ExecuteColorAction(row, action, subAction, true);
                    break;
                case "Remove User Color":
                    ExecuteColorAction(row, action, subAction, false);
                    break;
                default:
                    base.ExecuteTableRowAction(row, action, null);
                    break;
            }
        }

        /// <summary>
        /// The import sub-action opens a *.txt file dialog, hands the chosen path to
        /// ProcessImportedUserColors and returns without raising UserColorChanged. Otherwise the
        /// colour applies to all selected rows, not just the row argument. Whether to add or remove
        /// is decided from action.ActionString, while addingCol is only passed on to
        /// UpdateUserColors.
        /// </summary>
        public void ExecuteColorAction(RowVM row, TableRowAction action, TableRowSubAction subAction, bool addingCol)
        {
            if (subAction != null && subAction.ActionString.Equals("Import File ..."))
            {
                _dialogService.ShowSelectFileDialog("Import User Colors",
                    new string[] { "*.txt" }, out var importFilePath);
                if (importFilePath != null)
                {
                    ProcessImportedUserColors(importFilePath);
                }

                return;
            }

            var isSetAction = action.ActionString == "Set User Color";
            // IDs are taken from Collection.SelectedRows, so rows the user selected beyond the
            // clicked one are also changed.
            var rows = Collection.SelectedRows.Select(r => r.ID).ToList();
            // Both the full file path and the relative part name are passed to UserColorManager.
            var path = Path.Combine(_analysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\user_colors.bin");
            Color color;
            // A sub-action without an ItemColor falls back to Transparent.
            if (subAction != null && !string.IsNullOrEmpty(subAction.ItemColor))
            {
                color = Utils.GetColorByHexValue(subAction.ItemColor);
            }
            else
            {
                color = Colors.Transparent;
            }

            if (isSetAction)
            {
                _analysisResult.UserColorManager.AddToUserColorsList(path, "AxiomAnalysisSuiteData\\user_colors.bin", rows, color);
            }
            else
            {
                _analysisResult.UserColorManager.RemoveFromUserColorList(path, "AxiomAnalysisSuiteData\\user_colors.bin", rows);

            }

            string colorString = color.ToString();

            // Transparent is sent to UpdateUserColors as an empty string rather than its colour
            // text.
            if (color.Equals(Colors.Transparent))
            {
                colorString = string.Empty;
            }

            UpdateUserColors(colorString, addingCol);
            // Raised last, after both the UserColorManager call and UpdateUserColors.
            UserColorChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Calls CanExecute(true) on every export command. Only the "Selected Samples" command has
        /// its IsEnabled changed, following whether any row is selected. Other commands keep their
        /// enabled state.
        /// </summary>
        public void OnRowsSelected(object sender, RowsSelectionChangedEventArgs e)
        {
            foreach (NamedGenericCommand exportItem in ExportCommands)
            {
                exportItem.CanExecute(true);

                if (exportItem.CommandName.Equals("Selected Samples")) // Enabled only if at least one row is selected
                {
                    exportItem.IsEnabled = e.HasSelection;
                }
            }
        }
    }
}
