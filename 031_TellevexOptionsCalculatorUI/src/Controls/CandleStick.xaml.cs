/*
 * Draws a candlestick in one color. A filled rectangle body is offset bodyStartsAt from the top,
 * and a vertical shadow line centered on the body width runs from 0 down to shadowHeight.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Tellevex.OptionsCalculator.UI.Controls
{
    public partial class CandleStick : UserControl
    {
        public CandleStick(double bodyHeight, double bodyWidth, double bodyStartsAt, double shadowHeight, double shadowWidth, Color color)
        {
            InitializeComponent();

            Body.Stroke = new SolidColorBrush(color);
            // The body outline uses the shadow width, so its edge is as thick as the shadow line.
            Body.StrokeThickness = shadowWidth;
            Body.Fill = new SolidColorBrush(color);
            Body.Height = bodyHeight;
            Body.Width = bodyWidth;

            Canvas.SetTop(Body, bodyStartsAt);
            Canvas.SetLeft(Body, 0);

            Shadow.Stroke = new SolidColorBrush(color);
            Shadow.StrokeThickness = shadowWidth;
            Shadow.X1 = bodyWidth/2.0;
            Shadow.Y1 = 0.0;
            Shadow.X2 = bodyWidth/2.0;
            Shadow.Y2 = shadowHeight;
        }
    }
}
