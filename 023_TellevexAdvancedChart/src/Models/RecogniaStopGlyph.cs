using System.Windows.Media;
using Tellevex.AdvancedChart.UserControls;
using Tellevex.AdvancedChart.Converters;
using Tellevex.WealthLab.Chart.Converters;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.WealthLab.Chart.UserControls;
using Tellevex.Components;
using Tellevex.Ralrivik.Commons.Interactivity.Commanding;

namespace Tellevex.AdvancedChart.Models
{
    /// <summary>
    /// This class is effectively an adapter so that the <see cref="RecogniaTrendLines"/> object model can
    /// be added to the chart glyphs collection.
    /// </summary>
    public class RecogniaStopGlyph : ChartGlyph<RecogniaTrendLines>
    {
        /// <summary>
        /// Created on the first render and reused afterwards, so later renders reposition this same
        /// element rather than creating another.
        /// </summary>
        private RecogniaTrendLineElement _line;
        private DelegateCommand _modifyCommand;
        private DelegateCommand _deleteCommand;

        /// <summary>
        /// Initializes a new instance of <see cref="RecogniaStopGlyph"/>
        /// </summary>
        /// <param name="data">The Recognia trend lines for this security</param>
        public RecogniaStopGlyph(RecogniaTrendLines data) : this(data, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecogniaStopGlyph"/>
        /// </summary>
        /// <param name="data">The Recognia trend lines for this security</param>
        /// <param name="modifyCommand">The command to execute when the user indicates they'd like to modify the trend line value</param>
        /// <param name="deleteCommand">The command to execute when the user indicates they'd like to delete the trend line</param>
        public RecogniaStopGlyph(RecogniaTrendLines data, DelegateCommand modifyCommand, DelegateCommand deleteCommand) : base(data)
        {
            // Either command is null when built through the single-argument constructor, and the
            // null is passed on to the line element as it is.
            _modifyCommand = modifyCommand;
            _deleteCommand = deleteCommand;
        }

        /// <summary>
        /// Gets the GUI used to draw the trend lines
        /// </summary>
        public override GlyphElement Glyph
        {
            // Drawing happens through the element and margin label added in Render, so no glyph
            // element is exposed here.
            get { return null; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this glyph has a tool tip
        /// </summary>
        public override bool HasToolTip
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether or not the mouse is currently over this element
        /// </summary>
        /// <param name="x">The horizontal position of the mouse</param>
        /// <param name="y">The vertical position of the mouse</param>
        /// <param name="bar">The range in the bars array that will be rendered</param>
        /// <returns>True if the mouse is currently over this element, false otherwise</returns>
        public override bool IsMouseOver(double x, double y, int bar)
        {
            return false;
        }

        /// <summary>
        /// Renders the stop line in the specified bars array
        /// </summary>
        /// <param name="startBar">The starting bar to render this Glyph in</param>
        /// <param name="endBar">The ending bar to render this Glyph in</param>
        /// <param name="pane">The ChartPane to use to render the pricebars on</param>
		public override void Render(int startBar, int endBar, ChartPane pane)
		{
			double xEnd = pane.Chart.ConvertBarToX(endBar);

            var coloredLine = new TrendLineTypeToColorConverter();

            if (_line == null)
            {
                _line = new RecogniaTrendLineElement();
            }
            // Value is a vertical pixel position converted from the stop price, while the margin
            // label below takes the raw price.
            _line.Value = pane.ConvertValueToY(Data.Stop);
            // The line spans horizontally up to the x position of the last rendered bar.
            _line.Width = xEnd;
            // The stop has no line type of its own and is drawn with the Pivot type and its
            // colour.
            _line.TrendLineType = Ralrivik.Commons.Services.Recognia.RecogniaTrendLineType.Pivot;
            _line.ModifyCommand = _modifyCommand;
            _line.DeleteCommand = _deleteCommand;
            pane.AddElement(_line, true);
            var stopBrush = coloredLine.Convert(Ralrivik.Commons.Services.Recognia.RecogniaTrendLineType.Pivot, null, null, null) as SolidColorBrush;
            // Fallback colour, used when the converter returns null or something other than a
            // SolidColorBrush.
            stopBrush = stopBrush ?? new SolidColorBrush(Color.FromArgb(255, 122, 41, 254));
            pane.AddMarginLabel(Data.Stop, stopBrush);
		}

        public override double GetHighestValue(int bar)
        {
            // A horizontal line has the same value at every bar, so bar is ignored. A stop of zero
            // or below is reported as NaN instead of a price.
            if (Data.Stop > 0)
            {
                return Data.Stop;
            }
            return double.NaN;
        }

        public override double GetLowestValue(int bar)
        {
            // Same rule as GetHighestValue, so a single stop price gives both the highest and the
            // lowest value.
            if (Data.Stop > 0)
            {
                return Data.Stop;
            }
            return double.NaN;
        }
    }
}
