/*
 * A two-point line drawing object: a base handle and an end handle define the segment, and a third
 * mover handle follows the cursor along the line while it is hovered. RenderDrawingObject creates
 * and styles a WPF Line. Update then converts the handle dates to bars, extends or clips each end
 * to the visible bar range, and writes the pixel coordinates. While the mouse is over the line, a
 * thick half-transparent hover line mirrors those coordinates. EndDrag keeps the base handle
 * earlier than the end handle, which the bar-range test in IsMouseOver relies on. SaveParameters
 * and RestoreParameters snapshot and roll back appearance, extension and end values, and Persist
 * flattens the line into tokens.
 */
using System;

using System.Windows.Media;
using System.Windows.Shapes;

using Tellevex.WealthLab.Chart.Enums;

using WLChart = Tellevex.WealthLab.Chart;

namespace Tellevex.WealthLab.Chart.Models
{
    public class CdoLineBased : ChartDrawingObject
    {
        #region Private Class Member Variables
        private readonly ChartDrawingObjectHandle _moverHandle;
        private bool _snapToPrice;
        private Color _color = Colors.Magenta;
        #endregion

        #region Public Constructors
        /// <summary>
        /// This constructor lets you add a line to the chartscript defined by two pairs of bars and values. If snapToPrice is true, the chartscript plot will always be snapped to a component of the chart's display bars (etc Close).
        /// </summary>
        public CdoLineBased(WLChart.UserControls.ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue) : base(pane, startPointTime, startPointValue)
        {
            // Creation order fixes each handle's position in Handles: the base handle, added by
            // the base constructor, is index 0, the end handle is 1 and the mover is 2.
            // IsMouseOver and EndDrag index Handles[0] and Handles[1] directly.
            EndHandle = CreateHandle(pane, endPointTime, endPointValue);
            _moverHandle = CreateHandle(pane, startPointTime, startPointValue);
            _moverHandle.HandleType = HandleType.Mover;
        }

        /// <summary>
        /// This constructor is for derived types that add their own handles; EndHandle and
        /// MoverHandle stay null here.
        /// </summary>
        public CdoLineBased(WLChart.UserControls.ChartPane pane, DateTime pointTime, double pointValue) : base(pane, pointTime, pointValue) { }
        #endregion

        #region Public Class Properties

        /// <summary>
        /// An object that provides the chart script with key data points of the script.
        /// </summary>
        public ChartDrawingObjectHandle EndHandle { get; set; }

        public ChartDrawingObjectHandle MoverHandle { get { return _moverHandle; } }

        /// <summary>
        /// Returns whichever of the base and end handles has the earlier date, or the base handle
        /// when there is no end handle; on a tie the end handle is returned.
        /// </summary>
        public ChartDrawingObjectHandle LeftHandle
        {
            get
            {
                if (EndHandle == null)
                    return BaseHandle;

                if (BaseHandle.Date < EndHandle.Date)
                    return BaseHandle;
                else
                    return EndHandle;
            }
        }

        /// <summary>
        /// Returns the later-dated handle; when the dates are equal, both LeftHandle and
        /// RightHandle return EndHandle.
        /// </summary>
        public ChartDrawingObjectHandle RightHandle
        {
            get
            {
                if (EndHandle == null)
                    return BaseHandle;

                if (BaseHandle.Date > EndHandle.Date)
                    return BaseHandle;
                else
                    return EndHandle;
            }
        }

        public bool ExtendLeft { get; set; }

        public bool ExtendRight { get; set; }

        /// <summary>
        /// If true, chartscript plot will always be snapped to a component of the chart's display bars (etc Close).
        /// </summary>
        public bool SnapToPrice
        {
            get { return _snapToPrice; }
            set
            {
                // The handles are only touched when the flag actually changes.
                if (_snapToPrice != value)
                {
                    _snapToPrice = value;
                    LeftHandle.SnapToPrice = value;
                    RightHandle.SnapToPrice = value;
                }
            }
        }

        public Line Line { get; protected set; }

        public Color Color { get; set; }

        public int LineWidth { get; set; }

        public LineStyleType LineStyle { get; set; }

        private Line HoverLine { get; set; }

        private Color SavedColor { get; set; }
        private bool SavedExtendLeft { get; set; }
        private bool SavedExtendRight { get; set; }
        private LineStyleType SavedLineStyle { get; set; }
        private int SavedLineWidth { get; set; }
        private bool SavedSnapToPrice { get; set; }
        private double SavedValueLeft { get; set; }
        private double SavedValueRight { get; set; }
        #endregion

