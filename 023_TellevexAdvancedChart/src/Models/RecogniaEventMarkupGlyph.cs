/*
 * Draws an event's markup on a chart pane as line paths or rectangular regions, plus a menu wired
 * to optional modify and delete commands. Render first checks that markup exists and that the
 * location is date/value based, then positions the lazily created element on the canvas. It
 * converts each markup point from its date and its price, volume or number into pane pixels and
 * builds path geometries from them. Lines take precedence, so regions are drawn only when there
 * are none. The element and menu are created once and re-bound on every render.
 */
using Tellevex.AdvancedChart.UserControls;
using Tellevex.AdvancedChart.ViewModels;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;
using Tellevex.Ralrivik.Commons.Services.Recognia;
using Tellevex.WealthLab.Chart.Enums;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tellevex.AdvancedChart.Models
{
    public class RecogniaEventMarkupGlyph : ChartGlyph<RecogniaEventMarkupDescriptor>
    {
        GlyphElement _glyph;
        RecogniaEventMarkupMenu _menu;
        private DelegateCommand<RecogniaEventModel> _modifyCommand;
        private DelegateCommand<RecogniaEventModel> _deleteCommand;

        /// <summary>
        /// Leaves both commands null, so the menu is handed null commands.
        /// </summary>
        public RecogniaEventMarkupGlyph(RecogniaEventMarkupDescriptor data)
            : this(data, null, null)
        {

        }

        public RecogniaEventMarkupGlyph(RecogniaEventMarkupDescriptor data, DelegateCommand<RecogniaEventModel> modifyCommand, DelegateCommand<RecogniaEventModel> deleteCommand)
            : base(data)
        {
            _modifyCommand = modifyCommand;
            _deleteCommand = deleteCommand;
        }

        public override GlyphElement Glyph
        {
            get
            {
                if (_glyph == null)
                {
                    _glyph = new RecogniaEventMarkupElement();
                }
                return _glyph;
            }
        }

        public override void Render(int startBar, int endBar, ChartPane pane)
        {
            var markupGlyph = this.Glyph as RecogniaEventMarkupElement;
            // Clearing first makes the next assignment a real change, so bindings re-evaluate even
            // when Data is the same object as last time.
            markupGlyph.DataContext = null;
            markupGlyph.DataContext = base.Data;

            // Nothing is added to the pane when there is no markup, when both lines and regions
            // are empty, or when the glyph cannot plot. The element's DataContext has still been
            // set above.
            if (_glyph == null || base.Location == null || !this.CanPlot || Data.RecogniaEvent.RecogniaEvent.Markup == null || (Data.RecogniaEvent.RecogniaEvent.Markup.Lines.Count <= 0 && Data.RecogniaEvent.RecogniaEvent.Markup.Regions.Count <= 0))
            {
                return;
            }

            // Only a location with a date X and a value Y is supported; any other coordinate type
            // skips drawing.
            if (!(base.Location.X.Type == XCoordinateType.DateTime && base.Location.Y.Type == YCoordinateType.Value))
            {
                return;
            }

            if (base.ChartHost == null)
            {
                var chart = pane.Chart;
            }

            var left = base.Location.X.X;
            var top = base.Location.Y.Y;
            markupGlyph.SetValue(Canvas.LeftProperty, left + base.Location.XOffset);
            markupGlyph.SetValue(Canvas.TopProperty, top + base.Location.YOffset);
            // A Z-index of 30 places the markup above elements with a lower index in the same
            // panel.
            markupGlyph.SetValue(Panel.ZIndexProperty, 30);

            if (Data.RecogniaEvent.RecogniaEvent.Markup.Lines.Count > 0)
            {
                // Non-trend lines go to PathData and trend lines to TrendPathData, except a trend
                // line named "trend_line", which neither path draws.
                markupGlyph.PathData = GeneratePathData(Data.RecogniaEvent.RecogniaEvent.Markup.Lines.Where(line => line.LineType != RecogniaEventMarkupLineType.Trend).ToList(), pane);
                markupGlyph.TrendPathData = GeneratePathData(Data.RecogniaEvent.RecogniaEvent.Markup.Lines.Where(line => line.LineType == RecogniaEventMarkupLineType.Trend && line.Name != "trend_line").ToList(), pane);
            }
            else
            {
                // Regions are drawn only when there are no lines at all.
                markupGlyph.RegionData = GenerateRegionData(Data.RecogniaEvent.RecogniaEvent.Markup.Regions, pane);
            }

            // The menu is kept across renders, but its commands, abbreviation flag and DataContext
            // are reset each time so they follow the current Data.
            if (_menu == null)
            {
                _menu = new RecogniaEventMarkupMenu();
            }
            _menu.ModifyCommand = _modifyCommand;
            _menu.DeleteCommand = _deleteCommand;
            _menu.HasAbbreviation = !string.IsNullOrEmpty(Data.RecogniaEvent.RecogniaEvent.RecogniaEventType.Abbreviation);
            _menu.DataContext = null;
            _menu.DataContext = base.Data;

            pane.AddElement(markupGlyph, true);
            pane.AddMenu(_menu, true);
        }

        public override double GetHighestValue(int bar)
        {
            // Returns NaN for every bar, so this glyph reports no value of its own for a bar.
            return double.NaN;
        }

        public override double GetLowestValue(int bar)
        {
            return double.NaN;
        }

        private Geometry GenerateRegionData(System.Collections.Generic.List<RecogniaEventMarkupRegion> regions, ChartPane pane)
        {
            var pathData = new PathGeometry();
            regions.ForEach(region =>
            {
                var figure = new PathFigure();
                pathData.Figures.Add(figure);

                double padding = 0;
                // Padding may carry a "px" suffix, so "4px" becomes 4; if parsing fails, TryParse
                // leaves padding at 0.
                if (!string.IsNullOrWhiteSpace(region.Padding))
                {
                    var regionPadding = region.Padding.Replace("px", "");
                    double.TryParse(regionPadding, out padding);
                }
                Point startPoint = Convert(region.Start, pane);
                Point endPoint = Convert(region.End, pane);

                // Padding widens the rectangle on all sides. For example, start (100,200), end
                // (150,180) and padding 4 give x 96 to 154 and y 176 to 204, where a larger Y is
                // lower on screen.
                double max_x = Math.Max(startPoint.X, endPoint.X) + padding;
                double min_x = Math.Min(startPoint.X, endPoint.X) - padding;
                double max_y = Math.Max(startPoint.Y, endPoint.Y) + padding;
                double min_y = Math.Min(startPoint.Y, endPoint.Y) - padding;

                figure.StartPoint = new Point
                {
                    X = min_x,
                    Y = max_y
                }; //bottom left corner
                //following segments are drawn clockwise
                var segment1 = new LineSegment() { Point = new Point { X = min_x, Y = min_y } }; //upper left corner
                var segment2 = new LineSegment() { Point = new Point { X = max_x, Y = min_y } };//upper right corner;
                var segment3 = new LineSegment() { Point = new Point { X = max_x, Y = max_y } };//lower right corner
                figure.Segments.Add(segment1);
                figure.Segments.Add(segment2);
                figure.Segments.Add(segment3);
                // Closing the figure adds the fourth edge, back to the bottom-left start point.
                figure.IsClosed = true;
            });

            return pathData;
        }

        /// <summary>
        /// Each line becomes its own open figure, with a single segment from its start point to its
        /// end point.
        /// </summary>
        private Geometry GeneratePathData(System.Collections.Generic.List<RecogniaEventMarkupLine> lines, ChartPane pane)
        {
            var pathData = new PathGeometry();
            lines.ForEach(line =>
            {
                var figure = new PathFigure();
                pathData.Figures.Add(figure);

                figure.StartPoint = Convert(line.Start, pane);
                var segment = new LineSegment();
                segment.Point = Convert(line.End, pane);
                figure.Segments.Add(segment);
            });

            return pathData;
        }

        private System.Windows.Point Convert(RecogniaEventMarkupPoint pt, ChartPane pane)
        {
            // x is always overwritten by the date conversion, but y stays -1000 when the point has
            // no price, volume or number.
            var x = -1000.0;
            var y = -1000.0;

            x = pane.Chart.ConvertDateToX(pt.Date); 
            // When more than one value is set, price wins over volume and volume wins over number.
            if (pt.Price.HasValue)
            {
                y = pane.ConvertValueToY(pt.Price.Value);
            }
            else if (pt.Volume.HasValue)
            {
                y = pane.ConvertValueToY((double)pt.Volume.Value);
            }
            else if (pt.Number.HasValue)
            {
                y = pane.ConvertValueToY((double)pt.Number.Value);
            }

            return new System.Windows.Point(x, y);
        }
    }
}
