/*
 * Draws a regression channel: a line fitted to closing prices between the handles, plus two dashed
 * lines offset below and above it by the largest absolute distance of any close from the fit.
 * RenderDrawingObject creates the lines. Update calls UpdateRegressionChannel when the later
 * handle's bar is valid and not past EndBar. That method refits, moves the handles onto the fit
 * and places all the lines, with optional left and right extension.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.Models;
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class CDORegressionChannel : CdoLineBased
    {
        private System.Windows.Shapes.Line bottomLine;
        private System.Windows.Shapes.Line mainLine;
        private System.Windows.Shapes.Line topLine;
        private LinearRegression _linearReg;

        public CDORegressionChannel(ChartPane pane, DateTime startPointTime, double startPointValue, DateTime endPointTime, double endPointValue) : base(pane, startPointTime, startPointValue, endPointTime, endPointValue)
        {
            this._linearReg = new LinearRegression();
        }

        /// <summary>
        /// Each extra line copies the main line's stroke, is 1 px thick, is dashed 1-on 1-off when
        /// asked, and sits at Z index 1000.
        /// </summary>
        private System.Windows.Shapes.Line AddLineToPane(bool isDashLine = false)
        {
            System.Windows.Shapes.Line root = new System.Windows.Shapes.Line {
                Stroke = base.Line.Stroke
            };
            if (isDashLine)
            {
                root.StrokeDashArray = new DoubleCollection { 1.0, 1.0 };
            }
            root.StrokeThickness = 1.0;
            Panel.SetZIndex(root, 0x3e8);
            base.Pane.AddElement(root);
            return root;
        }

        private void ExtendLines(ref double x1, ref double y1, ref double x2, ref double y2)
        {
            if (base.ExtendLeft)
            {
                y1 = this.CalculateYIntercept(x1, y1, x2, y2, 0.0);
                x1 = 0.0;
            }
            if (base.ExtendRight)
            {
                double endX = this.ChartHost.ConvertBarToX(this.ChartHost.EndBar);
                y2 = this.CalculateYIntercept(x1, y1, x2, y2, endX);
                x2 = endX;
            }
            if ((y1 == -2.147483648E+09) || (y2 == -2.147483648E+09))
            {
                x1 = this.LeftHandle.X;
                y1 = this.LeftHandle.Y;
                x2 = this.RightHandle.X;
                y2 = this.RightHandle.Y;
            }
        }

        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // The main line is made and styled first because AddLineToPane copies its Stroke.
            // Update runs before the main line is added to the pane, so mainLine, topLine and
            // bottomLine must already exist by then.
            this.Line = new System.Windows.Shapes.Line();
            base.ApplyLineStyle(this.Line);
            this.mainLine = this.AddLineToPane(false);
            this.topLine = this.AddLineToPane(true);
            this.bottomLine = this.AddLineToPane(true);
            base.ApplyLineStyle(this.Line);
            this.Update();
            Panel.SetZIndex(this.Line, 0x3e8);
            pane.AddElement(this.Line);
        }

        private void SetLinePoints(System.Windows.Shapes.Line ln, double x1, double y1, double x2, double y2)
        {
            if (!double.IsNaN(y2))
            {
                ln.X1 = x1;
                ln.Y1 = y1;
                ln.X2 = x2;
                ln.Y2 = y2;
            }
        }

        public override void Update()
        {
            base.Update();
            int bar = (this.BaseHandle.Date > this.EndHandle.Date) ? this.BaseHandle.Bar : this.EndHandle.Bar;
            if (bar != -1)
            {
                if (this.ChartHost.EndBar >= bar)
                {
                    this.UpdateRegressionChannel(bar);
                }
            }
        }

        protected void UpdateRegressionChannel(int endBar)
        {
            double distance;
            this._linearReg.Init();
            int leftBar = this.LeftHandle.Bar;
            int rightBar = this.RightHandle.Bar;
            // The fit uses close prices from LeftHandle.Bar to RightHandle.Bar inclusive. The same
            // range is scanned again below to find the widest residual.
            for (int i = leftBar; i <= rightBar; i++)
            {
                this._linearReg.Add((double) i, this.Bars.Close[i]);
            }
            this._linearReg.Complete();
            // Starts at double.MinValue so the first residual always replaces it. Example: if
            // PredictY gives 10.5, 11 and 11.5 for closes 10, 12 and 11, maxDistance ends at 1.
            double maxDistance = double.MinValue;
            for (int j = leftBar; j <= rightBar; j++)
            {
                distance = Math.Abs(this.Bars.Close[j] - this._linearReg.PredictY((double) j));
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                }
            }
            double leftValue = this._linearReg.PredictY((double) leftBar);
            double rightValue = this._linearReg.PredictY((double) rightBar);
            // A handle keeps its old value when its prediction is NaN or infinite.
            if (!double.IsNaN(leftValue) && !double.IsInfinity(leftValue))
            {
                this.LeftHandle.Value = leftValue;
            }
            if (!double.IsNaN(rightValue) && !double.IsInfinity(rightValue))
            {
                this.RightHandle.Value = rightValue;
            }
            double x1 = this.LeftHandle.X;
            double y1 = this.LeftHandle.Y;
            double x2 = this.RightHandle.X;
            double y2 = this.RightHandle.Y;
            this.ExtendLines(ref x1, ref y1, ref x2, ref y2);
            // mainLine and base.Line get the same points; base.Line is the line that
            // ApplyLineStyle styled.
            this.SetLinePoints(this.mainLine, x1, y1, x2, y2);
            this.SetLinePoints(base.Line, x1, y1, x2, y2);
            // Each offset line starts again from the handles' unextended X and is extended
            // separately, so it covers the same horizontal span as the centre line. With a fitted
            // value of 11 and maxDistance 1, topLine uses value 10 and bottomLine uses value 12.
            x1 = this.LeftHandle.X;
            x2 = this.RightHandle.X;
            y1 = base.Pane.ConvertValueToY(leftValue - maxDistance);
            y2 = base.Pane.ConvertValueToY(rightValue - maxDistance);
            this.ExtendLines(ref x1, ref y1, ref x2, ref y2);
            this.SetLinePoints(this.topLine, x1, y1, x2, y2);
            x1 = this.LeftHandle.X;
            x2 = this.RightHandle.X;
            y1 = base.Pane.ConvertValueToY(leftValue + maxDistance);
            y2 = base.Pane.ConvertValueToY(rightValue + maxDistance);
            this.ExtendLines(ref x1, ref y1, ref x2, ref y2);
            this.SetLinePoints(this.bottomLine, x1, y1, x2, y2);
        }
    }
}
