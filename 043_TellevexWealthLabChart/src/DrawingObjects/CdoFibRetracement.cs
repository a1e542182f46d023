#region Using Directives

using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

#endregion

namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    /// <summary>
    /// This class represents a Fibonacci retracement line.
    /// </summary>
    public class CdoFibRetracement : CdoLineBased
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the collection of fibonacci levels.
        /// </summary>
        public List<double> LevelCollections
        {
            // This returns the live list, not a copy, so any change made through it changes what
            // is drawn and saved.
            get { return RetracementLevels; }
            set { RetracementLevels = value; }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating whether to display retracement level values.
        /// </summary>
        public bool IsDisplayValue
        {
            get { return _isDisplayValue; }
            set { _isDisplayValue = value; }
        }
        #endregion

        #region Protected Data

        /// <summary>
        /// A list of the shapes used to draw the object.
        /// </summary>
        protected List<Shape> RetracementElements = new List<Shape>();

        /// <summary>
        /// A list of the labels used to indicate the level value on the chart.
        /// </summary>
        protected List<TextBlock> RetracementLabels = new List<TextBlock>();

        /// <summary>
        /// The collection of Retracement levels on the chart as percent values.
        /// </summary>
        protected List<double> RetracementLevels = new List<double> { 100, 61.8, 50, 38.2, 23.6, 0 };

        /// <summary>
        /// Holds a copy of the levels, because restore must not share a list with the live levels.
        /// </summary>
        private readonly List<double> _savedRetracementLevels = new List<double>();

        /// <summary>
        /// Horizontal coordinates
        /// </summary>
        private double _fibX;

        private double _fibX2;

        private bool _isDisplayValue;

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CdoFibRetracement"/> class.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="startPointTime">The start point time.</param>
        /// <param name="startPointValue">The start point value.</param>
        /// <param name="endPointTime">The end point time.</param>
        /// <param name="endPointValue">The end point value.</param>
        public CdoFibRetracement(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue)
            : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Renders the drawing object on the specified bar range using the specified pane.
        /// </summary>
        /// <param name="startBar">The starting bar.</param>
        /// <param name="endBar">The ending bar.</param>
        /// <param name="pane">The pane to render on.</param>
        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // create the shapes for this instance
            Line = new Line();
            // The main line's stroke is set first, because each retracement line and label copies
            // it.
            ApplyLineStyle(Line);

            // clear the labels and elements objects
            RetracementLabels.Clear();
            // Both lists are cleared before new shapes are created, because
            // UpdateFibonacciElements pairs items by index with RetracementLevels.
            RetracementElements.Clear();

            // create the retracement lines
            RetracementLevels.ForEach(level => CreateRetracement(level));

            // update the position of the DrawingObjects
            Update();

            // set a high zindex so it shows up on top of the candles as much as possible
            Panel.SetZIndex(Line, 1000);

            // add the element
            pane.AddElement(Line);
        }

        /// <summary>
        /// Creates the specified retracement level.
        /// </summary>
        /// <param name="value">The retracement level.</param>
        protected virtual void CreateRetracement(double value)
        {
            // create the shape
            var retracementLine = new Line();
            // Every level line shares the main line's stroke brush but is drawn 1 pixel thick.
            retracementLine.Stroke = Line.Stroke;
            retracementLine.StrokeThickness = 1;
            Panel.SetZIndex(retracementLine, 1000);
            Pane.AddElement(retracementLine);
            // The line and its label are added in level order, so index i refers to level i in all
            // three lists.
            RetracementElements.Add(retracementLine);

            var label = new TextBlock();
            label.Foreground = retracementLine.Stroke;
            label.FontSize = 8;
            Panel.SetZIndex(label, 1000);
            Pane.AddElement(label);
            RetracementLabels.Add(label);
        }

        /// <summary>
        /// Updates the position of the element.
        /// </summary>
        public override void Update()
        {
            base.Update();

            // The level lines start at the left handle's bar and run to the last visible bar.
            int leftBar = LeftHandle.Bar;

            // if the handle is -1, that means the drawing object is so far left
            // that it's offscreen
            if (leftBar == -1)
                return;

            // drawing object is past the point where it's visible, this can happen if
            // we have to keep calling Update because the handle wasn't resolved initially
            if (ChartHost.EndBar < leftBar)
                return;

            // Runs only when the left handle resolves to a bar at or before the last visible bar.
            UpdateFibonacciElements(leftBar);
        }

        /// <summary>
        /// Updates the fibonacci elements.
        /// </summary>
        /// <param name="endBar">The ending bar.</param>
        protected virtual void UpdateFibonacciElements(int endBar)
    	{
            // determine the new X positions using the Bar this drawing object begins on
            // and the last Bar on the chart
            _fibX = ChartHost.ConvertBarToX(endBar);
            // The right end is always the chart's last visible bar, so the levels reach the right
            // edge whatever the second handle's bar is.
            _fibX2 = ChartHost.ConvertBarToX(ChartHost.EndBar);

    	    // If the base handle is higher, a level is measured up from the low; otherwise the
    	    // level is flipped to 100 - level, so 100% always sits at the base handle's price.
    	    var isHigh = BaseHandle.Value > EndHandle.Value;
            var low = isHigh ? EndHandle.Value : BaseHandle.Value;
            var high = isHigh ? BaseHandle.Value : EndHandle.Value;
            // For example, with a low of 50, a high of 150 and the base high, the 61.8 level is at
            // 50 + 100 * 0.618 = 111.8.
            var difference = high - low;

            // loop through the retracement lines and update their
            // position
            for (int i = 0; i < RetracementLevels.Count; i++)
            {
                // how big the retracement is
                var level = isHigh ? RetracementLevels[i] : 100 - RetracementLevels[i];

                // shortcuts
                var line = RetracementElements[i] as Line;

                // update the horizontal positions of the line
                line.X1 = _fibX;
                line.X2 = _fibX2;

                // how wide the retracement is
                var retracementWidth = difference * (level / 100);

                // convert the value to a Y position
                var y = Pane.ConvertValueToY(retracementWidth + low);

                // update the vertical position of the retracement line
                line.Y1 = y;
                line.Y2 = y;

                // update the label positions
                Canvas.SetLeft(RetracementLabels[i], _fibX);
                Canvas.SetTop(RetracementLabels[i], y);

                // update the text
                RetracementLabels[i].Text = RetracementLevels[i].ToString("N1")
                    + "% " + (retracementWidth + low).ToString("N2");

                // The labels are still placed and filled when hidden, so switching IsDisplayValue
                // on needs no re-render.
                RetracementLabels[i].Visibility = IsDisplayValue ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    	/// <summary>
        /// Saves the parameters
        /// </summary>
        protected internal override void SaveParameters()
        {
            base.SaveParameters();

            _savedRetracementLevels.Clear();
            // Copies the values instead of keeping a reference, so later edits to the levels do
            // not change the saved copy.
            _savedRetracementLevels.AddRange(RetracementLevels);
        }

        /// <summary>
        /// Restores the saved parameters
        /// </summary>
        protected internal override void RestoreParameters()
        {
            base.RestoreParameters();

            RetracementLevels.Clear();
            // Refills the existing list rather than assigning the saved one, so the live list and
            // the saved list stay separate.
            RetracementLevels.AddRange(_savedRetracementLevels);
        }

        /// <summary>
        /// Persists this instance.
        /// </summary>
        /// <returns>Data as a string used to recreate the Drawing object upon restart.</returns>
        public override string Persist()
        {
            // The display flag and the levels are packed into a single last token through
            // RetracementSettingDto.ToString.
            var settings = new RetracementSettingDto { IsDisplayValues = IsDisplayValue, RetracementLevels = RetracementLevels  };


            return HelperBase.Tokenize(Color, LineWidth, LineStyle, BaseHandle.Date, BaseHandle.BaseValue, EndHandle.Date,
                                       EndHandle.BaseValue, ExtendRight, ExtendLeft, SnapToPrice, settings.ToString()
                                       );
        }

        #endregion
    }

    /// <summary>
    /// This class represents a Fibonacci arc.
    /// </summary>
    public class CdoFibArc : CdoFibRetracement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CdoFibArc"/> class.
        /// </summary>
        /// <param name="pane">The pane.</param>
        /// <param name="startPointTime">The starting point time.</param>
        /// <param name="startPointValue">The starting point value.</param>
        /// <param name="endPointTime">The ending point time.</param>
        /// <param name="endPointValue">The ending point value.</param>
        public CdoFibArc(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue)
            : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
            // Arc labels are shown by default.
            IsDisplayValue = true;
        }


        /// <summary>
        /// Creates the retracement.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void CreateRetracement(double value)
        {
            // create the shape
            var retracementArc = new ArcSegment();

            // Each arc is a path with a single figure holding one segment; the update step looks
            // up Figures[0] and Segments[0] by these exact positions.
            var pathFigure = new PathFigure();
            pathFigure.Segments.Add(retracementArc);

            var geometry = new PathGeometry();
            geometry.Figures.Add(pathFigure);

            var path = new Path();
            path.Data = geometry;
            path.Stroke = Line.Stroke;
            path.StrokeThickness = 1;
            path.Fill = null;
            Panel.SetZIndex(path, 1000);
            Pane.AddElement(path);
            // Paths go into the same element list as the lines; the update step casts each one
            // back to Path.
            RetracementElements.Add(path);

            var label = new TextBlock();
            label.Foreground = path.Stroke;
            label.FontSize = 8;
            Panel.SetZIndex(label, 1000);
            Pane.AddElement(label);
            RetracementLabels.Add(label);
        }

        /// <summary>
        /// Updates the fibonacci elements.
        /// </summary>
        /// <param name="endBar">The ending bar.</param>
        protected override void UpdateFibonacciElements(int endBar)
        {
            // The arcs bulge away from the move: counterclockwise when the right handle is higher,
            // clockwise otherwise.
            var isHigh = RightHandle.Value > LeftHandle.Value;
            var moveWidth = Math.Abs(BaseHandle.Value - EndHandle.Value);

            // prevent a "division by zero" error
            if (moveWidth == 0 || double.IsNaN(moveWidth))
                return;

            // Projected X is used so the arcs can still be drawn when a handle lies beyond the
            // visible bars.
            var leftX = LeftHandle.XProjected;
            var leftY = LeftHandle.Y;
            var rightX = RightHandle.XProjected;
            var rightY = RightHandle.Y;

            // these calculations are about finding the radius of the circle
            var totalX = leftX - rightX;
            var totalY = leftY - rightY;
            // The full radius is the on-screen distance between the handles. For example, dx = 30
            // and dy = 40 give 50 pixels, so the 61.8 level has a radius of 30.9.
            var totalRadius = Math.Sqrt((totalX * totalX) + (totalY * totalY));

            // update each of the arcs
            for (int i = 0; i < RetracementElements.Count; i++)
            {
                // how far out this retracement line is
                var hypotenuse = totalRadius * (RetracementLevels[i] / 100);

                // shortcuts
                var path = RetracementElements[i] as Path;
                var geometry = path.Data as PathGeometry;
                var figure = geometry.Figures[0];
                var segment = figure.Segments[0] as ArcSegment;

                // update the start and end points of the arc
                figure.StartPoint = new Point(RightHandle.XProjected - hypotenuse, RightHandle.Y);
                segment.Point = new Point(RightHandle.XProjected + hypotenuse, RightHandle.Y);

                // update the radius of the arc
                segment.Size = new Size(hypotenuse, hypotenuse);

                // update the direction
                segment.SweepDirection = isHigh ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;

                // work backwards from the coordinates to get the exact retracement value
                var retracement = moveWidth * (RetracementLevels[i] / 100);
                // The level's price is measured back from the right handle, toward the left
                // handle's side of the move.
                var value = isHigh ?
                    RightHandle.Value - retracement : RightHandle.Value + retracement;

                // calulate the horizontal intercept
                leftX = LeftHandle.X;
                leftY = LeftHandle.Value;
                rightX = RightHandle.X;
                rightY = RightHandle.Value;

                // The label's X is where the line between the handles reaches that level's price;
                // NaN means it falls outside the chart.
                rightX = CalculateXIntercept(leftX, leftY, rightX, rightY, value);

                // only show the calculated value if the point is within the boundaries of the chart
                if (!double.IsNaN(rightX))
                {
                    // update the label position and value
                    Canvas.SetLeft(RetracementLabels[i], rightX);
                    Canvas.SetTop(RetracementLabels[i], Pane.ConvertValueToY(value));
                    RetracementLabels[i].Text = RetracementLevels[i].ToString("N1") + "%";
                }
                else
                {
                    // The text is cleared rather than hidden, so the label stays in place but
                    // shows nothing.
                    RetracementLabels[i].Text = String.Empty;
                }
            }
        }

    }
}
