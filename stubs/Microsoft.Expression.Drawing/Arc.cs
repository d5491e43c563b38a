// Stands in for the Arc shape of the Blend SDK's Microsoft.Expression.Drawing assembly (XAML
// namespace http://schemas.microsoft.com/expression/2010/drawing): a ring segment from StartAngle
// to EndAngle (degrees, clockwise from the top) of ArcThickness pixels, drawn inside the shape's
// bounds.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Media")]

namespace Microsoft.Expression.Media
{
    /// <summary>
    /// Only Pixel exists here. The Blend SDK's UnitType also has Percent, which this stub cannot
    /// pass to ArcThicknessUnit.
    /// </summary>
    public enum UnitType
    {
        Pixel
    }
}

namespace Microsoft.Expression.Shapes
{
    using Microsoft.Expression.Drawing.Core;
    using Microsoft.Expression.Media;

    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register("ArcThickness", typeof(double), typeof(Arc),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ArcThicknessUnitProperty = DependencyProperty.Register("ArcThicknessUnit", typeof(UnitType), typeof(Arc),
            new FrameworkPropertyMetadata(UnitType.Pixel, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle { get { return (double)GetValue(StartAngleProperty); } set { SetValue(StartAngleProperty, value); } }
        public double EndAngle { get { return (double)GetValue(EndAngleProperty); } set { SetValue(EndAngleProperty, value); } }
        public double ArcThickness { get { return (double)GetValue(ArcThicknessProperty); } set { SetValue(ArcThicknessProperty, value); } }
        public UnitType ArcThicknessUnit { get { return (UnitType)GetValue(ArcThicknessUnitProperty); } set { SetValue(ArcThicknessUnitProperty, value); } }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Rect bounds = new Rect(0, 0, Math.Max(ActualWidth, 0), Math.Max(ActualHeight, 0));
                double radius = Math.Min(bounds.Width, bounds.Height) / 2;
                return ArcGeometry.Build(bounds, StartAngle, EndAngle, Math.Max(0, Math.Min(ArcThickness, radius)));
            }
        }
    }
}

namespace Microsoft.Expression.Drawing.Core
{
    public static class ArcGeometry
    {
        /// <summary>The ring segment inside bounds; a full turn or more gives a closed ring.</summary>
        public static Geometry Build(Rect bounds, double startAngle, double endAngle, double thickness)
        {
            double sweep = endAngle - startAngle;
            Point center = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            double rx = bounds.Width / 2, ry = bounds.Height / 2;
            if (rx <= 0 || ry <= 0 || sweep == 0)
            {
                return Geometry.Empty;
            }
            if (Math.Abs(sweep) >= 360)
            {
                GeometryGroup ring = new GeometryGroup { FillRule = FillRule.EvenOdd };
                ring.Children.Add(new EllipseGeometry(center, rx, ry));
                if (thickness > 0 && thickness < Math.Min(rx, ry))
                {
                    ring.Children.Add(new EllipseGeometry(center, rx - thickness, ry - thickness));
                }
                return ring;
            }
            bool large = Math.Abs(sweep) > 180;
            SweepDirection outward = sweep > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            SweepDirection inward = sweep > 0 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(PointAt(center, rx, ry, startAngle), true, true);
                context.ArcTo(PointAt(center, rx, ry, endAngle), new Size(rx, ry), 0, large, outward, true, false);
                double irx = rx - thickness, iry = ry - thickness;
                if (thickness > 0 && irx > 0 && iry > 0)
                {
                    context.LineTo(PointAt(center, irx, iry, endAngle), true, false);
                    context.ArcTo(PointAt(center, irx, iry, startAngle), new Size(irx, iry), 0, large, inward, true, false);
                }
                else
                {
                    context.LineTo(center, true, false);
                }
            }
            geometry.Freeze();
            return geometry;
        }

        private static Point PointAt(Point center, double rx, double ry, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(center.X + rx * Math.Sin(radians), center.Y - ry * Math.Cos(radians));
        }
    }
}
