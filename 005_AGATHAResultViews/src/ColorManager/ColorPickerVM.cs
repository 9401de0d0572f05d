/*
 * Keeps a table's list of columns that can color rows in step with the color manager built for the
 * chosen column. The constructor subscribes to the table and builds the option list. Each
 * column-list change rebuilds the options and reassigns ColorColumn, whose setter recreates the
 * manager through UpdateColorManager. When the manager reports a change, its settings are
 * remembered with the column key, stored in the configuration profile for numeric columns, and
 * passed on through ColorPropertyChanged. Reselecting the same key reapplies the remembered
 * settings; otherwise numeric columns load profile or built-in defaults.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AGATHA_ResultViews.GroupManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;

namespace AGATHA_ResultViews.ColorManager
{
    public class ColorPickerVM : DisposableVM
    {
        /// <summary>
        /// Label returned by CurrentColumnName when no column is chosen, and the text of the
        /// column-less first option.
        /// </summary>
        private readonly string _blankColumnName;
        /// <summary>
        /// Column key and serialized manager settings, captured on every manager change event;
        /// UpdateColorManager reapplies them when a column with the same key is set again, for
        /// example after the column list is rebuilt, and clearing the column resets this to null.
        /// </summary>
        private Tuple<string, string> _previousColorSettings;
        /// <summary>
        /// Turned off by ApplyColorSettingsWithoutSaving for the length of one ApplySettings call,
        /// so applied settings are remembered in _previousColorSettings but not written back to the
        /// profile.
        /// </summary>
        private bool _saveColorSettingsOnPropertyChanged = true;

        public event EventHandler ColorPropertyChanged;

        public string CurrentColumnName
        {
            get => (ColorColumn == null) ? _blankColumnName : ColorColumn.ColumnName;
        }

        protected ITableVM Table;
        private ColumnVM _colorColumn;

        public ColumnVM ColorColumn
        {
            // Every assignment, even of the same column, replaces the color manager before
            // notifying, so ColorPropertyChanged listeners see the manager that matches the new
            // column.
            set
            {
                _colorColumn = value;
                UpdateColorManager();

                OnPropertyChanged("ColorColumn", "CurrentColumnName");
                ColorPropertyChanged?.Invoke(this, EventArgs.Empty);
            }
            get => _colorColumn;
        }

        private List<Tuple<string, ColumnVM>> _columns;
        public List<Tuple<string, ColumnVM>> Columns
        {
            protected set
            {
                _columns = value;
                OnPropertyChanged();
            }
            get => _columns;
        }

        /// <summary>
        /// Handler for color manager push up update event.
        /// </summary>
        private void ColorManager_OnColorPropertyChanged(object sender, EventArgs e)
        {
            // Table is null after OnDispose, so a late event does nothing.
            if (Table == null) return;

            // set previous color settings state
            if (ColorColumn != null && ColorManager != null)
                _previousColorSettings = new Tuple<string, string>(ColorColumn.ColumnKey, ColorManager.GetSettings());
            else
                _previousColorSettings = null;

            // save color settings
            if (_saveColorSettingsOnPropertyChanged && ColorColumn != null && ColorManager != null && ColorColumn.IsNumericColumn)
                Table.ConfigurationService.SetCurrentProfileSetting("Viewer.TableColumnColorSettings", ColorManager.GetSettings(), ColorColumn.ColumnKey);

            // send update event
            ColorPropertyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// List all eligible columns that can be used to color graphic.
        /// </summary>
        protected virtual void OnListColumns(List<Tuple<string, ColumnVM>> columns)
        { }

        private ColorManagerVM _colorManager;

        public ColorManagerVM ColorManager
        {
            // Detaches the handler from the old manager before attaching to the new one, so a
            // replaced manager no longer forwards its events; assigning null only detaches.
            protected set
            {
                if(_colorManager != null)
                {
                    _colorManager.ColorPropertyChanged -= ColorManager_OnColorPropertyChanged;
                    _colorManager = null;
                }

                _colorManager = value;

                if (_colorManager != null)
                {
                    _colorManager.ColorPropertyChanged += ColorManager_OnColorPropertyChanged;
                }

                OnPropertyChanged();
            }
            get => _colorManager;
        }

        private Predicate<RowVM> _isRowValid;
        public Predicate<RowVM> IsRowValid
        {
            get => _isRowValid;
            set
            {
                // Compares delegate references; a different delegate rebuilds the manager so new
                // group managers receive the new row filter.
                if (_isRowValid == value) return;
                _isRowValid = value;

                UpdateColorManager();
            }
        }

        /// <summary>
        /// Contructor
        /// </summary>
        /// <param name="table"></param>
        /// <param name="blankColumnName"></param>
        public ColorPickerVM(ITableVM table, string blankColumnName = "None")
        {
            _blankColumnName = blankColumnName;
            // table must not be null, because its events are subscribed right away; both
            // subscriptions are removed in OnDispose.
            Table = table;
            Table.CurrentColumnsChanged += Table_CurrentColumnsChanged;
            Table.Collection.CollectionChanged += Table_CollectionChanged;

            // listing column options
            Table_CurrentColumnsChanged(this, EventArgs.Empty);
        }

        private void Table_CurrentColumnsChanged(object sender, EventArgs e)
        {
            if (Table == null) return;

            // Options come from all columns of the table, hidden ones included.
            List<Tuple<string, ColumnVM>> options = GetColorByItems(Table);

            //add none item
            options.Insert(0, CreateColorByNoneItem());

            SetColorByOptions(options);
        }

        /// <summary>
        /// Drops columns of type Other and sorts by name, putting a visible column before a hidden
        /// one of the same name because false sorts before true.
        /// </summary>
        private List<Tuple<string, ColumnVM>> GetColorByItems(ITableVM table)
        {
            //build color by list
            List<Tuple<string, ColumnVM>> lstColumns = table.AllColumns
                .Where(c => c.ColumnType != ColumnType.Other)
                .OrderBy(c => c.ColumnName).ThenBy(c => !c.IsVisible)
                .Select(c => new Tuple<string, ColumnVM>(c.ColumnName, c)).ToList();

            // Subclasses may add, remove or reorder entries in place; the blank option is inserted
            // after this hook, so it ends up first.
            OnListColumns(lstColumns);

            return lstColumns;
        }

        private Tuple<string, ColumnVM> CreateColorByNoneItem()
        {
            return new Tuple<string, ColumnVM>(_blankColumnName, null);
        }
        
        private void SetColorByOptions(List<Tuple<string, ColumnVM>> newOptions)
        {
            // If the selected column object is no longer among the options, a column with the same
            // key (ignoring case) is chosen instead, or null when none matches, which clears the
            // manager. ColorColumn is then reassigned even when unchanged, recreating the manager;
            // since the key still matches, the remembered settings are reapplied.
            var selectedItem = ColorColumn;

            //Check if it has color option doesn't exist anymore.
            if (_colorColumn != null && newOptions.All(c => c.Item2 != _colorColumn))
                selectedItem = FindNewOptionToSelect(newOptions, _colorColumn)?.Item2;

            Columns = newOptions;
            ColorColumn = selectedItem;
        }

        private static Tuple<string, ColumnVM> FindNewOptionToSelect(List<Tuple<string, ColumnVM>> newOptions,
            ColumnVM selectedColumn)
        {
            // Entries without a column, such as the blank option, are skipped before keys are
            // compared.
            return newOptions
                .FirstOrDefault(c => c.Item2 != null && c.Item2.ColumnKey.Equals(selectedColumn.ColumnKey, StringComparison.OrdinalIgnoreCase));
        }

        private void Table_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged();
        }

        protected void OnCollectionChanged()
        {
            // With no chosen column there is no manager to refresh.
            if (Table == null || ColorManager == null)  return;

            RefreshColorManager();
        }

        protected virtual void RefreshColorManager()
        {
            // Passes a copy of the current rows as a list; FloatValueColorManagerVM ignores it.
            ColorManager.Update(Table.Collection.ToList());
        }

        public void Initialize()
        {
            // initialize color manager with updated data
            UpdateColorManager();
        }

        // color manager loader

        protected virtual void UpdateColorManager()
        {
            // set color manager
            if (ColorColumn != null)
            {
                // Example: the column list is rebuilt and the same key is reselected, so the
                // remembered settings are reapplied and user edits survive; a different key falls
                // back to profile or built-in defaults.
                var needReapplyLastColorSettings = _previousColorSettings != null && _previousColorSettings.Item1 == ColorColumn.ColumnKey;

                ColorManager = CreateColorManager(ColorColumn);

                if (needReapplyLastColorSettings)
                    ApplyColorSettingsWithoutSaving(_previousColorSettings.Item2);
                else
                    LoadDefaultColumnColorSettings();
            }
            else
            {
                // Setting null also detaches the old manager's handler.
                ColorManager = null;

                //clear color settings state
                _previousColorSettings = null;
            }
        }

        protected virtual ColorManagerVM CreateColorManager(ColumnVM column)
        {
            // Numeric columns are checked first, so they get the value scale even if their key is
            // one of the keys tested below.
            if (column.IsNumericColumn)
            {
                return new FloatValueColorManagerVM(column, Table);
            }
            else if (column.ColumnKey == "Pass/Fail")
            {
                return new PassFailColorManagerVM(CreateGroupManager(column));
            }
            else if (column.ColumnKey.Equals("user_color"))
            {
                return new UserColorManagerVM(CreateGroupManager(column));
            }
            else
            {
                // Any other column is colored by group.
                return new GroupColorManagerVM(CreateGroupManager(column), null);
            }
        }

        protected NormalGroupManagerVM CreateGroupManager(ColumnVM column)
        {
            // Each group manager gets a snapshot of the current rows and the current row filter.
            return new NormalGroupManagerVM(column, Table.Collection.ToList(), IsRowValid, 11);
        }

        private void LoadDefaultColumnColorSettings()
        {
            // Only numeric columns have saved or built-in scale settings.
            if (Table == null || ColorColumn == null || ColorManager == null || !ColorColumn.IsNumericColumn) return;

            // Per-key value written by ColorManager_OnColorPropertyChanged; it takes precedence
            // over the built-in defaults.
            var settingString = Table.ConfigurationService.GetCurrentProfileSetting("Viewer.TableColumnColorSettings", ColorColumn.ColumnKey);

            if (settingString != null)
            {
                // apply column color settings
                ApplyColorSettingsWithoutSaving(settingString);
            }
            else
            {
                // apply the default column color settings
                var settings = FloatValueColorManagerVM.GetDefaultSettings(ColorColumn.ColumnKey);

                // Keys without built-in defaults keep the manager's initial state: auto scale,
                // midpoint 0.5, RoyalBlue, Yellow and Red.
                if (settings != null)
                    ApplyColorSettingsWithoutSaving(FloatValueColorManagerVM.FloatValueColorSettings.Serialize(settings));
            }
        }

        private void ApplyColorSettingsWithoutSaving(string settingString)
        {
            if (ColorManager == null) return;

            // ColorManager_OnColorPropertyChanged reads this flag while ApplySettings raises the
            // manager's change event; it is set back to true once ApplySettings returns.
            _saveColorSettingsOnPropertyChanged = false;
            ColorManager.ApplySettings(settingString);
            _saveColorSettingsOnPropertyChanged = true;
        }

        // Color picker settings

        /// <summary>
        /// Return string containing current color picker settings.
        /// </summary>
        public string GetSettings()
        {
            var colorColumnKey = ColorColumn == null ? string.Empty : ColorColumn.ColumnKey;
            var colorManagerSetting= ColorManager == null ? string.Empty : ColorManager.GetSettings();

            // Example: key "call_rate" with a numeric manager gives "call_rate|" followed by the
            // encoded scale settings; with no column the result starts with "|", which
            // ApplySettings ignores.
            return colorColumnKey + "|" + colorManagerSetting;
        }

        /// <summary>
        /// Apply settings on correct color picker.
        /// </summary>
        public void ApplySettings(string settings)
        {
            if (string.IsNullOrWhiteSpace(settings))
                return;

            // split settings
            var temp = settings.Split('|');

            // Requires exactly one separator and a non-blank key, otherwise nothing changes. The
            // key is then matched exactly and case-sensitively against Columns, and no match sets
            // ColorColumn to null.
            if (temp.Length != 2 || string.IsNullOrWhiteSpace(temp[0]))
                return;

            // apply color column selection
            ColorColumn = Columns.Where(c => c.Item2 != null).Select(c => c.Item2).FirstOrDefault(c => c.ColumnKey == temp[0]);

            // apply color manager setting
            if (ColorManager != null)
                ApplyColorSettingsWithoutSaving(temp[1]);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        protected override void OnDispose()
        {
            // Setting null detaches this object from the manager's events before the table
            // handlers are removed.
            ColorManager = null;

            if (Table != null)
            {
                Table.CurrentColumnsChanged -= Table_CurrentColumnsChanged;
                Table.Collection.CollectionChanged -= Table_CollectionChanged;
                Table = null;
            }

            // release delegates
            _isRowValid = null;

            // call base
            base.OnDispose();
        }
    }
}
