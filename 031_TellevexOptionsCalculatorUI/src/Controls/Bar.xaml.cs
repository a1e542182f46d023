/*
 * Draws one price bar from three lines in a single color, each with a stroke a fifth of the bar
 * width: a vertical line spanning the full bar height at the horizontal center, an open tick
 * running from the center to the left edge and a close tick running from the center to the right
 * edge. The constructor sets all of this geometry and then stores the supplied tooltip in a
 * dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.UI.Controls
{

    public partial class Bar : UserControl
    {
        /// <summary>
        /// openAt and closesAt are vertical offsets from the top of the bar, in the same units as
        /// barHeight. For example, barWidth 10 gives strokes 2 thick with every line starting at x
        /// 5, the open tick ending at x 0 and the close tick ending at x 10.
        /// </summary>
        public Bar(double barHeight, double barWidth, double closesAt, double openAt, Color color, HistoryTooltip lbl)
        {
            InitializeComponent();

            HighLowLine.Stroke = new SolidColorBrush(color);
            HighLowLine.StrokeThickness = barWidth/5.0;
            HighLowLine.X1 = barWidth/2.0;
            HighLowLine.Y1 = 0.0;
            HighLowLine.X2 = barWidth/2.0;
            HighLowLine.Y2 = barHeight;

            OpenLine.Stroke = new SolidColorBrush(color);
            OpenLine.StrokeThickness = barWidth/5.0;
            OpenLine.X1 = barWidth/2.0;
            OpenLine.Y1 = openAt;
            OpenLine.X2 = 0.0;
            OpenLine.Y2 = openAt;

            CloseLine.Stroke = new SolidColorBrush(color);
            CloseLine.StrokeThickness = barWidth/5.0;
            CloseLine.X1 = barWidth/2.0;
            CloseLine.Y1 = closesAt;
            CloseLine.X2 = barWidth;
            CloseLine.Y2 = closesAt;

            Tooltip = lbl;
        }

        public static readonly DependencyProperty TooltipProperty =
            DependencyProperty.Register("Tooltip", typeof (HistoryTooltip), typeof (Bar),
                                        new PropertyMetadata(OnTooltipPropertyChanged));

        public HistoryTooltip Tooltip
        {
            get
            {
                return (HistoryTooltip) GetValue(TooltipProperty);
            }
            set
            {
                SetValue(TooltipProperty, value);
            }
        }

        private static void OnTooltipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
