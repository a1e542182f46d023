/*
 * Draws Fibonacci time zones: the base vertical line plus vertical lines at bar offsets 1, 2, 3,
 * 5, 8 and so on after the base handle, each labelled with its offset. All the zone lines share
 * one Path, whose GeometryGroup is rebuilt on every Update together with the labels.
 */
namespace Tellevex.WealthLab.Chart.DrawingObjects
{
    using Tellevex.WealthLab.Chart.UserControls;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    public class CdoFibTimeZone : CDOVerticalLine
    {
        private Path _path;
        private readonly List<TextBlock> _labels = new List<TextBlock>();

        public CdoFibTimeZone(ChartPane pane, DateTime currentPointTime, double currentPointValue) : base(pane, currentPointTime, currentPointValue)
        {
        }

        public override void Update()
        {
            base.Update();
            // Update needs the _path made in RenderDrawingObject. Old geometry and labels are
            // removed first so repeated updates do not stack.
            GeometryGroup data = (GeometryGroup) this._path.Data;
            data.Children.Clear();
            while (this._labels.Count > 0)
            {
                TextBlock label = this._labels[0];
                this._labels.RemoveAt(0);
                base.Pane.mainCanvas.Children.Remove(label);
            }
            int fib = 1;
            int previousFib = 1;
            int barNumber = this.BaseHandle.Bar + fib;
            // Example: base bar 100 and EndBar 110 give lines at bars 101, 102, 103, 105 and 108;
            // the next offset, 13, reaches bar 113 and ends the loop. Offsets before StartBar are
            // skipped but still advance the sequence.
            while (barNumber <= this.ChartHost.EndBar)
            {
                if (barNumber >= this.ChartHost.StartBar)
                {
                    LineGeometry geometry = new LineGeometry();
                    double x = this.ChartHost.ConvertBarToX(barNumber);
                    geometry.StartPoint = new System.Windows.Point(x, 0.0);
                    geometry.EndPoint = new System.Windows.Point(x, base.Pane.ActualHeight);
                    data.Children.Add(geometry);
                    this.CreateFibLabel(x, fib);
                }
                // Advances the Fibonacci pair: with (fib, previousFib) = (3, 2) the next pair is (5, 3).
                // The first two steps both give 1 and 2.
                int currentFib = fib;
                fib += previousFib;
                previousFib = currentFib;
                barNumber = this.BaseHandle.Bar + fib;
            }
        }

        private void CreateFibLabel(double x, int fib)
        {
            TextBlock t = new TextBlock {
                Foreground = new SolidColorBrush(base.Color),
                Text = fib.ToString(),
                FontSize = 8.0
            };
            this._labels.Add(t);
            Canvas.SetLeft(t, x);
            // Labels sit near the bottom of the pane, raised by the pane menu's height plus 16 px.
            Canvas.SetTop(t, base.Pane.ActualHeight - (base.Pane.gridPaneMenu.ActualHeight + 16.0));
            base.Pane.AddElement(t);
        }

        protected override void RenderDrawingObject(int startBar, int endBar, ChartPane pane)
        {
            // One unfilled 1 px path in the object's colour holds every zone line. It is created
            // here because Update casts its Data to GeometryGroup.
            this._path = new Path();
            this._path.Stroke = new SolidColorBrush(base.Color);
            this._path.StrokeThickness = 1.0;
            this._path.Fill = null;
            this._path.Data = new GeometryGroup();
            pane.AddElement(this._path);
            base.RenderDrawingObject(startBar, endBar, pane);
        }
    }
}
