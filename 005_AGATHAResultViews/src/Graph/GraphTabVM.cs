using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.Common;
using AGATHA_ResultViews.Scaling;
using AGATHA_ResultViews.ShapeManager;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Column;
using AGATHA_Resources;
using DataAccess;
using DataAccess.Services;

namespace AGATHA_ResultViews.Graph
{
    /// <summary>
    /// A Graph tab that uses an X-axis and a Y-axis. There can be shape and color selectors for the data points.
    /// </summary>
    public abstract class GraphTabVM : TabVM, ITabVMSettings, IGraphTabVM
    {
        #region Variables

        GraphRange _customRangeX = GraphRange.Default;
        protected GraphRange _customRangeY = GraphRange.Default;
        protected GraphRange _autoRangeX = GraphRange.Default;
        protected GraphRange _autoRangeY = GraphRange.Default;
        bool _autoScale = true;
        ColumnVM _columnX;
        ColumnVM _columnY;
        AxisDataType _axisType;

        #endregion

        #region Properties and Indexers

        /// <summary>
        /// Gets the type of graph for this TabVM to create
        /// </summary>
        public abstract GraphType GraphType { get; set; }

        /// <summary>
        /// Gets whether this tab should use the Highlight coloring and shapes, or whether user settings should be used
        /// </summary>
        public bool IsDefault { get; private set; }

        /// <summary>
        /// VM that contains all the data and logic
        /// </summary>
        public ITableVM Table { get; private set; }

        /// <summary>
        /// Gets the automatically determined X range
        /// </summary>
        public GraphRange AutoRangeX
        {
            get { return _autoRangeX; }
        }

        /// <summary>
        /// Gets the automatically determined Y range
        /// </summary>
        public GraphRange AutoRangeY
        {
            get { return _autoRangeY; }
        }

        public GraphRange CustomRangeX
        {
            get { return _customRangeX; }
        }

        public GraphRange CustomRangeY
        {
            get { return _customRangeY; }
        }

        public GraphRange RangeX
        {
            get { return _autoScale ? _autoRangeX : _customRangeX; }
        }

        public GraphRange RangeY
        {
            get { return _autoScale ? _autoRangeY : _customRangeY; }
        }

        /// <summary>
        /// Gets the Column used as the X Axis
        /// </summary>
        public ColumnVM ColumnX
        {
            get { return _columnX; }
            protected set
            {
                _columnX = value;
                OnPropertyChanged("ColumnX");
            }
        }

        /// <summary>
        /// Gets the column used as the Y Axis
        /// </summary>
        public ColumnVM ColumnY
        {
            get { return _columnY; }
            protected set
            {
                _columnY = value;
                OnPropertyChanged("ColumnY");
            }
        }

        /// <summary>
        /// Gets the view model used to determine the shape of the datapoints
        /// </summary>
        public ShapePickerVM ShapePicker { get; private set; }

        /// <summary>
        /// Gets the view model used to determine the color of datapoints.
        /// </summary>
        public ColorPickerVM ColorPicker { get; private set; }

        /// <summary>
        /// Gets or sets whether to autoscale the graph.
        /// </summary>
        public bool AutoScale
        {
            get
            {
                return _autoScale;
            }
            set
            {
                if (_autoScale == value)
                {
                    return;
                }

                _autoScale = value;
                OnPropertyChanged("AutoScale", "RangeX", "RangeY");
            }
        }

        /// <summary>
        /// Gets the command to set the scaling for the graph
        /// </summary>
        public ICommand SetScaleCommand { get; private set; }

        //Used to for scatter tab to select between Allele and Contrasts for axis scaling.
        public bool IsDataAxisTypeVisable { get; set; }

        /// <summary>
        /// Logic to use for graphing Axies
        /// </summary>
        public AxisDataType AxisType
        {
            get { return _axisType; }
            set
            {
                if (_axisType == value) { return; }
                _axisType = value;

                if (_axisType == AxisDataType.Allele)
                {
                    UpdateAutoScale();
                }
            }
        }

        /// <summary>
        /// Gets whether the selected columns are valid for the current graph type.
        /// </summary>
        public bool IsGraphValid
        {
            get
            {
                return _isGraphValid;
            }
            private set
            {
                _isGraphValid = value;
                OnPropertyChanged("IsGraphValid");
            }
        }
        bool _isGraphValid;

