/*
 * Read-write flags for showing or hiding individual chart features: panels and menus such as
 * tools, drawing, indicators, compare and zoom; overlays such as events and tax lots; and layout
 * details such as grids, axis margins, price labels and date pickers.
 */
namespace Tellevex.AdvancedChart.Common.Contracts
{
    public interface IAdvancedChartVisibility
    {
        bool IsTrackBallVisible { get; set; }

        bool AllowPaddingSpace { get; set; }

        bool IsToolsVisible { get; set; }

        bool IsDrawVisible { get; set; }

        bool IsIndicatorsVisible { get; set; }

        bool IsEventsVisible { get; set; }

        bool IsTaxLotsVisible { get; set; }

        bool IsTechnicalAnalysisVisible { get; set; }

        bool IsCompareVisible { get; set; }

        bool IsSettingsVisible { get; set; }

        bool IsZoomVisible { get; set; }

        bool IsHistoryBarVisible { get; set; }

        bool IsFrequencyBarVisible { get; set; }

        bool IsRightAxisMarginVisible { get; set; }

        bool IsHorizontalGridVisible { get; set; }

        bool IsVerticalGridVisible { get; set; }

        bool IsXAxisMarginVisible { get; set; }

        bool IsPriceLabelsVisible { get; set; }

        bool IsPricePaneMenuVisiable { get; set; }

        bool IsDatePickersVisible { get; set; }
    }
}
