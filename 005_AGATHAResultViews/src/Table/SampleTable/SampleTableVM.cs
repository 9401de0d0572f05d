/*
 * Builds the view model for the sample table of an analysis result. It names the ID column, picks
 * the sample table reader, defines one default view with chosen visible columns and a fixed column
 * order, and picks a cell background converter for each column. The constructor loads the
 * threshold settings once, and every later converter lookup reads from them, falling back to the
 * base converter when they are absent. Set and remove user color row actions write through the
 * result's user color manager, refresh the in-memory colors, then raise UserColorChanged. When the
 * threshold file exists, row selection changes also enable or disable the "Selected Samples"
 * export command.
 */
using System;
using System.Linq;
using AGATHA_ResultViews.Table.CellBackgroundConverter;
using AGATHA_ResultViews.Table.Column;
using DataAccess;
using DataAccess.Interfaces;
using AGATHA_ResultViews.Table.Row;
using System.IO;
using System.Windows.Media;
using System.Collections.Generic;
using DataAccess.Services;
using AGATHA_Resources;

namespace AGATHA_ResultViews.Table.SampleTable
{
    /// <summary>
    /// The View Model for the Sample Table.
    /// </summary>
    public class SampleTableVM : TableVM, ISampleTableVM
    {
        /// <summary>
        /// Stays null when the analysis result has no threshold settings part; every threshold
        /// lookup below then falls back to the base converter, the cn_sample_qc lookups through the
        /// null-conditional chain and the sample_qc lookup through its explicit null check.
        /// </summary>
        private ThresholdConfiguration _thresholdConfig;
        /// <summary>
        /// Kept for the file picker used by the color import sub action.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// ARGB hex strings parsed by ColorConverter each time a converter is built; PASS_BRUSH is
        /// used only for the Pass/Fail column, while FAIL_BRUSH marks failing cells in every
        /// threshold converter here.
        /// </summary>
        private const string PASS_BRUSH = "#6600C700";
        private const string FAIL_BRUSH = "#4CFF3939";

