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
    public class RecogniaSupportResistanceGlyph : ChartGlyph<RecogniaTrendLines>
    {
        /// <summary>
        /// Both elements are created on the first render and reused, so later renders update them
        /// in place.
        /// </summary>
        private RecogniaTrendLineElement _supportLine;
        private RecogniaTrendLineElement _resistanceLine;
        private DelegateCommand _modifyCommand;
        private DelegateCommand _deleteCommand;
        private PriceToYConverter _priceToYConverter;

        /// <summary>
        /// Initializes a new instance of <see cref="RecogniaSupportResistanceGlyph"/>
        /// </summary>
        /// <param name="data">The Recognia trend lines for this security</param>
        public RecogniaSupportResistanceGlyph(RecogniaTrendLines data) : this(data, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RecogniaSupportResistanceGlyph"/>
        /// </summary>
        /// <param name="data">The Recognia trend lines for this security</param>
        /// <param name="modifyCommand">The command to execute when the user indicates they'd like to modify the trend line value</param>
        /// <param name="deleteCommand">The command to execute when the user indicates they'd like to delete the trend line</param>
        public RecogniaSupportResistanceGlyph(RecogniaTrendLines data, DelegateCommand modifyCommand, DelegateCommand deleteCommand) : base(data)
        {
            _priceToYConverter = new PriceToYConverter();
            // Both commands are null when built through the single-argument constructor, and both
            // lines receive the same pair.
            _modifyCommand = modifyCommand;
            _deleteCommand = deleteCommand;
        }

        /// <summary>
        /// Gets the GUI used to draw the trend lines
        /// </summary>
        public override GlyphElement Glyph
        {
            get
            {
                // Lines and labels are added to the pane in Render, so no glyph element is
                // exposed.
                return null;
            }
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
        /// Renders the support and resistance lines in the specified bars array
        /// </summary>
        /// <param name="startBar">The starting bar to render this Glyph in</param>
        /// <param name="endBar">The ending bar to render this Glyph in</param>
        /// <param name="pane">The ChartPane to use to render the pricebars on</param>
		public override void Render(int startBar, int endBar, ChartPane pane)
		{
			double xEnd = pane.Chart.ConvertBarToX(endBar);

            var coloredLine = new TrendLineTypeToColorConverter();
            
            if (_supportLine == null)
            {
                _supportLine = new RecogniaTrendLineElement();
            }
            // Value holds a vertical pixel position converted from the price, while the margin
            // labels below take the raw prices instead.
            _supportLine.Value = pane.ConvertValueToY(Data.Support);
            _priceToYConverter.ChartPane = pane;
			// Each line spans horizontally up to the x position of the last rendered bar.
			_supportLine.Width = xEnd;
            // Apart from Value, TrendLineType is the only setting that differs between the two
            // elements, because both share the same commands.
            _supportLine.TrendLineType = Ralrivik.Commons.Services.Recognia.RecogniaTrendLineType.Support;
            _supportLine.ModifyCommand = _modifyCommand;
            _supportLine.DeleteCommand = _deleteCommand;

            if (_resistanceLine == null)
            {
                _resistanceLine = new RecogniaTrendLineElement();
            }            
            _resistanceLine.Value = pane.ConvertValueToY(Data.Resistance);
            _resistanceLine.Width = xEnd;
            _resistanceLine.TrendLineType = Ralrivik.Commons.Services.Recognia.RecogniaTrendLineType.Resistance;
            _resistanceLine.ModifyCommand = _modifyCommand;
            _resistanceLine.DeleteCommand = _deleteCommand;

            pane.AddElement(_supportLine, true);
            pane.AddElement(_resistanceLine, true);

            var supportBrush = coloredLine.Convert(Ralrivik.Commons.Services.Recognia.RecogniaTrendLineType.Support, null, null, null) as SolidColorBrush;
            // Fallback colours, used when the converter returns null or a brush that is not a
            // SolidColorBrush.
            supportBrush = supportBrush ?? new SolidColorBrush(Color.FromArgb(255, 25, 98, 200));
            var resistanceBrush = coloredLine.Convert(Ralrivik.Commons.Services.Recognia.RecogniaTrendLineType.Resistance, null, null, null) as SolidColorBrush;
            resistanceBrush = resistanceBrush ?? new SolidColorBrush(Color.FromArgb(255, 0, 169, 101));

            // Labels show the raw support and resistance prices, not the converted Y positions.
            pane.AddMarginLabel(Data.Support, supportBrush);
            pane.AddMarginLabel(Data.Resistance, resistanceBrush);
		}

        public override double GetHighestValue(int bar)
        {
            // The upper bound comes only from resistance, and the lower bound only from support. A
            // value of zero or below yields NaN for that side. bar is ignored because both lines
            // are horizontal.
            if (Data.Resistance > 0)
            {
                return Data.Resistance;
            }
            return double.NaN;
        }

        public override double GetLowestValue(int bar)
        {
            if (Data.Support > 0)
            {
                return Data.Support;
            }
            return double.NaN;
        }
    }
}