        /// <summary>
        /// Gets whether to refresh the shape/color attribute of the 3D chart
        /// </summary>
        public int RefreshFlag
        {
            get { return _refreshFlag; }
            protected internal set
            {
                _refreshFlag = value;
                OnPropertyChanged("RefreshFlag");
            }
        }
        int _refreshFlag;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphTabVM"/> class.
        /// </summary>
        protected GraphTabVM(string tabName, ITableVM table, ColumnVM columnX, ColumnVM columnY,
                            ShapePickerVM shapePicker, ColorPickerVM colorPicker, bool isDefault)
            : base(tabName)
        {
            IsDefault = isDefault;
            ColumnX = columnX;
            ColumnY = columnY;

            SetScaleCommand = new GenericCommand(SetScaleSettings, true);

            if (shapePicker != null)
            {
                ShapePicker = shapePicker;
                ShapePicker.Initialize();
                ShapePicker.ShapeColumnChanged += ShapePicker_ShapeColumnChanged;
            }

            if (colorPicker != null)
            {
                ColorPicker = colorPicker;
                ColorPicker.Initialize();
                ColorPicker.ColorPropertyChanged += ColorPicker_ColorPropertyChanged;
            }

            _isGraphValid = GraphHelper.IsGraphColumnsValid(GraphType, ColumnX, ColumnY);
            Table = table;
            if (table == null) { return; }
            Table.ColumnsUpdated += Table_ColumnsUpdated;
            Table.Collection.CollectionChanged += Table_CollectionChanged;
            Table.Collection.SelectionChanged += Table_SelectionChanged;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Displays a window to edit the scale of the charts.
        /// </summary>
        void SetScaleSettings()
        {
            ScaleSettingDialog dialog = new ScaleSettingDialog(new GraphTabScaleSettingsInfo(this));
            string windowTitle = "Scale Settings";
            IsDataAxisTypeVisable = false;
            //It is possible to change the parent tab, after the controll is initialized,  changing the controll type.
            //So the GraphType needs to be check when the controll is initialized and again before the changes are saved.
            if (this.GraphType == GraphType.ScatterPlot)
            {
                windowTitle = "Graph Configuration";
            }

            if (!Table.DialogService.ShowDialog(windowTitle, dialog, DialogButtons.OKCancel, 300, 250, true, true, false)) 
            { return; }

            AutoScale = dialog.ScaleSettings.AutoScale;

            if (!AutoScale)
            {
                SetRange(dialog.ScaleSettings.RangeX.GetRange(), dialog.ScaleSettings.RangeY.GetRange(), false);
            }
        }
        
        /// <summary>
        /// Logic to determine whether to set the autoscale range or the user input (determined by <paramref name="autoScaleRange"/>.
        /// </summary>
        protected virtual void SetRange(GraphRange rangeX, GraphRange rangeY, bool autoScaleRange)
        {
            GraphRange finalRangeX = EnsureLengthAtLeast(rangeX, .004);
            GraphRange finalRangeY = EnsureLengthAtLeast(rangeY, .004);

            if (autoScaleRange)
            {
                if (_autoRangeX == finalRangeX && _autoRangeY == finalRangeY)
                {
                    return;
                }

                _autoRangeX = finalRangeX;
                _autoRangeY = finalRangeY;
            }
            else
            {
                if (_customRangeX == finalRangeX && _customRangeY == finalRangeY)
                {
                    return;
                }

                _customRangeX = finalRangeX;
                _customRangeY = finalRangeY;
            }

            if (autoScaleRange == _autoScale)
            {
                OnPropertyChanged("RangeX", "RangeY");
            }
        }

        /// <summary>
        /// Extends range to be at least minLength. If range is greater than minLength, it is returned unmodified.
        /// If it is less than minLength, it is extended out axis the same amount on each end.
        /// </summary>
        static GraphRange EnsureLengthAtLeast(GraphRange range, double minLength)
        {
            if (range.Length > minLength)
            {
                return range;
            }

            double center = range.Min + range.Length / 2;

            center = Math.Round(center, 3);

            return new GraphRange(center - (minLength / 2.0), center + (minLength / 2.0));
        }

        /// <summary>
        /// Occurs when the TableVM's selection property changes
        /// </summary>
        void Table_SelectionChanged(object sender, EventArgs e)
        {
            OnTableSelectionChanged();
        }

        protected virtual void OnTableSelectionChanged()
        {
        }

        /// <summary>
        /// Logic to determine the range of values to return. This should take into account anything that could change
        /// the size of the underlying values (datapoints, columns, selected rows, etc)
        /// </summary>
        protected virtual void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            rangeX = GraphRange.Default;
            rangeY = GraphRange.Default;
        }
        /// <summary>
        /// Occurs when columns collection is modified.
        /// </summary>
        void Table_ColumnsUpdated(object sender, EventArgs e)
        {
            bool columnUpdated = false;
            if (ColumnX != null && !Table.AllColumns.Any(c => c == ColumnX))
            {
                ColumnX = Table.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals(ColumnX.ColumnKey, StringComparison.OrdinalIgnoreCase));
                columnUpdated = true;
            }

