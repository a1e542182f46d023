/*
 * A plotted object that draws one horizontal line at a fixed value across the rendered bar range
 * of a pane and labels that value in the pane margin. It reports that value as both its highest
 * and lowest at every bar, and it never reports the mouse as over it.
 */
using System.Windows.Media;
using System.Windows.Shapes;


using Tellevex.WealthLab.Chart.UserControls;
using System.Windows;

using System.Windows.Controls;

namespace Tellevex.WealthLab.Chart.Models
{
    public class PlottedHorizontalLine : PlottedObject
    {
        public PlottedHorizontalLine(double value, Color color, double width = 1)
        {
            Color = color;
            Value = value;
            Width = width;
        }

        public double Value { get; set; }
        public Color Color { get; set; }
        public double Width { get; set; }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            var line = new Line();
            line.X1 = ChartHost.ConvertBarToX(startBar);
            // Both ends share this single y, so the line is flat. The x ends come from the chart
            // host's bar-to-x mapping.
            line.Y1 = pane.ConvertValueToY(Value);
            line.X2 = ChartHost.ConvertBarToX(endBar);
            line.Y2 = line.Y1;
            line.Stroke = new SolidColorBrush(Color);
            line.StrokeThickness = Width;
            
            // The line is placed by X1/Y1/X2/Y2, so its canvas offset stays at the origin.
            Canvas.SetLeft(line, 0);
            Canvas.SetTop(line, 0);
            pane.AddElement(line);
            pane.AddMarginLabel(Value, new SolidColorBrush(Color));
        }

        public override double GetHighestValue(int bar)
        {
            return Value;
        }

        public override double GetLowestValue(int bar)
        {
            return Value;
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            return false;
        }
    }
}
