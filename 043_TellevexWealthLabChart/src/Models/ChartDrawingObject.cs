/*
 * Base class for chart drawing objects anchored by handles. Each handle is a date and value pair
 * created through CreateHandle and kept in a shared list whose first entry is the base handle.
 * Render draws only the handles whose dates fall inside the requested bar range, then hands off to
 * the derived RenderDrawingObject. Assigning a pane is pushed down to every handle. The class also
 * provides geometry for derived classes: straight-line interpolation between two points, clipping
 * to the chart's visible bars, and pixel-tolerance hit tests against a segment. Derived types
 * supply persistence, updating and the save/restore pair.
 */
using System;
using System.Collections.Generic;

using Tellevex.WealthLab.Chart.Enums;

using WLChart = Tellevex.WealthLab.Chart;

namespace Tellevex.WealthLab.Chart.Models
{
    public abstract class ChartDrawingObject : PlottedObject
    {
        #region Private Class Member Variables
        private readonly List<ChartDrawingObjectHandle> _handles = new List<ChartDrawingObjectHandle>();
        #endregion

        #region Public Constructors
        public ChartDrawingObject(WLChart.UserControls.ChartPane pane, System.DateTime time, double value)
        {
            ChartHost = pane.Chart;
            // BaseHandle is created first, so it is always Handles[0].
            BaseHandle = CreateHandle(pane, time, value);
        }
        #endregion

        #region Public Class Properties
        /// <summary>
        /// This property links the parameter with the chart base data source provided that the parameter is chart related.
        /// </summary>
        public Bars Bars
        {
            get { return Pane.Chart.Bars; }
        }

        public override WLChart.UserControls.ChartPane Pane
        {
            get
            {
                return base.Pane;
            }

            internal set
            {
                base.Pane = value;
                // Handles keep their own pane reference, so a pane change has to be pushed to each
                // of them.
                if (BaseHandle != null)
                    BaseHandle.Pane = value;

                foreach (var handle in _handles)
                    handle.Pane = value;
            }
        }

        /// <summary>
        /// An object that provides the chart script with key data points of the script.
        /// </summary>
        public ChartDrawingObjectHandle BaseHandle { get; set; }

        public List<ChartDrawingObjectHandle> Handles { get { return _handles; } }

        public bool HandlesVisible
        {
            // The first handle's visibility stands for all of them; the result is false when there
            // are no handles.
            get { return (Handles.Count > 0 && Handles[0].IsVisible); }
            set
            {
                foreach (ChartDrawingObjectHandle handle in Handles)
                {
                    handle.IsVisible = value;
                }
            }
        }

        public bool HoverEffectVisible { get; set; }
        #endregion

        #region Public Class Methods
        public override void Render(int startBar, int endBar, WLChart.UserControls.ChartPane pane)
        {
            // Handles dated outside startBar to endBar are not rendered, but the object itself is
            // always passed to RenderDrawingObject.
            var startDate = pane.Chart.Bars.Date[startBar];
            var endDate = pane.Chart.Bars.Date[endBar];

            foreach (var handle in _handles)
            {
                if (handle.Date >= startDate && handle.Date <= endDate)
                    handle.Render();
            }

            RenderDrawingObject(startBar, endBar, pane);
        }

        public virtual void PositionHandles()
        {
            foreach (var handle in Handles)
                handle.Reposition();
        }

        public override double GetHighestValue(int bar)
        {
            // Returning double.MinValue for a bar without a handle means this object never raises
            // the highest value for that bar.
            var handle = FindHandle(bar);
            if (handle == null)
                return double.MinValue;

            return handle.Value;
        }

        public override double GetLowestValue(int bar)
        {
            // Returning double.MaxValue for a bar without a handle means this object never lowers
            // the lowest value for that bar.
            var handle = FindHandle(bar);
            if (handle == null)
                return double.MaxValue;

            return handle.Value;
        }

        protected internal ChartDrawingObjectHandle FindHandle(int bar)
        {
            if (ChartHost.BaseBars == null)
                return null;

            // A missing or out-of-range base bar yields null rather than an index error; otherwise
            // the first handle whose date exactly equals that bar's date is returned.
            if (bar < 0 || bar >= ChartHost.BaseBars.Count)
                return null;

            var findDate = ChartHost.BaseBars.Date[bar];
            foreach (var handle in _handles)
            {
                if (handle.Date == findDate)
                    return handle;
            }
            return null;
        }

        protected internal ChartDrawingObjectHandle CreateHandle(WLChart.UserControls.ChartPane pane, DateTime dt, double value)
        {
            // Every handle is registered in _handles, so creation order decides its index.
            var handle = new ChartDrawingObjectHandle(this, pane) { Date = dt, Value = value };

            _handles.Add(handle);
            return handle;
        }

        protected internal virtual void EndDrag() { }

        /// <summary>
        /// This method calculates the value at x on the line situated between the two points represented by the parameters.
        /// </summary>
        public double CalculateYIntercept(double x1, double y1, double x2, double y2, double x)
        {
            // With points (10, 100) and (20, 120), the slope is 2 and the intercept 80, so x = 15
            // yields 110. Equal x values make xDelta zero and the result infinite or NaN, which
            // Update tests for.
            var yDelta = y2 - y1;
            var xDelta = x2 - x1;
            var slope = yDelta / xDelta;
            var intercept = y1 - (slope * x1);

            return (slope * x) + intercept;
        }

