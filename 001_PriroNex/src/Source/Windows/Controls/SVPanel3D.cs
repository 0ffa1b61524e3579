using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace PriroNex
{
    /// <summary>
    /// A panel whose children lie on a plane (InternalWidth x InternalHeight, the panel's size when 0) seen in
    /// perspective, as a pool from the stands, with 8 or 10 lane stripes when LaneVisible says so. Its parts are the
    /// element's 3D fields: viewport3D (the template root), viewport2DVisual3D on the plane mesh, and meshControl, the
    /// 2D surface that holds the lanes and the children container.
    /// </summary>
    public class SVPanel3D : SVPanel
    {
        public static DependencyProperty InternalWidthProperty = DependencyProperty.Register("InternalWidth",
            typeof(double), typeof(SVPanel3D), new FrameworkPropertyMetadata(0.0, Plane_PropertyChanged));

        public static DependencyProperty InternalHeightProperty = DependencyProperty.Register("InternalHeight",
            typeof(double), typeof(SVPanel3D), new FrameworkPropertyMetadata(0.0, Plane_PropertyChanged));

        public static DependencyProperty LaneVisibleProperty = DependencyProperty.Register("LaneVisible",
            typeof(LaneVisible), typeof(SVPanel3D), new FrameworkPropertyMetadata(LaneVisible.NoLane, Plane_PropertyChanged));

        private static readonly ControlTemplate template3D = CreateTemplate();

        private bool disposed = false;
        private SVPanel3DProperty property;
        private Canvas lanes;

        public SVPanel3D()
        {
            Title = MultiLang.ml.ml_string(360, "Panel 3D");
            Template = template3D;
        }

        private static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(Viewport3D), "PART_Viewport3D");
            root.SetValue(UIElement.ClipToBoundsProperty, true);
            var template = new ControlTemplate(typeof(SVPanel3D)) { VisualTree = root };
            template.Seal();
            return template;
        }

        /// <summary>The 3D template is made by the constructor: pages do not save it.</summary>
        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            return dp != TemplateProperty && base.ShouldSerializeProperty(dp);
        }

        #region Property

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0.0)]
        [MergableProperty(false)]
        [Bindable(true)]
        public double InternalWidth
        {
            get { return (double)GetValue(InternalWidthProperty); }
            set { SetValue(InternalWidthProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(0.0)]
        [MergableProperty(false)]
        [Bindable(true)]
        public double InternalHeight
        {
            get { return (double)GetValue(InternalHeightProperty); }
            set { SetValue(InternalHeightProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(LaneVisible.NoLane)]
        [MergableProperty(false)]
        [Bindable(true)]
        public LaneVisible LaneVisible
        {
            get { return (LaneVisible)GetValue(LaneVisibleProperty); }
            set { SetValue(LaneVisibleProperty, value); }
        }

        private static void Plane_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVPanel3D panel = dobj as SVPanel3D;
            if (panel != null)
                panel.SetPlane();
        }
        #endregion

        #region 3D scene

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (disposed)
                return;

            viewport3D = GetTemplateChild("PART_Viewport3D") as Viewport3D;
            if (viewport3D == null)
                return;

            // the 2D surface: lane stripes under the children container (the element's Content)
            lanes = new Canvas();
            var presenter = new ContentPresenter();
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { Source = this });
            var surface = new Grid { ClipToBounds = true };
            surface.Children.Add(lanes);
            surface.Children.Add(presenter);
            meshControl = surface;

            mesh = new MeshGeometry3D
            {
                TextureCoordinates = new PointCollection { new Point(0, 0), new Point(0, 1), new Point(1, 1), new Point(1, 0) },
                TriangleIndices = new Int32Collection { 0, 1, 2, 0, 2, 3 }
            };
            var material = new DiffuseMaterial(Brushes.White);
            Viewport2DVisual3D.SetIsVisualHostMaterial(material, true);
            viewport2DVisual3D = new Viewport2DVisual3D { Geometry = mesh, Material = material, Visual = meshControl };

            viewport3D.Children.Clear();
            viewport3D.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
            viewport3D.Children.Add(viewport2DVisual3D);
            viewport3D.Camera = new PerspectiveCamera { FieldOfView = 60 };

            SetPlane();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (InternalWidth == 0 || InternalHeight == 0)
                SetPlane();
        }

        /// <summary>Lays the plane on the ground, puts the camera in front of it and above, and draws the lanes.</summary>
        private void SetPlane()
        {
            if (disposed || mesh == null)
                return;

            double w = InternalWidth > 0 ? InternalWidth : (ActualWidth > 0 ? ActualWidth : Width);
            double h = InternalHeight > 0 ? InternalHeight : (ActualHeight > 0 ? ActualHeight : Height);
            if (double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0)
                return;

            meshControl.Width = w;
            meshControl.Height = h;

            // texture (0,0) = top-left of the children = far left corner; the near edge lies on z = 0
            mesh.Positions = new Point3DCollection { new Point3D(-w / 2, 0, -h), new Point3D(-w / 2, 0, 0), new Point3D(w / 2, 0, 0), new Point3D(w / 2, 0, -h) };

            Point3D position = new Point3D(0, h * 0.6, w * 0.95);
            ((PerspectiveCamera)viewport3D.Camera).Position = position;
            ((PerspectiveCamera)viewport3D.Camera).LookDirection = new Point3D(0, 0, -h * 0.45) - position;

            lanes.Children.Clear();
            int count = LaneVisible == LaneVisible.Lane8 ? 8 : LaneVisible == LaneVisible.Lane10 ? 10 : 0;
            for (int i = 0; i < count; i++)
            {
                var lane = new Rectangle { Width = w, Height = h / count, Fill = new SolidColorBrush(i % 2 == 0 ? Color.FromArgb(60, 0, 90, 200) : Color.FromArgb(60, 0, 150, 230)), Stroke = Brushes.White, StrokeThickness = 2 };
                Canvas.SetTop(lane, i * h / count);
                lanes.Children.Add(lane);
            }
        }
        #endregion

        public override HierarchicalDataTemplate GetHierarchicalDataTemplate()
        {
            return (HierarchicalDataTemplate)Application.Current.FindResource("SVPanel3DItemTemplate");
        }

        public override object GetProperty()
        {
            if (property == null)
                property = new SVPanel3DProperty(this);
            return property;
        }

        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;
            if (meshControl is Grid && Dispatcher.CheckAccess())
                ((Grid)meshControl).Children.Clear();
            lanes = null;

            if (property != null)
                property.Dispose();
            property = null;

            base.Dispose();
        }
    }
}
