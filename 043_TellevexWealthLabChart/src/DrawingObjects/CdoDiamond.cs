#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;

#endregion

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    /// <summary>
    /// Drawing object that creates a diamond.
    /// </summary>
    public class CdoDiamond : CdoTriangle
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the D handle.
        /// </summary>
        public ChartDrawingObjectHandle DHandle
        {
            // The D handle is the fourth vertex, created after A, C and B.
            get { return _dHandle; }
            set { _dHandle = value; }
        }

        #endregion

        #region Protected Data

        /// <summary>
        /// The D handle
        /// </summary>
        protected ChartDrawingObjectHandle _dHandle;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CdoDiamond"/> class.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="firstPointTime">The firstPointTime.</param>
        /// <param name="firstPointValue">The firstPointValue.</param>
        /// <param name="secondPointTime">The secondPointTime.</param>
        /// <param name="secondPointValue">The secondPointValue.</param>
        /// <param name="thirdPointTime">The thirdPointTime.</param>
        /// <param name="thirdPointValue">The thirdPointValue.</param>
        /// <param name="fourthPointTime">The fourthPointTime.</param>
        /// <param name="fourthPointValue">The fourthPointValue.</param>
        public CdoDiamond(ChartPane pane, DateTime firstPointTime, double firstPointValue, DateTime secondPointTime,
            double secondPointValue, DateTime thirdPointTime, double thirdPointValue, DateTime fourthPointTime,
            double fourthPointValue)
            : base(pane, firstPointTime, firstPointValue, secondPointTime, secondPointValue, thirdPointTime,
                   thirdPointValue)
        {
            // The D handle is added after the base constructor has run, so the mover handle has to
            // be moved to the end of Handles again.
            _dHandle = CreateHandle(pane, fourthPointTime, fourthPointValue);
            // move the mover handle to the front; it just looks better
            Handles.Remove(MoverHandle);
            Handles.Add(MoverHandle);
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
            // A new polygon is built on every render, the same way as in the triangle, so the fill
            // and stroke come from current settings.
            _polygon = new Polygon();

            if (Transparency < 0)
                Transparency = 0;
            if (Transparency >= 100)
                _polygon.Fill = null;
            else
            {
                // Maps transparency 0..99 to alpha 255..3; for example, 25 gives 255 - 63.75 =
                // 191.25, which truncates to 191.
                var opacity = (byte)(255 - (Transparency / 100.0) * 255);
                _polygon.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(opacity, Color.R, Color.G, Color.B));
            }

            // render the line
            ApplyLineStyle(_polygon);
            
            // update the line position
    		Update();

            // set a high ZIndex so it will show up on top of all candles
    		Panel.SetZIndex(_polygon, 1000);

            // add the element to the pane
    		pane.AddElement(_polygon);
    	}

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update()
        {
            if (_polygon == null)
                return;

            int adjBarIndex = AHandle.Bar;
            double adjBarvalue = BHandle.Value;
            int adjHandleIndex = CHandle.Bar;
            double adjHandlevalue = _dHandle.Value;

            // use the ClipLinePoints method to restrict the points onto the visible bar range of the chart
            // if the result is false, that means the line will not be visible so we don't need to render it
            if (!ClipLinePoints(ref adjBarIndex, ref adjBarvalue, ref adjHandleIndex, ref adjHandlevalue))
                return;

            // All four vertices must resolve to a screen X, or one corner would be drawn at a
            // bogus position.
            if (AHandle.X == -1 || BHandle.X == -1 || CHandle.X == -1 || _dHandle.X == -1)
                return;

            // While the diamond is being created, B and D sit on the A–C midpoint bar, 2% below
            // and 2% above the average value. For example, values 100 and 110 give B at 102.9 and
            // D at 107.1.
            if (BeingCreated)
            {
                int index = ((EndHandle.Bar - BaseHandle.Bar) / 2) + BaseHandle.Bar;
                double valueB = ((BaseHandle.Value + EndHandle.Value) / 2) * .98;
                double valueD = ((BaseHandle.Value + EndHandle.Value) / 2) * 1.02;

                BHandle.Date = Bars.Date[index];
                BHandle.Value = valueB;
                _dHandle.Date = Bars.Date[index];
                _dHandle.Value = valueD;
            }

            // Vertex order A, B, C, D traces the outline around the diamond rather than across it.
            _polygon.Points.Clear();
            _polygon.Points.Add(new Point(AHandle.X, AHandle.Y));
            _polygon.Points.Add(new Point(BHandle.X, BHandle.Y));
            _polygon.Points.Add(new Point(CHandle.X, CHandle.Y));
            _polygon.Points.Add(new Point(_dHandle.X, _dHandle.Y));

            if (HoverEffectVisible)
                CreateHoverLine();
            UpdateHoverLine();
        }

        /// <summary>
        /// Checks whether the user has selected this drawing object
        /// </summary>
        /// <param name="x">The coordinates.</param>
        /// <param name="y">The coordinates.</param>
        /// <param name="bar">The bar.</param>
        /// <returns>
        /// True if the mouse is over the element; otherwise False.
        /// </returns>
        public override bool IsMouseOver(double x, double y, int bar)
        {
            // Edges are tested in outline order, and the D–A edge closes the shape.
            if (CheckMouseOver(AHandle, BHandle, x, y) || CheckMouseOver(BHandle, CHandle, x, y)
                || CheckMouseOver(CHandle, _dHandle, x, y) || CheckMouseOver(_dHandle, AHandle, x, y))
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
        /// Allows the Drawing Object to persist information
        /// </summary>
        /// <returns>
        /// Properties and values of the Drawing Object
        /// </returns>
        public override string Persist()
        {
            // The D pair is written after B and before the flags, so the restore logic must read
            // them in this order.
            return HelperBase.Tokenize(Color, LineWidth, LineStyle, BaseHandle.Date, BaseHandle.BaseValue,
                                       EndHandle.Date, EndHandle.BaseValue, BHandle.Date, BHandle.BaseValue,
                                       _dHandle.Date, _dHandle.BaseValue, SnapToPrice, Transparency);
        }

        #endregion
    }
}