        /// <summary>
        /// This method calculates the value at y on the line situated between the two points represented by the parameters.
        /// </summary>
        public double CalculateXIntercept(double x1, double y1, double x2, double y2, double y)
        {
            // This is the inverse of CalculateYIntercept: with the same points, y = 110 gives (110
            // - 80) / 2 = 15. A horizontal line has slope zero, which makes the division infinite
            // or NaN.
            var yDelta = y2 - y1;
            var xDelta = x2 - x1;
            var slope = yDelta / xDelta;
            var intercept = y1 - (slope * x1);

            return ((y - intercept) / slope);
        }

        public bool ClipLinePoints(ref int bar1, ref double value1, ref int bar2, ref double value2)
        {
            // Expects bar1 at or before bar2 and returns false when the segment lies wholly
            // outside StartBar to EndBar. For example, StartBar 50 with bar1 40 at value 10 and
            // bar2 60 at value 30 moves the first point to bar 50, value 20.
            if (bar1 > ChartHost.EndBar)
                return false;
            if (bar2 < ChartHost.StartBar)
                return false;

            if (bar1 < ChartHost.StartBar)
            {
                value1 = CalculateYIntercept(bar1, value1, bar2, value2, ChartHost.StartBar);
                bar1 = ChartHost.StartBar;
            }

            if (bar2 > ChartHost.EndBar)
            {
                // This uses the already-clipped first point, which lies on the same line, so the
                // result is unchanged.
                value2 = CalculateYIntercept(bar1, value1, bar2, value2, ChartHost.EndBar);
                bar2 = ChartHost.EndBar;
            }
            return true;
        }

        public bool MouseOverLine(int bar1, double value1, int bar2, double value2, double x, double y, bool extendLeft = false, bool extendRight = false)
        {
            // The cursor y is shifted up 4 pixels before a 4-pixel tolerance test, so a hit counts
            // anywhere from the line's y to 8 pixels below it.
            y -= 4;

            if (bar1 < 0 || bar2 < 0)
                return false;

            // The same bar at both ends means a vertical segment, so only the horizontal distance
            // is tested.
            if (bar1 == bar2)
            {
                double barX = ChartHost.ConvertBarToX(bar1);
                return Math.Abs(barX - x) <= 4;
            }

            var bar = ChartHost.ConvertXToBar(x);
            var newPlotValue = CalculateYIntercept(bar1, value1, bar2, value2, bar);

            // The interpolated value is converted to a pixel y so that the tolerance is measured
            // in pixels.
            newPlotValue = Pane.ConvertValueToY(newPlotValue);
            var returnValue = Math.Abs(y - newPlotValue) <= 4;

            if (returnValue)
            {
                if (!extendLeft)
                {
                    // Without extension, a cursor more than 4 pixels left of the leftmost end is a
                    // miss; a negative pixel position skips this check, and the right end is
                    // handled the same way.
                    double min = bar1 < bar2 ? bar1 : bar2;
                    min = ChartHost.ConvertBarToX((int)min);
                    if (min >= 0 && (x + 4) < min)
                        return false;
                }

                if (!extendRight)
                {
                    double max = bar1 > bar2 ? bar1 : bar2;
                    max = ChartHost.ConvertBarToX((int)max);
                    if (max >= 0 && (x - 4) > max)
                        return false;
                }
            }

            return returnValue;
        }

        public bool MouseOverLine(ChartDrawingObjectHandle handleStart, ChartDrawingObjectHandle handleEnd, double x, double y, bool extendLeft = false, bool extendRight = false)
        {
            // The same 4-pixel upward shift applies as in the bar/value overload.
            y -= 4;

            if (handleStart.Bar == -1 || handleEnd.Bar == -1)
                return false;

            // Handles within 4 pixels of each other horizontally are treated as a vertical
            // segment, and any cursor near either handle's x is a hit regardless of y.
            if (Math.Abs(handleStart.X - handleEnd.X) <= 4)
                return (Math.Abs(x - handleStart.X) <= 4 || Math.Abs(x - handleEnd.X) <= 4);

            var bar = ChartHost.ConvertXToBar(x);
            var bar1 = handleStart.Pane.Chart.XAxis.ConvertToBar(handleStart.X);
            var bar2 = handleEnd.Pane.Chart.XAxis.ConvertToBar(handleEnd.X);
            // Unlike the bar/value overload, this interpolates directly in pixel y between the
            // handles, so no value conversion is needed.
            var newPlotValue = CalculateYIntercept(bar1, handleStart.Y, bar2, handleEnd.Y, bar);

            var returnValue = Math.Abs(y - newPlotValue) <= 4;
            if (returnValue)
            {
                if (!extendLeft)
                {
                    var min = bar1 < bar2 ? handleStart.X : handleEnd.X;
                    if (min >= 0 && (x + 4) < min)
                        return false;
                }

                if (!extendRight)
                {
                    var max = bar1 > bar2 ? handleStart.X : handleEnd.X;
                    if (max >= 0 && (x - 4) > max)
                        return false;
                }
            }
            return returnValue;
        }
        #endregion

        #region Public Abstract Methods
        /// <summary>
        /// Persist returns a token string, and the matching helper's ReconstituteCDO reads it back
        /// by position.
        /// </summary>
        public abstract string Persist();
        public abstract void Update();

        protected abstract void RenderDrawingObject(int startBar, int endBar, WLChart.UserControls.ChartPane pane);
        /// <summary>
        /// SaveParameters captures the state that RestoreParameters later rolls back to.
        /// </summary>
        protected internal abstract void SaveParameters();
        protected internal abstract void RestoreParameters();

        #endregion
    }
}
