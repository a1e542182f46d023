#region Using Directives

using System;
using System.Windows;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System.Windows.Controls;

#endregion

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    /// <summary>
    /// Drawing object that creates a Ellipse
    /// </summary>
    public class CdoEllipse : CDORectangle
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CdoEllipse"/> class.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="startPointTime">The starting point.</param>
        /// <param name="startPointValue">The starting point value.</param>
        /// <param name="endPointTime">The end point.</param>
        /// <param name="endPointValue">The end point value.</param>
        public CdoEllipse(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime,
                          double endPointValue)
            : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Renders the drawing object on the specified bar range using the specified pane.
        /// </summary>
        /// <param name="startBar">The start bar.</param>
        /// <param name="endBar">The end bar.</param>
        /// <param name="pane">The pane.</param>
        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // The ellipse is a new shape on every render; the hover frame is a rectangle around
            // it.
            _ellipse = new System.Windows.Shapes.Ellipse();

            if (Transparency < 0)
                Transparency = 0;
            if (Transparency >= 100)
                _ellipse.Fill = null;
            else
            {
                // Uses the same alpha mapping as the rectangle; for example, 80 gives 255 - 204 =
                // 51.
                var opacity = (byte)(255 - (Transparency / 100.0) * 255);
                _ellipse.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(opacity, Color.R, Color.G, Color.B));
            }

            // render the Ellipse
            ApplyLineStyle(_ellipse);

            // update the Ellipse position
            Update();

            // set a high ZIndex so it will show up on top of all candles
            Panel.SetZIndex(_ellipse, 1000);

            // add the element to the pane
            pane.AddElement(_ellipse);
        }

        /// <summary>
        /// Updates the position of the element.
        /// </summary>
        public override void Update()
        {
            if (_ellipse == null)
                return;

            // The handles are ordered by bar so that x1 is the left edge of the bounding box.
            ChartDrawingObjectHandle start = BaseHandle.Bar < EndHandle.Bar ? BaseHandle : EndHandle;
            ChartDrawingObjectHandle end = start == BaseHandle ? EndHandle : BaseHandle;
           
            int barIndex = start.Bar;
            double barValue = start.Value;
            int handleIndex = end.Bar;
            double handleValue = end.Value;

            // use the ClipLinePoints method to restrict the points onto the visible bar range of the chart
            // if the result is false, that means the line will not be visible so we don't need to render it
            if (!ClipLinePoints(ref barIndex, ref barValue, ref handleIndex, ref barValue))
                return;
            if (!ClipLinePoints(ref barIndex, ref handleValue, ref handleIndex, ref handleValue))
                return;

            double x1 = ChartHost.ConvertBarToX(barIndex);
            double y1 = Pane.ConvertValueToY(barValue);
            double x2 = ChartHost.ConvertBarToX(handleIndex);
            double y2 = Pane.ConvertValueToY(handleValue);

            // Screen Y grows downward, so the smaller Y is the top of the bounding box.
            if (y1 > y2)
            {
                double t = y1;
                y1 = y2;
                y2 = t;
            }

            // The ellipse fills the box between the two handles, so the handles are corners of the
            // box rather than points on the curve.
            _ellipse.Width = Math.Abs(x2 - x1);
            _ellipse.Height = Math.Abs(y2 - y1);
            // set the top left corner of the ellipse
            Canvas.SetLeft(_ellipse, x1);
            Canvas.SetTop(_ellipse, y1);

            if (HoverEffectVisible)
                CreateHoverLine();
            UpdateHoverLine();
        }

        /// <summary>
        /// Creates the hover line.
        /// </summary>
        protected override void CreateHoverLine()
        {
            // The hover outline is a rectangle, so hovering highlights the bounding box rather
            // than the curve.
            if (_hoverRect == null)
            {
                HoverEffectVisible = true;
                _hoverRect = new Rectangle();
                _hoverRect.Opacity = 0.5;
                _hoverRect.Stroke = _ellipse.Stroke;
                _hoverRect.StrokeThickness = 6;
                Panel.SetZIndex(_hoverRect, 1001);
                UpdateHoverLine();
            }

            if (!Pane.mainCanvas.Children.Contains(_hoverRect))
                Pane.AddElement(_hoverRect);
        }

        /// <summary>
        /// Destroys the hover line.
        /// </summary>
        protected override void DestroyHoverLine()
        {
            if (_hoverRect != null)
            {
                HoverEffectVisible = false;
                Pane.mainCanvas.Children.Remove(_hoverRect);
                _hoverRect = null;
            }
        }

        /// <summary>
        /// Updates the hover line.
        /// </summary>
        protected override void UpdateHoverLine()
        {
            if (_ellipse == null)
                return;

            if (_hoverRect == null)
                return;

            // A 3-pixel margin on each side centres the 6-pixel stroke on the bounding box.
            Canvas.SetLeft(_hoverRect, Canvas.GetLeft(_ellipse) - 3);
            Canvas.SetTop(_hoverRect, Canvas.GetTop(_ellipse) - 3);
            _hoverRect.Width = _ellipse.Width + 6;
            _hoverRect.Height = _ellipse.Height + 6;
        }

        #endregion

        #region Protected Data

        private Ellipse _ellipse;

        private Rectangle _hoverRect;

        #endregion
    }
}
