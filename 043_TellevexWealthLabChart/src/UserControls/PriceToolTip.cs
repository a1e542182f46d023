/*
 * Shows one bar's date, optional time, open, high, low, close and percent change from the previous
 * close. Template parts are looked up in OnApplyTemplate, and Update writes into whichever of them
 * exist. Price data comes from the ChartStyle passed to the constructor. The change is also stored
 * in the Change dependency property alongside its text.
 */
using System.Windows;
using System.Windows.Controls;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
    /// <summary>
    /// Every part is optional: Update checks each one for null before writing to it.
    /// </summary>
    [TemplatePart(Name = ElementDateTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementTimeLabelTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementTimeTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementOpenTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementHighTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementCloseTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementChangeTextBlockName, Type = typeof(TextBlock))]
    [TemplatePart(Name = ElementLowTextBlockName, Type = typeof(TextBlock))]
    public class PriceToolTip : ChartToolTip
    {
        private const string ElementDateTextBlockName = "PART_DateTextBlock";
        private const string ElementTimeLabelTextBlockName = "PART_TimeLabelTextBlock";
        private const string ElementTimeTextBlockName = "PART_TimeTextBlock";
        private const string ElementOpenTextBlockName = "PART_OpenTextBlock";
        private const string ElementHighTextBlockName = "PART_HighTextBlock";
        private const string ElementLowTextBlockName = "PART_LowTextBlock";
        private const string ElementCloseTextBlockName = "PART_CloseTextBlock";
        private const string ElementChangeTextBlockName = "PART_ChangeTextBlock";

        /// <summary>
        /// These stay null until OnApplyTemplate runs and stay null for any part the template does
        /// not define.
        /// </summary>
        private TextBlock ElementDateTextBlock;
        private TextBlock ElementTimeLabelTextBlock;
        private TextBlock ElementTimeTextBlock;
        private TextBlock ElementOpenTextBlock;
        private TextBlock ElementHighTextBlock;
        private TextBlock ElementLowTextBlock;
        private TextBlock ElementCloseTextBlock;
        private TextBlock ElementChangeTextBlock;

        private readonly ChartStyle _cs;

        /// <summary>
        /// Holds the last computed percent change, with a default of 0.0 until a bar after the
        /// first is shown.
        /// </summary>
        public static readonly DependencyProperty ChangeProperty = DependencyProperty.Register(
            "Change", typeof(double), typeof(PriceToolTip), new PropertyMetadata(0.0));

        static PriceToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PriceToolTip), new FrameworkPropertyMetadata(typeof(PriceToolTip)));
        }

        public PriceToolTip(ChartStyle cs)
        {
            DefaultStyleKey = typeof(PriceToolTip);
            _cs = cs;
        }

        /// <summary>
        /// The hard casts mean a part that exists under the right name but is not a TextBlock
        /// throws InvalidCastException, while a missing part just yields null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ElementDateTextBlock = (TextBlock)GetTemplateChild(ElementDateTextBlockName);
            ElementTimeLabelTextBlock = (TextBlock)GetTemplateChild(ElementTimeLabelTextBlockName);
            ElementTimeTextBlock = (TextBlock)GetTemplateChild(ElementTimeTextBlockName);
            ElementOpenTextBlock = (TextBlock)GetTemplateChild(ElementOpenTextBlockName);
            ElementHighTextBlock = (TextBlock)GetTemplateChild(ElementHighTextBlockName);
            ElementLowTextBlock = (TextBlock)GetTemplateChild(ElementLowTextBlockName);
            ElementCloseTextBlock = (TextBlock)GetTemplateChild(ElementCloseTextBlockName);
            ElementChangeTextBlock = (TextBlock)GetTemplateChild(ElementChangeTextBlockName);
        }

        protected override void Update(int bar)
        {
            // Load data
            var bars = _cs.Bars;
            // The number of decimals comes from the symbol: with Decimals = 2 the format is "N2",
            // so 1234.5 is shown as 1,234.50 in a culture that uses those separators.
            var format = "N" + bars.SymbolInfo.Decimals;

            if (ElementDateTextBlock != null)
                ElementDateTextBlock.Text = bars.Date[bar].ToString("MM/dd/yyyy");

            // The time label and time value are handled only as a pair; if either is missing,
            // neither is touched.
            if (ElementTimeLabelTextBlock != null && ElementTimeTextBlock != null)
            {
                // Daily and longer bars carry no useful time, so both the label and the value
                // collapse; the time text is left as it was.
                if (bars.IsIntraday)
                {
                    ElementTimeTextBlock.Text = bars.Date[bar].ToString("h:mm tt");

                    ElementTimeLabelTextBlock.Visibility = Visibility.Visible;
                    ElementTimeTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    ElementTimeLabelTextBlock.Visibility = Visibility.Collapsed;
                    ElementTimeTextBlock.Visibility = Visibility.Collapsed;
                }
            }

            if (ElementOpenTextBlock != null)
                ElementOpenTextBlock.Text = bars.Open[bar].ToString(format);

            if (ElementHighTextBlock != null)
                ElementHighTextBlock.Text = bars.High[bar].ToString(format);

            if (ElementLowTextBlock != null)
                ElementLowTextBlock.Text = bars.Low[bar].ToString(format);

            if (ElementCloseTextBlock != null)
                ElementCloseTextBlock.Text = bars.Close[bar].ToString(format);

            if (ElementChangeTextBlock != null)
            {
                // The first bar has no earlier close, so its change text is cleared and Change
                // keeps its previous value.
                if (bar == 0)
                    ElementChangeTextBlock.Text = string.Empty;
                else
                {
                    var close = bars.Close[bar];
                    var closeBefore = bars.Close[bar - 1];
                    // Percent change against the previous close: a close of 105 after 100 gives
                    // (105 - 100) * 100 / 100 = 5, shown as "5.00%".
                    var change = (close - closeBefore) * 100 / closeBefore;

                    ElementChangeTextBlock.Text = change.ToString("N2") + "%";
                    // The raw number is stored as well as the formatted text, so it can be read
                    // without parsing the string.
                    Change = change;
                }
            }
        }

        /// <summary>
        /// CLR wrapper around ChangeProperty.
        /// </summary>
        public double Change
        {
            get { return (double)GetValue(ChangeProperty); }
            set { SetValue(ChangeProperty, value); }
        }
    }
}