        /// <summary>
        /// Raised after a set or remove user color action has updated both the stored list and the
        /// in-memory colors.
        /// </summary>
        public event EventHandler UserColorChanged;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="analysisResult"></param>
        /// <param name="dialogService"> </param>
        /// <param name="configurationService"></param>
        public SampleTableVM(IAnalysisResult analysisResult, IDialogService dialogService, IConfigurationService configurationService) : base(analysisResult,
            dialogService, configurationService)
        {
            _dialogService = dialogService;

            // The part is checked by its relative name but opened through a path built from
            // DirectoryPath, so both must refer to the same file.
            if (AnalysisResult.PartExists("AxiomAnalysisSuiteData\\AnalysisConfiguration.threshold_settings"))
            {
                using (StreamReader reader = new StreamReader(
                    Path.Combine(AnalysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\AnalysisConfiguration.threshold_settings")))
                {
                    // The reader is disposed as soon as LoadConfig returns, so LoadConfig must
                    // finish reading the stream before that.
                    _thresholdConfig = ThresholdConfiguration.LoadConfig(reader.BaseStream);
                }

                // The selection handler is attached only inside this branch, so without a
                // threshold settings file the export commands are not toggled by selection.
                Collection.RowsSelectionChanged += OnRowsSelected;
            }
        }

        /// <summary>
        /// Gets the Column Name of the ID column.
        /// </summary>
        protected override string IDColumnName
        {
            get { return "Sample Filename"; }
        }

        /// <summary>
        /// Gets the Column Key of the ID column.
        /// </summary>
        protected override string IDColumnKey
        {
            // SampleID is also the first key in the default column order built below.
            get { return "SampleID"; }
        }

        /// <summary>
        /// Gets the Table Reader for the Sample Table.
        /// </summary>
        /// <returns></returns>
        protected override ITableReader GetTableReader()
        {
            return AnalysisResult.GetSampleTableReader();
        }

        #region Table View Setting Methods

        /// <summary>
        /// The Table Key for the Sample Table.
        /// </summary>
        protected override string TableKey
        {
            get { return "Viewer.SampleTable"; }
        }

        /// <summary>
        /// Gets the Default View Settings for the Sample Table.
        /// </summary>
        protected override IEnumerable<TableViewSettingVM> GetDefaultViewSettings()
        {
            // The method is an iterator, so this body runs only when the caller enumerates it, and
            // it yields exactly one view.
            var viewSetting = new TableViewSettingVM("Default View", true);
            var columnSettings = new List<ColumnSetting>();
            foreach (ColumnVM col in AllColumns)
            {
                // Columns whose key matches no case below keep these defaults: hidden and
                // unsorted.
                bool isVisible = false;
                ColumnSortDirection sortDirection = ColumnSortDirection.None;
                switch (col.ColumnKey)
                {
                    case "SampleID":
                    case "Pass/Fail":
                    case "axiom_dishqc_DQC":
                    case "qc_call_rate":
                    case "CN passes QC":
                    case "Control used":
                    case "qc_het_rate":
                    case "WavinessSDc":
                    case "qc_computed_sex":
                    case "zensaro-plate-peg-wellposition":
                    case "plate_qc_averagecallrate":
                    case "plate_qc_percentsamplespassed":
                    case "MAPD":
                    case "Control chosen":
                    case "Autosome % LOH":
                    case "WavinessSD":
                    case "Number of controls for CN tuning":
                    case "CN tuned using controls":
                    case "Count of CN 0 Segments":
                    case "Count of CN 1 Segments":
                    case "Count of CN 2 Segments":
                    case "Count of CN 3 Segments":
                    case "MAPDc":
                    case "Used in Reference":
                        isVisible = true;
                        break;
                    case "CN passes MAPD":
                    case "CN passes WavinessSD":
                        // These keys can belong to two columns; the one whose display name is a
                        // Temp name from SampleTableColumnNames stays hidden while the other is
                        // shown.
                        if (col.ColumnName == SampleTableColumnNames.TempCNPassesMAPD || col.ColumnName == SampleTableColumnNames.TempCNPassWavinessSD)
                        {
                            break;
                        }
                        isVisible = true;
                        break;
                    case "zensaro-plate-barcode":
                        isVisible = true;
                        // This is the only column given a default sort, so the default view orders
                        // rows by plate barcode.
                        sortDirection = ColumnSortDirection.Ascending;
                        break;
                    case "computed_sex":
                        // computed_sex is shown only as a fallback: if any column has the key
                        // qc_computed_sex, that one is visible through the list above and this one
                        // stays hidden.
                        if (AllColumns.Any(column => column.ColumnKey == "qc_computed_sex"))
                        {
                            break;
                        }
                        isVisible = true;
                        break;
                    case "het_rate":
                    case "call_rate":
                        // call_rate and het_rate are hidden in the copy_number_discovery workflow
                        // and visible in every other workflow.
                        isVisible = AnalysisResult.WorkflowMode.WorkflowName != "copy_number_discovery";
                        break;
                }
                // The ColumnOrderIndex passed here is provisional; GetDefaultOrder overwrites it
                // on each setting.
                columnSettings.Add(new ColumnSetting(col.ColumnKey, col.ColumnOrderIndex, col.DefaultWidth, isVisible, sortDirection, ColumnFilterMode.Or));
            }

            // Listed keys come first in list order, and unlisted columns such as Used in Reference
            // go to the end.
            viewSetting.ColumnSettings.AddRange(GetDefaultOrder(columnSettings));
            yield return viewSetting;
        }

        /// <summary>
        /// Rewrites each setting's ColumnOrderIndex in place to its position in the fixed key list
        /// and returns the settings sorted by it; the sort is deferred, so it runs when AddRange
        /// enumerates the result.
        /// </summary>
        private static IEnumerable<ColumnSetting> GetDefaultOrder(IEnumerable<ColumnSetting> columns)
        {
            List<String> defaultOrder = new List<String>
            {
                "SampleID",
                "Pass/Fail",
                "axiom_dishqc_DQC",
                "qc_call_rate",
                "call_rate",
                "qc_het_rate",
                "het_rate",
                "qc_computed_sex",
                "zensaro-plate-barcode",
                "zensaro-plate-peg-wellposition",
                "plate_qc_averagecallrate",
                "plate_qc_percentsamplespassed",
                "MAPD",
                "MAPDc",
                "WavinessSD",
                "WavinessSDc",
                "CN passes MAPD",
                "CN passes WavinessSD",
                "CN passes QC",
                "Count of CN 0 Segments",
                "Count of CN 1 Segments",
                "Count of CN 2 Segments",
                "Count of CN 3 Segments",
                "Control chosen",
                "Control used",
                "Number of controls for CN tuning",
                "CN tuned using controls"
            };
            foreach (ColumnSetting col in columns)
            {
                // IndexOf is an exact, case-sensitive match on the key; e.g. "MAPD" gets 12, while
                // "Used in Reference", absent from the list, gets -1.
                int columnOrder = defaultOrder.IndexOf(col.ColumnKey);
                if (columnOrder < 0)
                {
                    // Every unlisted key gets 27, the list's count, one past the last listed index
                    // 26; OrderBy is stable, so these columns keep their incoming relative order
                    // after the listed ones.
                    columnOrder = defaultOrder.Count;
                }
                col.ColumnOrderIndex = columnOrder;
            }

            return columns.OrderBy(c => c.ColumnOrderIndex);
        }
        #endregion

        protected override void OnInitialize(bool showInitializeProgress)
        {
            base.OnInitialize(showInitializeProgress);

        }

        /// <summary>
        /// Gets the Cell Background Converter for the given Column.
        /// </summary>
        /// <param name="column">The Column to get the Cell Background Converter for.</param>
        /// <returns>The Cell Background Converter for the given Column.</returns>
        public override CellBackgroundConverter.CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            // Specific keys are tested before the generic sample_qc lookup, so a sample_qc
            // threshold named after MAPD, WavinessSD, MAPDc, WavinessSDc, Pass/Fail or user_color
            // is never used for those columns.
            if (column.ColumnKey.Equals("Pass/Fail"))
            {
                // Pass/Fail cells are read as strings and compared with the literal Pass and Fail
                // values; this is the only converter here given a non-transparent PassBrush, and
                // empty cells stay transparent.
                return new ThresholdHighlightConverter<string>(column.GetStringValueRetriever(), new StringThresholdChecker("Pass", "Fail"))
                {
                    PassBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(PASS_BRUSH)),
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = System.Windows.Media.Brushes.Transparent
                };
            }
            else if (column.ColumnKey.Equals("MAPD"))
            {
                // MAPD, WavinessSD, MAPDc and WavinessSDc always read their limit from the
                // cn_sample_qc category. They do this before the _thresholdConfig null check used
                // for other columns, and fall back to the base converter when no limit is found.
                var threshold = _thresholdConfig?.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc")?.Thresholds.FirstOrDefault(x => x.Name == "mapd-max");
                // The cn_sample_qc category and mapd-max names are matched exactly with ==, unlike
                // the case-insensitive sample_qc matching further down.
                if (threshold == null)
                {
                    return base.GetCellBackgroundConverter(column);
                }
                Utils.TryParseFloat(threshold?.Value, out float limit);

                // Passing cells are transparent, so only values that fail the limit under the
                // threshold's operand get FAIL_BRUSH.
                return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), new FloatThresholdChecker(limit, threshold.Operand))
                {
                    PassBrush = System.Windows.Media.Brushes.Transparent,
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = System.Windows.Media.Brushes.Transparent
                };
            }
            else if (column.ColumnKey.Equals("WavinessSD"))
            {
                // Same pattern as MAPD, keyed on the waviness-sd-max threshold.
                var threshold = _thresholdConfig?.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc")?.Thresholds.FirstOrDefault(x => x.Name == "waviness-sd-max");
                if (threshold == null)
                {
                    return base.GetCellBackgroundConverter(column);
                }
                Utils.TryParseFloat(threshold?.Value, out var limit);

                return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), new FloatThresholdChecker(limit, threshold.Operand))
                {
                    PassBrush = System.Windows.Media.Brushes.Transparent,
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = System.Windows.Media.Brushes.Transparent
                };
            }
            else if (column.ColumnKey.Equals("MAPDc"))
            {
                // Same pattern as MAPD, keyed on the mapdc-max threshold.
                var threshold = _thresholdConfig?.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc")?.Thresholds.FirstOrDefault(x => x.Name == "mapdc-max");
                if (threshold == null)
                {
                    return base.GetCellBackgroundConverter(column);
                }
                Utils.TryParseFloat(threshold?.Value, out var limit);

                return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), new FloatThresholdChecker(limit, threshold.Operand))
                {
                    PassBrush = System.Windows.Media.Brushes.Transparent,
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = System.Windows.Media.Brushes.Transparent
                };
            }
            else if (column.ColumnKey.Equals("WavinessSDc"))
            {
                // Same pattern as MAPD, keyed on the waviness-sdc-max threshold.
                var threshold = _thresholdConfig?.Categories.FirstOrDefault(c => c.Name == "cn_sample_qc")?.Thresholds.FirstOrDefault(x => x.Name == "waviness-sdc-max");
                if (threshold == null)
                {
                    return base.GetCellBackgroundConverter(column);
                }
                Utils.TryParseFloat(threshold?.Value, out var limit);

                return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), new FloatThresholdChecker(limit, threshold.Operand))
                {
                    PassBrush = System.Windows.Media.Brushes.Transparent,
                    FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                    EmptyBrush = System.Windows.Media.Brushes.Transparent
                };
            }
            else if (column.ColumnKey.Equals("user_color"))
            {
                // The user_color column checks values against Utils.SupportedColors and sets no
                // brushes, leaving the converter's own defaults.
                return new ThresholdHighlightConverter<string>(column.GetStringValueRetriever(), new ColorThresholdChecker(Utils.SupportedColors));
            }
            else if (_thresholdConfig != null)
            {
                // Reached only for other columns and only when a threshold file was loaded;
                // category and threshold names match case-insensitively, e.g. a threshold named
                // QC_CALL_RATE applies to the column keyed qc_call_rate.
                var thresholdCategory = _thresholdConfig.Categories.FirstOrDefault(t => "sample_qc".Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                if (thresholdCategory != null)
                {
                    var threshold = thresholdCategory.Thresholds.FirstOrDefault(t => column.ColumnKey.Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                    // Only thresholds declared with the float data type and a parsable value are
                    // used; any other type or an unparsable value falls through to the base
                    // converter.
                    if (threshold != null && "float".Equals(threshold.DataType, StringComparison.OrdinalIgnoreCase)
                                          && Utils.TryParseFloat(threshold.Value, out float limit))
                    {
                        return new ThresholdHighlightConverter<float>(column.GetFloatValueRetriever(), new FloatThresholdChecker(limit, threshold.Operand))
                        {
                            PassBrush = System.Windows.Media.Brushes.Transparent,
                            FailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(FAIL_BRUSH)),
                            EmptyBrush = System.Windows.Media.Brushes.Transparent
                        };
                    }
                }
            }
            return base.GetCellBackgroundConverter(column);
        }

        /// <summary>
        /// Display names of temporary columns; TempCNPassesMAPD and TempCNPassWavinessSD let the
        /// default view tell a temporary column apart from the real one sharing its key.
        /// </summary>
        public static class SampleTableColumnNames
        {
            public const string TempMAPD = "Temp MAPD";
            public const string TempWavinessSD = "Temp WavinessSD";
            public const string TempCNPassesMAPD = "Temp CN passes MAPD";
            public const string TempCNPassWavinessSD = "Temp CN passes WavinessSD";
            public const string TempCNPassQC = "Temp CN passes QC";
        }

        /// <summary>
        /// Executed when a Table Row Action is chosen.
        /// </summary>
        /// <param name="row">The row this acts on.</param>
        /// <param name="action">The Selected Table Row Action.</param>
        /// <param name="subAction">The Selected Table Row Sub Action.</param>
        public override void ExecuteTableRowAction(RowVM row, TableRowAction action, TableRowSubAction subAction)
        {
            // Nothing runs without a row, an action and a loaded collection.
            if (row == null || action == null || Collection == null)
            {
                return;
            }
            switch (action.ActionString)
            {
                case "Set User Color":
                    // The flag tells ExecuteColorAction that colors are being added rather than
                    // removed.
                    ExecuteColorAction(row, action, subAction, true);
                    break;
                case "Remove User Color":
                    ExecuteColorAction(row, action, subAction, false);
                    break;
                default:
                    // Other actions go to the base class without their sub action.
                    base.ExecuteTableRowAction(row, action, null);
                    break;
            }
        }

        /// <summary>
        /// Handles the Set and Remove of a User Color actions.
        /// </summary>
        public void ExecuteColorAction(RowVM row, TableRowAction action, TableRowSubAction subAction, bool addingCol)
        {
            // The import sub action takes precedence over set or remove: both actions route it to
            // ProcessImportedUserColors, and addingCol is not used on this path.
            if (subAction != null && subAction.ActionString.Equals("Import File ..."))
            {
                _dialogService.ShowSelectFileDialog("Import User Colors", new[] { "*.txt" }, out var filePath);
                // A null path from the dialog means nothing is imported and no event is raised.
                if (filePath != null)
                {
                    ProcessImportedUserColors(filePath);
                }
            }
            else
            {
                // isSetUserColor picks the stored operation from the action string, while
                // addingCol separately drives UpdateUserColors; ExecuteTableRowAction passes
                // values that agree.
                bool isSetUserColor = action.ActionString == "Set User Color";
                // The color change applies to every selected row, not only the row passed in.
                List<string> selectedIDs = Collection.SelectedRows.Select(r => r.ID).ToList();
                // The absolute path and the relative part name of user_colors.bin are both passed
                // to the color manager.
                string colorsBinPath = Path.Combine(AnalysisResult.DirectoryPath, "AxiomAnalysisSuiteData\\user_colors.bin");
                // Without a sub action or a color value Transparent is used; e.g. a remove action
                // with no sub action ends with Transparent and so an empty color string below.
                Color newUserColor = subAction != null && !string.IsNullOrEmpty(subAction.ItemColor)
                    ? Utils.GetColorByHexValue(subAction.ItemColor)
                    : Colors.Transparent;
                if (isSetUserColor)
                    AnalysisResult.UserColorManager.AddToUserColorsList(colorsBinPath,
                        "AxiomAnalysisSuiteData\\user_colors.bin",
                        selectedIDs, newUserColor);
                else
                    AnalysisResult.UserColorManager.RemoveFromUserColorList(colorsBinPath,
                        "AxiomAnalysisSuiteData\\user_colors.bin",
                        selectedIDs);

                // A WPF Color's ToString gives an #AARRGGBB string; Transparent is mapped to an
                // empty string so UpdateUserColors receives no color.
                string newuserColorString = newUserColor.ToString();
                if (newUserColor.Equals(Colors.Transparent))
                {
                    newuserColorString = string.Empty;
                }
                UpdateUserColors(newuserColorString, addingCol);
                // Raised only after the stored file and the in-memory colors are updated, so
                // handlers see the new state.
                UserColorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Attached only by the constructor, and only when the threshold settings file exists.
        /// </summary>
        public void OnRowsSelected(object sender, RowsSelectionChangedEventArgs e)
        {
            foreach (NamedGenericCommand command in this.ExportCommands.Cast<NamedGenericCommand>())
            {
                command.CanExecute(true);
                if (command.CommandName.Equals("Selected Samples"))
                {
                    // The Selected Samples export is enabled only while at least one row is
                    // selected; the other export commands keep their state.
                    command.IsEnabled = e.HasSelection;
                }
            }
        }
    }
}
