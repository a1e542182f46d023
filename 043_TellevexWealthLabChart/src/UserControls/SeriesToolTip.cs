/*
 * Shows the description and formatted value of one series at a bar. The value text uses the series
 * colour, darkened until its luminance is 128 or below. Template parts are found in
 * OnApplyTemplate, and Update fills whichever ones exist.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.WealthLab.Chart.Models;
using Tellevex.Components.Extensions;

namespace Tellevex.WealthLab.Chart.UserControls
{
    [TemplatePart(Name = ElementLabelTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementValueTextBlockName, Type = typeof(TextBlock))]
    public class SeriesToolTip : ChartToolTip
    {
        private const string ElementLabelTextBlockName = "PART_LabelTextBlock";
        private const string ElementValueTextBlockName = "PART_ValueTextBlock";

        private TextBlock ElementLabelTextBlock;
        private TextBlock ElementValueTextBlock;

        private readonly SeriesStyle _ss;

        static SeriesToolTip() 
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SeriesToolTip), new FrameworkPropertyMetadata(typeof(SeriesToolTip)));
        }

        public SeriesToolTip(SeriesStyle ss)
        {
            DefaultStyleKey = typeof(SeriesToolTip);
            _ss = ss;
        }
        
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Hard casts: a part of the wrong type throws InvalidCastException, while a missing
            // part stays null and is skipped in Update.
            ElementLabelTextBlock = (TextBlock)GetTemplateChild(ElementLabelTextBlockName);
            ElementValueTextBlock = (TextBlock)GetTemplateChild(ElementValueTextBlockName);
        }

        protected override void Update(int bar)
        {
            if (ElementLabelTextBlock != null)
                ElementLabelTextBlock.Text = _ss.Series.Description;

            if (ElementValueTextBlock != null)
            {
                // The value is always shown with two decimals, whatever the symbol's precision.
                ElementValueTextBlock.Text = _ss.Series[bar].ToString("N2");
                Color foreground = _ss.Color;
                // Darker is applied repeatedly until Luminance() no longer exceeds 128; a colour
                // already at or below 128 is used as it is.
                while (foreground.Luminance() > 128)
                    foreground = foreground.Darker();
                ElementValueTextBlock.Foreground = new SolidColorBrush(foreground);
            }
        }
    }
}
