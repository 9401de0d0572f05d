using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using AGATHA_ResultViews.ColorManager;
using AGATHA_ResultViews.PcaGraph.Data;
using AGATHA_ResultViews.Table;
using AGATHA_ResultViews.Table.Row;
using AGATHA_Resources;

namespace AGATHA_ResultViews.PcaGraph
{
    /// <summary>
    /// A sample row as a PCA data point: its selection and its column values by column key.
    /// </summary>
    public class PcaRowDataPoint : IPcaGraphControlDataPointObject<RowVM>
    {
        private readonly ITableVM _table;

        public PcaRowDataPoint(RowVM row, ITableVM table)
        {
            Item = row;
            _table = table;
            row.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public RowVM Item { get; }

        public bool IsSelected => Item.IsSelected;

        public string GetAttributeValue(string attribute)
        {
            var column = _table?.AllColumns.FirstOrDefault(c => c.ColumnKey == attribute);
            string value = null;
            column?.GetStringValueRetriever().TryGetValue(Item, out value);
            return value;
        }
    }

    /// <summary>
    /// One drawn point of the PCA plot: its coordinates and the sample it stands for.
    /// </summary>
    public class PcaGraphDataPoint
    {
        public PcaGraphDataPoint(PcaPoint3D point, IPcaGraphControlDataPointObject<RowVM> tag)
        {
            Point = point;
            Tag = tag;
        }

        public PcaPoint3D Point { get; }

        public IPcaGraphControlDataPointObject<RowVM> Tag { get; }
    }

    /// <summary>
    /// View model of the 3-D PCA plot: one small cube per sample at its normalised PCA coordinates,
    /// coloured by the colour manager, and the selection of the sample table.
    /// </summary>
    public class PcaGraphControlViewModel : BaseVM
    {
        private const double PointSize = 0.15;
        private static readonly ConditionalWeakTable<ModelUIElement3D, PcaGraphDataPoint> DataPoints =
            new ConditionalWeakTable<ModelUIElement3D, PcaGraphDataPoint>();

        private readonly ITableVM _table;
        private List<Visual3D> _itemsObjects = new List<Visual3D>();
        private bool _menuVisible;

        public PcaGraphControlViewModel(ITableVM table)
        {
            _table = table;
        }

        public List<Visual3D> ItemsObjects
        {
            get => _itemsObjects;
            private set
            {
                _itemsObjects = value;
                OnPropertyChanged(nameof(ItemsObjects));
            }
        }

        public bool MenuVisible
        {
            get => _menuVisible;
            set => SetField(ref _menuVisible, value);
        }

        /// <summary>
        /// The sample behind a drawn point; null for items that are not sample points.
        /// </summary>
        public static PcaGraphDataPoint GetDataPoint(ModelUIElement3D element)
        {
            return element != null && DataPoints.TryGetValue(element, out var point) ? point : null;
        }

        /// <summary>
        /// Draws the rows at the points (same order); colorManager may be null for grey points.
        /// </summary>
        public void SetPoints(IReadOnlyList<RowVM> rows, IReadOnlyList<PcaPoint3D> points, ColorManagerVM colorManager)
        {
            var items = new List<Visual3D>();
            for (int i = 0; i < rows.Count && i < points.Count; i++)
            {
                var color = colorManager?.GetColor(rows[i]) ?? Colors.Gray;
                var element = new ModelUIElement3D
                {
                    Model = new GeometryModel3D(CreateCube(points[i].Point), new DiffuseMaterial(new SolidColorBrush(color)))
                };
                DataPoints.AddOrUpdate(element, new PcaGraphDataPoint(points[i], new PcaRowDataPoint(rows[i], _table)));
                items.Add(element);
            }
            ItemsObjects = items;
        }

        /// <summary>
        /// Selects the rows in the sample table, adding them to the current selection when
        /// addToSelection is set.
        /// </summary>
        public void SetSelection(List<RowVM> rows, bool addToSelection)
        {
            if (addToSelection)
                _table.Collection.AddToSelection(rows);
            else
                _table.Collection.SetSelection(rows);
        }

        private static MeshGeometry3D CreateCube(Point3D center)
        {
            var mesh = new MeshGeometry3D();
            double h = PointSize / 2;
            for (int i = 0; i < 8; i++)
            {
                mesh.Positions.Add(new Point3D(center.X + ((i & 1) == 0 ? -h : h), center.Y + ((i & 2) == 0 ? -h : h), center.Z + ((i & 4) == 0 ? -h : h)));
            }
            int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            foreach (var index in faces)
            {
                mesh.TriangleIndices.Add(index);
            }
            return mesh;
        }
    }
}
