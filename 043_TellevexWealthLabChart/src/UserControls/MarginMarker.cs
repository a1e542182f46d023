using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// The value tag drawn in a pane's right margin at the height of a series' last value: the
    /// value on a box of the series' color, with the time of the data as tooltip.
    /// </summary>
    public class MarginMarker : Border
    {
        private readonly TextBlock _text = new TextBlock { FontSize = 10, Padding = new Thickness(2, 0, 2, 0) };

        public MarginMarker()
        {
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(2);
            Child = _text;
        }

        public Brush Foreground
        {
            get { return _text.Foreground; }
            set { _text.Foreground = value; }
        }

        public string Text
        {
            get { return _text.Text; }
            set { _text.Text = value; }
        }

        public object TooltipContent
        {
            get { return ToolTip; }
            set { ToolTip = value; }
        }
    }
}
