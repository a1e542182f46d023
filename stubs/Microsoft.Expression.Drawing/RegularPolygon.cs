// Stand-in for an outside library: the Blend SDK's Microsoft.Expression.Drawing
// (namespace Microsoft.Expression.Shapes). Only the RegularPolygon shape that the program tests
// click sources against is held.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    /// <summary>
    /// A polygon with PointCount equal sides, inscribed in the ellipse that fills the shape's
    /// bounds, with its first corner at the top.
    /// </summary>
    public sealed class RegularPolygon : Shape
    {
        public static readonly DependencyProperty PointCountProperty =
            DependencyProperty.Register("PointCount", typeof(double), typeof(RegularPolygon),
                new FrameworkPropertyMetadata(6.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double PointCount
        {
            get { return (double)GetValue(PointCountProperty); }
            set { SetValue(PointCountProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Fewer than three corners give no area, so at least a triangle is drawn.
                var count = Math.Max(3, (int)Math.Round(PointCount));
                var thickness = StrokeThickness;
                var width = Math.Max(0, RenderSize.Width - thickness);
                var height = Math.Max(0, RenderSize.Height - thickness);
                var center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);

                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    for (var i = 0; i < count; i++)
                    {
                        var angle = 2 * Math.PI * i / count - Math.PI / 2;
                        var corner = new Point(center.X + Math.Cos(angle) * width / 2, center.Y + Math.Sin(angle) * height / 2);
                        if (i == 0)
                        {
                            context.BeginFigure(corner, true, true);
                        }
                        else
                        {
                            context.LineTo(corner, true, true);
                        }
                    }
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