        #region Public Class Methods
        public override string Persist()
        {
            // Token order is color, width, style, base date and value, end date and value, then
            // ExtendRight, ExtendLeft and SnapToPrice; any reader must use the same positions.
            return HelperBase.Tokenize(Color, LineWidth, LineStyle, BaseHandle.Date, BaseHandle.BaseValue, EndHandle.Date, EndHandle.BaseValue, ExtendRight, ExtendLeft, SnapToPrice);
        }

        protected override void RenderDrawingObject(int startBar, int endBar, WLChart.UserControls.ChartPane pane)
        {
            // Each render builds a fresh Line, and Update fills in its coordinates before it is
            // added to the pane.
            Line = new Line();
            ApplyLineStyle(Line);

            Update();
            pane.AddElement(Line);
        }

        public override void Update()
        {
            // There is nothing to position until RenderDrawingObject has created the line.
            if (Line == null)
                return;

            var baseX = ChartHost.ConvertDateToX(BaseHandle.Date);
            var baseBar = ChartHost.XAxis.ConvertToBar(baseX);

            var endX = ChartHost.ConvertDateToX(EndHandle.Date);
            var endBar = ChartHost.XAxis.ConvertToBar(endX);

            //Tentatively drawn line used baseBar and endBar to see if the end of the line was offscreen. x is still needed to see if the line IS offscreen.
            var x = baseBar;

            var baseValue = BaseHandle.Value;
            var min = ChartHost.XAxis.AxisMinBarIndex;
            var max = ChartHost.XAxis.AxisMaxBarIndex;

            // The left end moves to the first visible bar when it is off the left edge or
            // ExtendLeft is set. For example, base bar 10 with value 100, end bar 20 with value
            // 120 and a visible range starting at bar 15 give baseValue 110 and baseBar 15. A
            // vertical line (same bar at both ends) cannot be projected this way, so it is run
            // down to the pane's minimum instead.
            if (baseBar < min || ExtendLeft)
            {
                if (baseBar == endBar)
                {
                    baseValue = Pane.MinValue;
                }
                else
                {
                    baseValue = CalculateYIntercept(baseBar, BaseHandle.Value, endBar, EndHandle.Value, min);
                    baseBar = min;
                }
            }

            var endValue = EndHandle.Value;
            if (endBar > max || ExtendRight)
            {
                // For a vertical line, the end is run up to the pane's maximum instead.
                if (baseBar == endBar)
                {
                    endValue = Pane.MaxValue;
                }
                else
                {
                    // This uses x, the unclipped base bar, because baseBar may already have been
                    // moved to min while BaseHandle.Value still belongs to the original bar.
                    endValue = CalculateYIntercept(x, BaseHandle.Value, endBar, EndHandle.Value, max);
                    endBar = max;
                }
            }

            // When the segment lies entirely outside the visible bars, the line keeps its previous
            // coordinates.
            if (baseBar > max || endBar < min)
                return;

            // A non-finite value would give an unusable pixel coordinate, so the update is
            // skipped.
            if ((double.IsInfinity(baseValue)) || double.IsNaN(baseValue) || (double.IsNaN(endValue) || double.IsInfinity(endValue)))
            {
                return;
            }
            Line.X1 = ChartHost.ConvertBarToX(baseBar);
            Line.Y1 = Pane.ConvertValueToY(baseValue);
            Line.X2 = ChartHost.ConvertBarToX(endBar);
            Line.Y2 = Pane.ConvertValueToY(endValue);

            // Re-adds the hover line after a re-render, since RenderDrawingObject replaces Line on
            // each render.
            if (HoverEffectVisible)
                CreateHoverLine();

            UpdateHoverLine();
        }

        protected virtual void CreateHoverLine()
        {
            if (HoverLine == null)
            {
                // The flag is set here so that later Update calls keep the hover line on the
                // canvas.
                HoverEffectVisible = true;
                HoverLine = new Line();
                HoverLine.Opacity = .5;
                // The stroke is copied once at creation, so a later color change shows on the
                // hover line only after it is destroyed and recreated.
                HoverLine.Stroke = Line.Stroke;
                HoverLine.StrokeThickness = 10;
                // The high z-index keeps the highlight above other pane elements.
                System.Windows.Controls.Panel.SetZIndex(HoverLine, 999);
                UpdateHoverLine();
                Pane.AddElement(HoverLine);
            }

            // Re-adds an existing hover line that is no longer among the canvas children.
            if (!Pane.mainCanvas.Children.Contains(HoverLine))
                Pane.AddElement(HoverLine);
        }

