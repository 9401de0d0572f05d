// Stand-in for HelixToolkit.Wpf's HelixViewport3D (the 3D viewport control of the Helix Toolkit,
// which no registry here serves): a plain WPF Viewport3D that shows the Visual3D items of its
// ItemsSource under a perspective camera and two lights; ZoomExtents places the camera so that
// all items fit in view. Only the members that the PCA view uses.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    public class HelixViewport3D : ItemsControl
    {
        private const string PartViewport = "PART_Viewport";
        private readonly ModelVisual3D _lights;
        private Viewport3D _viewport;

        public HelixViewport3D()
        {
            Camera = new PerspectiveCamera(new Point3D(0, 0, 10), new Vector3D(0, 0, -10), new Vector3D(0, 1, 0), 45);
            _lights = new ModelVisual3D
            {
                Content = new Model3DGroup
                {
                    Children =
                    {
                        new AmbientLight(Color.FromRgb(64, 64, 64)),
                        new DirectionalLight(Colors.White, new Vector3D(-1, -1, -1))
                    }
                }
            };
            var viewportFactory = new FrameworkElementFactory(typeof(Viewport3D), PartViewport);
            Template = new ControlTemplate(typeof(HelixViewport3D)) { VisualTree = viewportFactory };
        }

        public PerspectiveCamera Camera { get; }

        public Viewport3D Viewport => _viewport;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _viewport?.Children.Clear();
            _viewport = GetTemplateChild(PartViewport) as Viewport3D;
            if (_viewport == null) return;
            _viewport.Camera = Camera;
            SyncChildren();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            SyncChildren();
        }

        private void SyncChildren()
        {
            if (_viewport == null) return;
            _viewport.Children.Clear();
            _viewport.Children.Add(_lights);
            foreach (var item in Items)
            {
                if (item is Visual3D visual) _viewport.Children.Add(visual);
            }
        }

        /// <summary>
        /// Moves the camera along its look direction so that the bounds of all items fit in the
        /// field of view.
        /// </summary>
        public void ZoomExtents()
        {
            var bounds = Rect3D.Empty;
            foreach (var item in Items)
            {
                if (item is Visual3D visual) bounds.Union(VisualTreeHelper.GetDescendantBounds(visual));
            }
            if (bounds.IsEmpty) return;

            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            var radius = Math.Sqrt(bounds.SizeX * bounds.SizeX + bounds.SizeY * bounds.SizeY + bounds.SizeZ * bounds.SizeZ) / 2;
            if (radius <= 0) radius = 1;
            var distance = radius / Math.Sin(Camera.FieldOfView / 2 * Math.PI / 180);
            var direction = Camera.LookDirection;
            direction.Normalize();
            Camera.LookDirection = direction * distance;
            Camera.Position = center - Camera.LookDirection;
        }
    }
}
