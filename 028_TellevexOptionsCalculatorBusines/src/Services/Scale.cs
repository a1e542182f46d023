/*
 * Converts chart data into pixel coordinates for a chart area of a given height and width. The
 * constructor captures the date span and price range once. Both public methods pass each date and
 * price through GetRelativePoint, which places dates left to right and puts the maximum price at
 * the top. One method builds an outline for the probability band and the other builds OHLC bars
 * with tooltips.
 */
namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    using Tellevex.OptionsCalculator.Common.Models;

    public class Scale
    {
        private readonly double _chartHeight;

        private readonly double _chartWidth;

        private double _currentPrice;

        private readonly DateTime _fromDate;

        private readonly double _maxPrice;

        /// <summary>
        /// Whole days from FromDate to ToDate, since TimeSpan.Days drops any fraction; it is zero
        /// when both fall on the same day.
        /// </summary>
        private readonly double _totalXPoints;

        private readonly double _totalYPoints;

        private DateTime _toDate;

        public Scale(ProbabilityChartData ChartData, double chartHeight, double chartWidth)
        {
            _chartHeight = chartHeight;
            _chartWidth = chartWidth;
            _totalXPoints = ChartData.ToDate.Subtract(ChartData.FromDate).Days;
            _totalYPoints = ChartData.MaxPrice - ChartData.MinPrice;
            _currentPrice = ChartData.Current;
            _fromDate = ChartData.FromDate;
            _toDate = ChartData.ToDate;
            _maxPrice = ChartData.MaxPrice;
        }

        /// <summary>
        /// Adds the negative series in order and then the positive series backwards, so the points
        /// run out along one edge and back along the other. With negative points N1, N2 and
        /// positive P1, P2 the order is N1, N2, P2, P1. A null series is skipped.
        /// </summary>
        public PointCollection GetRelativeProbabilityPointSeries(List<DataPoint> dataSeriesPosiProbability, List<DataPoint> dataSeriesNegaProbability)
        {
            PointCollection pointCollection = new PointCollection();

            if (dataSeriesNegaProbability != null)
            {
                foreach (DataPoint dataPoint in dataSeriesNegaProbability)
                {
                    var xData = dataPoint.Date.Subtract(_fromDate).Days;
                    var yData = dataPoint.Price;
                    Point relativePoint = this.GetRelativePoint(xData, yData);
                    pointCollection.Add(relativePoint);
                }
            }

            if (dataSeriesPosiProbability != null)
            {
                for (int i = dataSeriesPosiProbability.Count - 1; i >= 0; i--)
                {
                    var dataPoint = dataSeriesPosiProbability[i];
                    var xData = dataPoint.Date.Subtract(_fromDate).Days;
                    var yData = dataPoint.Price;
                    Point relativePoint = this.GetRelativePoint(xData, yData);
                    pointCollection.Add(relativePoint);
                }
            }

            return pointCollection;
        }

        public List<OhlcPoint> GetRelativeHistoryPointSeries(List<Ohlc> DataPointSeriesHistory)
        {
            List<OhlcPoint> ohlcPointList = new List<OhlcPoint>();
            bool useUtcTime = true;
            if (DataPointSeriesHistory != null)
            {
                foreach (Ohlc dataPoint in DataPointSeriesHistory)
                {
                    // History bars are measured from the day after FromDate. A bar four days after
                    // FromDate gets xData 3, and a bar on FromDate itself lands one day left of
                    // the origin.
                    var xData = dataPoint.Date.Subtract(_fromDate.AddDays(1)).Days;

                    Point openPoint = this.GetRelativePoint(xData, dataPoint.Open);
                    Point highPoint = this.GetRelativePoint(xData, dataPoint.High);
                    Point lowPoint = this.GetRelativePoint(xData, dataPoint.Low);
                    Point closePoint = this.GetRelativePoint(xData, dataPoint.Close);

                    HistoryTooltip tooltip = new HistoryTooltip();
                    tooltip.Date = dataPoint.Date;
                    tooltip.Open = dataPoint.Open;
                    tooltip.High = dataPoint.High;
                    tooltip.Low = dataPoint.Low;
                    tooltip.Close = dataPoint.Close;
                    tooltip.Label = "Close";

                    if (useUtcTime)
                    {
                        useUtcTime = false; // is it okay to use UTC time only for the first dataPoint; it is enough to determine whether market is open or closed

                        // The current time is taken as UTC shifted back five hours, and the cutoff
                        // as 16:00 on that shifted day. The first bar is labelled Last instead of
                        // Close when its day of month equals the shifted day and the cutoff has
                        // not passed. Only the day number is compared, not the month or the year.
                        var est = DateTime.UtcNow.AddHours(-5);
                        var utcMarketCloseTimeES = DateTime.UtcNow.AddHours(-5).Date.AddHours(16);

                        if (dataPoint.Date.Day == est.Day && est <= utcMarketCloseTimeES)
                        {
                            tooltip.Label = "Last";
                        }
                    }

                    // All four prices share the open point's X, since they were computed from the
                    // same xData.
                    OhlcPoint ohlcPoint = new OhlcPoint(openPoint.X, openPoint.Y, highPoint.Y, lowPoint.Y, closePoint.Y, tooltip);
                    ohlcPointList.Add(ohlcPoint);
                }
            }

            return ohlcPointList;
        }

        private Point GetRelativePoint(double xData, double ydata)
        {
            // in some cases it can be happened that FromDate is equal to the ToDate
            if (_totalXPoints == 0)
            {
                return new Point(0, 0);
            }

            double yFowBottomGap = _maxPrice - ydata;
            // This reduces to height times (max minus price) over the price range. With prices
            // from 100 to 200 and a height of 300, a price of 150 gives y 150, 200 gives 0 at the
            // top and 100 gives 300 at the bottom. An equal max and min makes the range zero, and
            // the double division then yields NaN or infinity rather than an exception.
            double y = _chartHeight - _chartHeight * (_totalYPoints - yFowBottomGap) / _totalYPoints;
            // With a width of 600 over a 30-day span, xData 15 lands at x 300.
            double x = _chartWidth * (xData / _totalXPoints);

            return new Point(x, y);
        }
    }
}
