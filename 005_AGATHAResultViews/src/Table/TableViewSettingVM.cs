/*
 * Holds a named table view as a list of column settings and a list of filter settings, and
 * converts it to and from one text line. ToString writes four '|'-separated fields (name, default
 * flag, ';'-joined columns, ';'-joined filters), and Parse reads that layout back. CreateSetting
 * and UpdateSetting fill a setting from a TableVM's current columns and their filters. Setting
 * DeleteCommand raises a property change so bound views pick up the new command.
 */
using AGATHA_ResultViews.Table.Column;
using AGATHA_ResultViews.Table.Filter;
using AGATHA_Resources;
using DataAccess;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace AGATHA_ResultViews.Table
{
    public class TableViewSettingVM : BaseVM
    {
        public const string ALL_COLUMN_VIEW_NAME = "All Columns View";

        /// <summary>
        /// Both lists start empty so Parse and UpdateSetting can add to them directly.
        /// </summary>
        public TableViewSettingVM(string name, bool isDefault)
        {
            Name = name;
            IsDefault = isDefault;
            ColumnSettings = new List<ColumnSetting>();
            FilterSettings = new List<FilterSetting>();
        }

        /// <summary>
        /// True if this is a built-in default view, false if this is a custom view set by the user
        /// </summary>
        public bool IsDefault { get; private set; }
        public string Name { get; internal set; }
        public List<ColumnSetting> ColumnSettings { get; private set; }
        public List<FilterSetting> FilterSettings { get; private set; }
        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return _deleteCommand;
            }
            internal set
            {
                _deleteCommand = value;
                OnPropertyChanged("DeleteCommand");
            }
        }

        public override string ToString()
        {
            // For example, a view "Mine", not default, with columns A and B and no filters gives
            // "Mine|False|A;B|".
            return string.Join("|", Name, IsDefault.ToString(), string.Join(";", ColumnSettings.Select(s => s.ToString())), string.Join(";", FilterSettings.Select(s => s.ToString())));
        }

        public static TableViewSettingVM Parse(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                throw new ArgumentNullException("Invalid Setting");
            }
            List<string> parts = Utils.ParseLine(s, '|');
            // Exactly four fields are required, matching the layout ToString writes.
            if (parts.Count != 4)
            {
                throw new ArgumentException("Invalid Setting");
            }

            // bool.Parse accepts the "True"/"False" text that ToString writes, and any other text
            // throws a FormatException.
            TableViewSettingVM setting = new TableViewSettingVM(parts[0], bool.Parse(parts[1]));
            List<string> columns = Utils.ParseLine(parts[2], ';', false);
            foreach (var c in columns)
            {
                // Empty entries are skipped, so an empty column or filter field yields an empty
                // list.
                if (!string.IsNullOrEmpty(c))
                {
                    setting.ColumnSettings.Add(ColumnSetting.Parse(c));
                }
            }

            List<string> filters = Utils.ParseLine(parts[3], ';');
            foreach (var f in filters)
            {
                if (!string.IsNullOrEmpty(f))
                {
                    setting.FilterSettings.Add(FilterSetting.Parse(f));
                }
            }
            return setting;
        }

        /// <summary>
        /// Any exception from Parse or from the column and filter parsers is caught, so bad input
        /// gives false and a null setting rather than an error.
        /// </summary>
        public static bool TryParse(string s, out TableViewSettingVM setting)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    setting = Parse(s);
                    return true;
                }
            }
            catch
            {

            }
            setting = null;
            return false;
        }

        /// <summary>
        /// Create a new TableViewSettingVM from the given table
        /// </summary>
        public static TableViewSettingVM CreateSetting(string name, TableVM table, bool isDefault)
        {
            TableViewSettingVM setting = new TableViewSettingVM(name, isDefault);
            UpdateSetting(setting, table);
            return setting;
        }

        /// <summary>
        /// Update given setting from the column and filter status of given table.
        /// </summary>
        public static void UpdateSetting(TableViewSettingVM setting, TableVM table)
        {
            CultureInfo culture = CultureInfo.CreateSpecificCulture("en-US");
            // Clearing first makes an update replace the stored state instead of appending to it.
            setting.ColumnSettings.Clear();
            setting.FilterSettings.Clear();
            // Adds one ColumnSetting for each column in AllColumns, in that order. Filters for
            // which CreateFilterSetting returns null are left out.
            for (var i = 0; i < table.AllColumns.Count; i++)
            {
                var c = table.AllColumns[i];
                setting.ColumnSettings.Add(new ColumnSetting(c));
                foreach (FilterVM f in c.Filters)
                {
                    FilterSetting s = FilterSetting.CreateFilterSetting(c, f);
                    if (s != null)
                        setting.FilterSettings.Add(s);
                }
            }
        }
    }
}