        protected virtual void UpdateHoverLine()
        {
            if (Line == null)
                return;
            if (HoverLine == null)
                return;

            HoverLine.X1 = Line.X1;
            HoverLine.Y1 = Line.Y1;
            HoverLine.X2 = Line.X2;
            HoverLine.Y2 = Line.Y2;
        }

        protected virtual void DestroyHoverLine()
        {
            if (HoverLine != null)
            {
                HoverEffectVisible = false;
                Pane.mainCanvas.Children.Remove(HoverLine);
                HoverLine = null;
            }
        }

        public override bool IsMouseOver(double x, double y, int bar)
        {
            // The hit test uses the current pixel positions of the base and end handles. Both
            // extend flags are passed as false, so hovering beyond either end never counts as a
            // hit.
            var isMouseOver = MouseOverLine(Handles[0], Handles[1], x, y, false, false);
            if (isMouseOver)
            {
                var baseBar = ChartHost.XAxis.ConvertToBar(BaseHandle.X);
                var endBar = ChartHost.XAxis.ConvertToBar(EndHandle.X);

                // The mover is placed only while the hovered bar lies between the base and end
                // bars, which assumes the base comes earlier, as EndDrag ensures.
                if (bar >= baseBar && bar <= endBar)
                {
                    // For a vertical line, the mover takes the cursor's own value. Otherwise it
                    // sits on the line at the hovered bar: bars 10 and 20 with values 100 and 120
                    // put it at 112 on bar 16.
                    if (baseBar == endBar)
                    {
                        MoverHandle.Date = ChartHost.XAxis.ConvertToDateTime(x);
                        MoverHandle.Value = Pane.ConvertYToValue(y, false);
                    }
                    else
                    {
                        MoverHandle.Date = ChartHost.XAxis.ConvertToDateTime(x);
                        MoverHandle.Value = CalculateYIntercept(baseBar, BaseHandle.Value, endBar, EndHandle.Value, bar);
                    }
                    MoverHandle.IsVisible = true;
                }

                CreateHoverLine();
            }
            else
            {
                DestroyHoverLine();
            }
            return isMouseOver;
        }

        protected internal override void EndDrag()
        {
            if (EndHandle == null)
                return;

            // Swaps the two handles both in Handles and in the properties, so BaseHandle is always
            // the earlier point after a drag; the mover at index 2 stays where it is.
            if (BaseHandle.Date > EndHandle.Date)
            {
                var temp = BaseHandle;
                Handles[0] = Handles[1];
                Handles[1] = temp;
                BaseHandle = Handles[0];
                EndHandle = Handles[1];
            }
        }

        protected void ApplyLineStyle(System.Windows.Shapes.Shape shape)
        {
            shape.Stroke = new SolidColorBrush(Color);
            shape.StrokeThickness = LineWidth;
            // WPF dash arrays are measured in multiples of the stroke thickness: dashed draws 5
            // units on and 1 off, dotted 1 on and 1 off. An unrecognized style throws
            // ArgumentException, and that exception surfaces during rendering.
            switch (LineStyle)
            {
                case LineStyleType.Dashed:
                    shape.StrokeDashArray = new System.Windows.Media.DoubleCollection { 5, 1 };
                    break;

                case LineStyleType.Dotted:
                    shape.StrokeDashArray = new System.Windows.Media.DoubleCollection { 1, 1 };
                    break;

                case LineStyleType.Solid:
                    break;

                default:
                    throw new ArgumentException("Unknown LineStyle: " + LineStyle);
            }
        }

        protected internal override void SaveParameters()
        {
            SavedColor = Color;
            SavedLineWidth = LineWidth;
            SavedSnapToPrice = SnapToPrice;
            SavedExtendRight = ExtendRight;
            SavedExtendLeft = ExtendLeft;
            // Values are captured by left and right position rather than by base and end, so a
            // restore after a drag that swapped the handles still writes each value to the same
            // side.
            SavedValueLeft = LeftHandle.BaseValue;
            SavedValueRight = RightHandle.BaseValue;
            SavedLineStyle = LineStyle;
        }

        protected internal override void RestoreParameters()
        {
            Color = SavedColor;
            LineWidth = SavedLineWidth;
            // This goes through the SnapToPrice setter, so the handles are updated as well if the
            // flag changes.
            SnapToPrice = SavedSnapToPrice;
            ExtendRight = SavedExtendRight;
            ExtendLeft = SavedExtendLeft;
            LeftHandle.BaseValue = SavedValueLeft;
            RightHandle.BaseValue = SavedValueRight;
            LineStyle = SavedLineStyle;
        }
        #endregion
    }
}
