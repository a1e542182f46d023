#region Using Directives

using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

#endregion

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    /// <summary>
    /// Drawing object that creates a triangle
    /// </summary>
    public class CdoTriangle : CdoLineBased
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the transparency
        /// </summary>
        public int Transparency { get; set; }

        /// <summary>
        /// Gets or sets the A handle
        /// </summary>
        public ChartDrawingObjectHandle AHandle
        {
            // The A handle is stored as the base handle, so it is also the first point passed to
            // the base constructor.
            get { return BaseHandle; }
            set { BaseHandle = value; }
        }

        /// <summary>
        /// Gets or sets the B handle
        /// </summary>
        public ChartDrawingObjectHandle BHandle
        {
            // The B handle is the third point given to the constructor and is stored separately
            // from the base and end handles.
            get { return _bHandle; }
            set { _bHandle = value; }
        }

        /// <summary>
        /// Gets or sets the C handle
        /// </summary>
        public ChartDrawingObjectHandle CHandle
        {
            // The C handle is stored as the end handle, so it is the second point passed to the
            // base constructor.
            get { return EndHandle; }
            set { EndHandle = value; }
        }

        /// <summary>
        /// Gets or sets whether the object is being created
        /// </summary>
        public bool BeingCreated
        {
            // Reads the flag that is true from construction until the first drag ends.
            get { return _beingCreated; }
            set { _beingCreated = false; }
        }

        #endregion

        #region Protected Data

        /// <summary>
        /// The B handle
        /// </summary>
        protected ChartDrawingObjectHandle _bHandle;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CdoTriangle"/> class.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="firstPointTime">The firstPointTime.</param>
        /// <param name="firstPointValue">The firstPointValue.</param>
        /// <param name="secondPointTime">The secondPointTime.</param>
        /// <param name="secondPointvalue">The secondPointvalue.</param>
        /// <param name="thirdPointTime">The thirdPointTime.</param>
        /// <param name="thirdPointvalue">The thirdPointvalue.</param>
        public CdoTriangle(ChartPane pane, DateTime firstPointTime, double firstPointValue, DateTime secondPointTime,
            double secondPointvalue, DateTime thirdPointTime, double thirdPointvalue)
            : base(pane, firstPointTime, firstPointValue, secondPointTime, secondPointvalue)
        {
            // The B handle is created after the base class has added its own handles, so it lands
            // after the mover handle in Handles.
            _bHandle = CreateHandle(pane, thirdPointTime, thirdPointvalue);
            // move the mover handle to the front; it just looks better
            Handles.Remove(MoverHandle);
            // Removing and re-adding the mover handle puts it last in Handles, after the B handle
            // created above.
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
        protected override void  RenderDrawingObject(int startBar, int endBar, ChartPane pane)
    	{
            // A new polygon is built on every render, so the hover polygon copies its stroke only
            // when the hover polygon is created afterwards.
            _polygon = new Polygon();
            
            // Negative transparency is clamped to 0 and written back, so the stored value and the
            // persisted value both change.
            if (Transparency < 0)
                Transparency = 0;
            // At 100 or more the shape has no fill at all, which leaves only the outline visible.
            if (Transparency >= 100)
                _polygon.Fill = null;
            else
            {
                // Maps transparency 0..99 to alpha 255..3; for example, 50 gives 255 - 127.5 =
                // 127.5, which the byte cast truncates to 127.
                var opacity = (byte)(255 - (Transparency / 100.0) * 255);
                // The fill keeps the line colour's RGB and replaces only its alpha, so the fill
                // always matches the stroke hue.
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
        /// Updates the position of the element.
        /// </summary>
        public override void Update()
        {
            // Update can run before RenderDrawingObject has created the polygon; in that case
            // there is nothing to position.
            if (_polygon == null)
                return;

            int adjBarIndex = AHandle.Bar;
            double adjBarvalue = BHandle.Value;
            int adjHandleIndex = CHandle.Bar;
            double adjHandlevalue = BHandle.Value;

            // use the ClipLinePoints method to restrict the points onto the visible bar range of the chart
            // if the result is false, that means the line will not be visible so we don't need to render it
            if (!ClipLinePoints(ref adjBarIndex, ref adjBarvalue, ref adjHandleIndex, ref adjHandlevalue))
                return;

            // An X of -1 means a handle could not be placed on screen, and drawing with it would
            // put a vertex at a bogus position.
            if (AHandle.X == -1 || BHandle.X == -1 || CHandle.X == -1)
                return;

            // While the triangle is still being created, B is kept halfway between A and C in bars
            // and 2% below their average value. For example, A at bar 10 with value 100 and C at
            // bar 20 with value 110 give B at bar 15 with value 105 * 0.98 = 102.9.
            if (_beingCreated)
            {
                // Integer division rounds the midpoint toward A's bar when the bar gap is odd.
                int index = (EndHandle.Bar - BaseHandle.Bar) / 2 + BaseHandle.Bar;
                double value = (BaseHandle.Value + EndHandle.Value) / 2 * 0.98;

                BHandle.Date = Bars.Date[index];
                BHandle.Value = value;
            }

            // The point list is rebuilt from the handles on every update, so it always has exactly
            // three vertices in A, B, C order.
            _polygon.Points.Clear();
            _polygon.Points.Add(new Point(AHandle.X, AHandle.Y));
            _polygon.Points.Add(new Point(BHandle.X, BHandle.Y));
            _polygon.Points.Add(new Point(CHandle.X, CHandle.Y));
            
            // If the hover outline was visible, it is re-created in case it was removed from the
            // canvas, then realigned with the new points.
            if (HoverEffectVisible)
                CreateHoverLine();
            UpdateHoverLine();
        }

        /// <summary>
        /// Saves the parameters
        /// </summary>
        protected internal override void SaveParameters()
        {
            // The base parameters are saved first, so a later restore reverts both the line
            // settings and the transparency together.
            base.SaveParameters();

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
        /// Called when the drag operation has ended (i.e. the mouse button was released)
        /// </summary>
        protected internal override void EndDrag()
        {
            // After the first drag ends, B is no longer pinned between A and C and can be moved on
            // its own.
            base.EndDrag();

            _beingCreated = false;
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
            // Each of the three edges is tested in turn; the first edge that is hit also positions
            // the mover handle on that edge.
            if (CheckMouseOver(AHandle, BHandle, x, y) || CheckMouseOver(BHandle, CHandle, x, y)
                || CheckMouseOver(CHandle, AHandle, x, y))
            {
                // Showing or hiding the hover outline here keeps it in step with the mouse on
                // every hit test.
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
        /// <param name="handle1">The handle1.</param>
        /// <param name="handle2">The handle2.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns></returns>
        protected bool CheckMouseOver(ChartDrawingObjectHandle handle1, ChartDrawingObjectHandle handle2, double x, double y)
        {
            if (MouseOverLine(handle1, handle2, x, y))
            {
                // The mover handle is placed at the bar under the cursor, with its value taken
                // from the edge line at that X, so dragging starts from a point on the edge.
                int bar = ChartHost.ConvertXToBar(x);
                double value = CalculateYIntercept(handle1.X, handle1.Value, handle2.X, handle2.Value, x);

                MoverHandle.Date = Bars.Date[bar];
                MoverHandle.Value = value;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows the Drawing Object to persist information
        /// </summary>
        /// <returns>
        /// Properties and values of the Drawing Object
        /// </returns>
        public override string Persist()
        {
            // Field order is the restore format: colour, width, style, then A, C and B as date and
            // base-value pairs, then snap and transparency.
            return HelperBase.Tokenize(Color, LineWidth, LineStyle, BaseHandle.Date, BaseHandle.BaseValue,
                                       EndHandle.Date, EndHandle.BaseValue, BHandle.Date, BHandle.BaseValue,
                                       SnapToPrice, Transparency);
        }

        /// <summary>
        /// Creates the hover line.
        /// </summary>
        protected override void CreateHoverLine()
        {
            // The hover polygon is built only once per hover and reused until DestroyHoverLine
            // clears it.
            if (_hoverPoly == null)
            {
                HoverEffectVisible = true;

                _hoverPoly = new Polygon();
                // A 6-pixel stroke at half opacity, one Z level above the shape, draws as a soft
                // halo around the outline.
                _hoverPoly.Opacity = 0.5;
                _hoverPoly.Stroke = _polygon.Stroke;
                _hoverPoly.StrokeThickness = 6;
                Panel.SetZIndex(_hoverPoly, 1001);

                UpdateHoverLine();
                Pane.AddElement(_hoverPoly);
            }

            // The pane can drop the element on redraw while the field still holds it, so
            // membership is checked again before adding.
            if (!Pane.mainCanvas.Children.Contains(_hoverPoly))
                Pane.AddElement(_hoverPoly);
        }

        /// <summary>
        /// Destroys the hover line.
        /// </summary>
        protected override void DestroyHoverLine()
        {
            if (_hoverPoly != null)
            {
                HoverEffectVisible = false;
                // Clearing the field after removal lets the next hover build a fresh polygon with
                // the current stroke.
                Pane.mainCanvas.Children.Remove(_hoverPoly);
                _hoverPoly = null;
            }
        }

        /// <summary>
        /// Updates the hover line.
        /// </summary>
        protected override void UpdateHoverLine()
        {
            if (_polygon == null)
                return;

            if (_hoverPoly == null)
                return;

            // The hover polygon copies the shape's canvas offset, so points given in the same
            // coordinates line up.
            Canvas.SetLeft(_hoverPoly, Canvas.GetLeft(_polygon));
            Canvas.SetTop(_hoverPoly, Canvas.GetTop(_polygon));
            _hoverPoly.Points.Clear();
            foreach (var p in _polygon.Points)
                _hoverPoly.Points.Add(p);
            
            // Repeating the first vertex makes the thick hover stroke close the last edge with a
            // proper join.
            if (_polygon.Points.Count > 0)
                _hoverPoly.Points.Add(_polygon.Points[0]);

        }

        #endregion

        #region Protected Data

        private Polygon _hoverPoly;

        /// <summary>
        /// The polygon used to display the Drawingobject
        /// </summary>
        protected Polygon _polygon;

        private int _savedTransparency;

        private bool _beingCreated = true;

        #endregion
    }
}