            if (ColumnY != null && !Table.AllColumns.Any(c => c == ColumnY))
            {
                ColumnY = Table.AllColumns.FirstOrDefault(c => c.ColumnKey.Equals(ColumnY.ColumnKey, StringComparison.OrdinalIgnoreCase));
                columnUpdated = true;
            }

            if (columnUpdated)
            {
                OnColumnUpdatedOrRemoved();
            }
        }
        protected virtual void OnColumnUpdatedOrRemoved()
        {
            IsGraphValid = GraphHelper.IsGraphColumnsValid(GraphType, ColumnX, ColumnY);
        }

        /// <summary>
        /// Occurs when the items in the result model get updated.
        /// </summary>
        void Table_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnTableCollectionChanged();
        }

        /// <summary>
        /// Logic applied when the Table Collection firest it's CollectionChanged event.
        /// </summary>
        protected virtual void OnTableCollectionChanged()
        {
            UpdateAutoScale();
        }

        /// <summary>
        /// Updates the range to auto-scale.
        /// </summary>
        protected internal void UpdateAutoScale()
        {
            GraphRange rangeX, rangeY;

            GetAutoScaleRange(out rangeX, out rangeY);

            SetRange(rangeX, rangeY, true);
        }

        /// <summary>
        /// Occurs when the Color VM's color or color option changes
        /// </summary>
        void ColorPicker_ColorPropertyChanged(object sender, EventArgs e)
        {
            OnColorChanged();
        }

        /// <summary>
        /// Occurs when the Shape VMs shape changes
        /// </summary>
        void ShapePicker_ShapeColumnChanged(object sender, EventArgs e)
        {
            OnShapeChanged();
        }

        protected virtual void OnColorChanged()
        {
            RefreshFlag++;
        }

        protected virtual void OnShapeChanged()
        {
            RefreshFlag++;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the settings from the given setting instance. Only valid for GraphTabVMs.
        /// </summary>
        /// <param name="settings">Settings to be applied.</param>
        public virtual void ApplySettings(GraphSettings settings)
        {
            IsDataAxisTypeVisable = false;
            // Apply the base settings specific to graph tabs.
            // Ignore if the settings GraphType does not match
            if (settings == null || settings.GraphType != GraphType) { return; }

            if (!String.IsNullOrWhiteSpace(settings.TabName))
            {
                TabName = settings.TabName;
            }

            if (ShapePicker != null && !String.IsNullOrWhiteSpace(settings.ShapeSetting))
            {
                ShapePicker.ShapeColumn = ShapePicker.Columns.Where(c => c.Item2 != null).Select(c => c.Item2)
                                                   .Where(c => c.ColumnKey == settings.ShapeSetting).FirstOrDefault();
            }

            if (ColorPicker != null && !String.IsNullOrWhiteSpace(settings.ColorSetting))
            {
                ColorPicker.ApplySettings(settings.ColorSetting);
            }

            ScaleSettings scaleSettings = ScaleSettings.Deserialize(settings.ScaleSetting);

            if (scaleSettings == null) { return; }

            AutoScale = scaleSettings.AutoScale;
            if(GraphType == GraphType.ScatterPlot)
            {
                AxisType = scaleSettings.AxisType;
            }
            SetRange(scaleSettings.CustomRangeX, scaleSettings.CustomRangeY, false);
        }

        protected virtual GraphSettings CreateGraphSettings(string tabName, string columnX, string columnY, GraphType graphType, bool isDefault)
        {
            return new GraphSettings(tabName, columnX, columnY, graphType, isDefault);
        }

        /// <summary>
        /// Gets a settings instance
        /// </summary>
        /// <returns>A Graph Setting Instance</returns>
        public virtual GraphSettings GetGraphSettings()
        {
            GraphSettings settings = CreateGraphSettings(TabName, ColumnX?.ColumnKey, ColumnY?.ColumnKey, GraphType, IsDefault);
            settings.ShapeSetting = ShapePicker?.ShapeColumn?.ColumnKey;
            settings.ColorSetting = ColorPicker?.GetSettings();
            settings.ScaleSetting = GraphType == GraphType.ScatterPlot ?
                ScaleSettings.Serialize(new ScaleSettings(AutoScale, CustomRangeX, CustomRangeY, AxisType)) :
                ScaleSettings.Serialize(new ScaleSettings(AutoScale, CustomRangeX, CustomRangeY, GraphType));

            return settings;
        }

        #endregion

        #region Interable Settings

        /// <summary>
        /// Gets a key that relects the current graph settings. This is used for ImportSettings plugin. Two tabs with the same key (graph type and row keys)
        /// cannot be displayed in the same result model so only one of the tabs will be displayed.
        /// </summary>
        public string Key
        {
            get
            {
                string xKey = (ColumnX?.ColumnKey ?? String.Empty).Replace(" ", String.Empty).Trim();
                string yKey = (ColumnY?.ColumnKey ?? String.Empty).Replace(" ", String.Empty).Trim();

                return $".{GraphType}.{xKey}_{yKey}";
            }
        }

        #endregion
        #region IDisposable Members

        protected override void OnDispose()
        {
            if (ShapePicker != null)
            {
                ShapePicker.ShapeColumnChanged -= ShapePicker_ShapeColumnChanged;
                ShapePicker.Dispose();
                ShapePicker = null;
            }

            if (ColorPicker != null)
            {
                ColorPicker.ColorPropertyChanged -= ColorPicker_ColorPropertyChanged;
                ColorPicker.Dispose();
                ColorPicker = null;
            }

            if (Table != null)
            {
                Table.ColumnsUpdated -= Table_ColumnsUpdated;
                Table.Collection.CollectionChanged -= Table_CollectionChanged;
                Table.Collection.SelectionChanged -= Table_SelectionChanged;
                Table = null;
            }

            base.OnDispose();
        }

        #endregion

        #region IGraphTabVM Members

        string IGraphTabVM.TabName
        {
            get
            {
                return TabName;
            }
            set
            {
                TabName = value;
            }
        }

        #endregion
        /// <summary>
        /// Settings used to determine the scale on a graph
        /// </summary>
        [Serializable]
        private class ScaleSettings
        {
            /// <summary>
            /// Determines whether auto scale is enabled
            /// </summary>
            public bool AutoScale { get; set; }

            /// <summary>
            /// The X range for custom range
            /// </summary>
            public GraphRange CustomRangeX { get; set; }

            /// <summary>
            /// The Y range for custom range
            /// </summary>
            public GraphRange CustomRangeY { get; set; }

            /// <summary>
            /// Gets or sets the limit for graphing that should be used
            /// </summary>
            public AxisDataType AxisType { get; set; }

            public ScaleSettings() { }

            /// <summary>
            /// Initializes a new instance of the <see cref="ScaleSettings"/> class.
            /// </summary>
            public ScaleSettings(bool autoScale, GraphRange rangeX, GraphRange rangeY, GraphType graphType)
            {
                this.AutoScale = autoScale;
                CustomRangeX = rangeX;
                CustomRangeY = rangeY;
                
                //Make sure that the axis type is set when we recive older session settings with out the AxisType.
                if(graphType == GraphType.ScatterPlot)
                {
                    AxisType = AxisDataType.SizeContrast;
                }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ScaleSettings"/> class.
            /// </summary>
            public ScaleSettings(bool autoScale, GraphRange rangeX, GraphRange rangeY, AxisDataType axisType)
            {
                this.AutoScale = autoScale;
                CustomRangeX = rangeX;
                CustomRangeY = rangeY;
                AxisType = axisType;
            }

            /// <summary>
            /// Serializes the settings instance to a string which can be stored in the settings file
            /// </summary>
            /// <param name="settings">The settings to serialize</param>
            /// <returns>A serialized string, null if there is nothing to serialize</returns>
            public static string Serialize(ScaleSettings settings)
            {
                if (settings == null) { return null; }

                BinaryFormatter formatter = new BinaryFormatter();

                using (MemoryStream stream = new MemoryStream())
                {
                    formatter.Serialize(stream, settings);
                    return Utils.EncodeBytes(stream.ToArray());
                }
            }

            /// <summary>
            /// Deserialzies a settings instance from a string
            /// </summary>
            /// <param name="settingString">The serialized string</param>
            /// <returns>ScaleSettings instance, null if not deserialized successfully</returns>
            public static ScaleSettings Deserialize(string settingString)
            {
                if (String.IsNullOrWhiteSpace(settingString)) { return null; }

                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new ScaleSettingsBinder();

                try
                {
                    using (MemoryStream stream = new MemoryStream(Utils.DecodeBytes(settingString)))
                    {
                        return formatter.Deserialize(stream) as ScaleSettings;
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Restricts the types that may be read back from stored scale settings
        /// </summary>
        private sealed class ScaleSettingsBinder : SerializationBinder
        {
            static readonly Type[] AllowedTypes =
            {
                typeof(ScaleSettings), typeof(GraphRange), typeof(AxisDataType), typeof(bool), typeof(int),
                typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(string)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                string simpleName = new AssemblyName(assemblyName).Name;
                Type allowed = AllowedTypes.FirstOrDefault(t => t.FullName == typeName && t.Assembly.GetName().Name == simpleName);
                if (allowed == null)
                {
                    throw new SerializationException("Unexpected type in scale settings.");
                }
                return allowed;
            }
        }

    }
}
