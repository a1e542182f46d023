#region Using Directives
 using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
 using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.WealthLab.Chart.DrawingObjects;

#endregion

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    /// <summary>
    /// Drawing object that creates a Rectangle
    /// </summary>
    public class CDORectangle : CdoLineBased
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the transparency
        /// </summary>
        public int Transparency
        {
            // Starts at 50, giving a fill at roughly half opacity for new rectangles and ellipses.
            get { return _transparency; }
            set { _transparency = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CDORectangle"/> class.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="startPointTime">The starting point.</param>
        /// <param name="startPointValue">The starting point value.</param>
        /// <param name="endPointTime">The end point.</param>
        /// <param name="endPointValue">The end point value.</param>
        public CDORectangle(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue)
            : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Allows the Drawing Object to persist information
        /// </summary>
        /// <returns>
        /// Properties and values of the Drawing Object
        /// </returns>
        public override string Persist()
        {
            // Transparency is the last token, after the extend and snap flags.
            return HelperBase.Tokenize(Color, LineWidth, LineStyle, BaseHandle.Date, BaseHandle.BaseValue,
                                       EndHandle.Date, EndHandle.BaseValue, ExtendRight, ExtendLeft, SnapToPrice, Transparency);
        }

        /// <summary>
        /// Saves the parameters
        /// </summary>
        protected internal override void SaveParameters()
        {
            base.SaveParameters();

            // Saved together with the base parameters, so a later restore reverts both.
            _savedTransparency = Transparency;
        }

        /// <summary>
        /// Restores the saved parameters
        /// </summary>
        protected internal override void RestoreParameters()
        {
            base.RestoreParameters();

            Transparency = _savedTransparency;
        }

        /// <summary>
        /// Renders the drawing object on the specified bar range using the specified pane.
        /// </summary>
        /// <param name="startBar">The start bar.</param>
        /// <param name="endBar">The end bar.</param>
        /// <param name="pane">The pane.</param>
        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            _rect = new Rectangle();

            // Negative transparency is clamped to 0 and written back to the property.
            if (Transparency < 0)
                Transparency = 0;
            if (Transparency >= 100)
                _rect.Fill = null;
            else
            {
                // Maps transparency to alpha; the default of 50 gives a truncated alpha of 127.
                var opacity = (byte)(255 - (Transparency / 100.0) * 255);
                _rect.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(opacity, Color.R, Color.G, Color.B));
            }

            // render the Rectangle
            ApplyLineStyle(_rect);

            // update the Rectangle position
            Update();

            // set a high ZIndex so it will show up on top of all candles
            Panel.SetZIndex(_rect, 1000);

            // add the element to the pane
            pane.AddElement(_rect);
        }

        /// <summary>
        /// Updates the position of the element.
        /// </summary>
        public override void Update()
        {
            if (_rect == null)
                return;

            // The handles are ordered by bar, so the rectangle is laid out left to right whichever
            // way it was drawn.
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

            // After clipping, the bar and value corners are converted to pixels; the rectangle is
            // set by its top-left corner plus a width and height.
            double x1 = ChartHost.ConvertBarToX(barIndex);
            double y1 = Pane.ConvertValueToY(barValue);
            double x2 = ChartHost.ConvertBarToX(handleIndex);
            double y2 = Pane.ConvertValueToY(handleValue);

            // Screen Y grows downward, so the smaller Y is the top edge whichever handle holds the
            // higher price.
            if (y1 > y2)
            {
                double t = y1;
                y1 = y2;
                y2 = t;
            }

            // Width and height take absolute values because a Rectangle's size cannot be negative.
            _rect.Width = Math.Abs(x2 - x1);
            _rect.Height = Math.Abs(y2 - y1);
            // set the top left corner of the rectangle
            Canvas.SetLeft(_rect, x1);
            Canvas.SetTop(_rect, y1);

            if (HoverEffectVisible)
                CreateHoverLine();
            UpdateHoverLine();
        }

        /// <summary>
        /// Checks whether the user has selected this drawing object
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="bar">The bar.</param>
        /// <returns>
        /// True if the mouse is over the element; otherwise, false
        /// </returns>
        public override bool IsMouseOver(double x, double y, int bar)
        {
            // Handle indexes 0 and 1 pick the X and Y of the two corners; the four calls test the
            // bottom or top edge, the other edge, and the left and right sides.
            if (CheckMouseOver(0, 0, 1, 0, x, y, bar) || CheckMouseOver(0, 1, 1, 1, x, y, bar) 
                || CheckMouseOver(0, 0, 0, 1, x, y, bar) || CheckMouseOver(1, 0, 1, 1, x, y, bar))
            {
                CreateHoverLine();
                return true;
            }
            else
            {
                DestroyHoverLine();
                return false;
            }
        }

        /// <summary>
        /// Checks the specified point to determine if the mouse is over it
        /// </summary>
        /// <param name="x1">The x1.</param>
        /// <param name="y1">The y1.</param>
        /// <param name="x2">The x2.</param>
        /// <param name="y2">The y2.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="bar">The bar.</param>
        /// <returns></returns>
        private bool CheckMouseOver(int x1, int y1, int x2, int y2, double x, double y, int bar)
        {
            double value = Pane.ConvertYToValue(y);
            // Each corner index takes its bar from one handle and its value from another, which
            // gives all four corners from just two handles.
            if (MouseOverLine(Handles[x1].Bar, Handles[y1].Value, Handles[x2].Bar, Handles[y2].Value, x, y))
            {
                // On a vertical side the mover keeps that side's date and follows the mouse value;
                // on a horizontal side it follows the bar under the mouse and keeps that side's
                // value.
                if (x1 == x2)
                {
                    MoverHandle.Date = Handles[x1].Date;
                    MoverHandle.Value = value;
                }
                else
                {
                    MoverHandle.Date = Bars.Date[bar];
                    MoverHandle.Value = Handles[y1].Value;

                }

                MoverHandle.IsVisible = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the hover line.
        /// </summary>
        protected override void CreateHoverLine()
        {
            // The hover frame is built once per hover and reused until DestroyHoverLine clears it.
            if (_hoverRect == null)
            {
                HoverEffectVisible = true;
                _hoverRect = new Rectangle();
                _hoverRect.Opacity = 0.5;
                _hoverRect.Stroke = _rect.Stroke;
                _hoverRect.StrokeThickness = 6;
                Panel.SetZIndex(_hoverRect, 1001);
                UpdateHoverLine();
            }

            // The pane can lose the element while the field still holds it, so the frame is
            // re-added when it is missing.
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
            if (_rect == null)
                return;

            if (_hoverRect == null)
                return;

            // A 3-pixel margin on each side, 6 in total, centres the 6-pixel hover stroke on the
            // shape's edge.
            Canvas.SetLeft(_hoverRect, Canvas.GetLeft(_rect) - 3);
            Canvas.SetTop(_hoverRect, Canvas.GetTop(_rect) - 3);
            _hoverRect.Width = _rect.Width + 6;
            _hoverRect.Height = _rect.Height + 6;
        }

        #endregion

        #region Private Data

        private Rectangle _hoverRect;

        private Rectangle _rect;

        private int _savedTransparency;

        private int _transparency = 50;

        #endregion
    }
}
