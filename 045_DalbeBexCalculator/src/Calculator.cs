using DalbeBex.Calculator.DomainEntities;
using DalbeBex.Calculator.DomainEntities.Contracts;
using DalbeBex.Calculator.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DalbeBex.Calculator
{
    /// <summary>
    /// Computes, on the client, the values of a chartData reply at prices and dates the reply
    /// does not hold. It is built from the reply's "parameters" element, which ChartData reads:
    /// "underlying" (symbol, lastTrade, volatility), "symbols"/"symbol" (the legs) and
    /// "charts"/"chart" (id, type, xAxis) with "seriesCollection"/"series" (id, seriesType, serie,
    /// date, daysToExp, volShift, rateShift, rate, volatility, excludeExpired). The chart and
    /// series ids are the ones the reply's own charts carry.
    ///
    /// A series of type Date (a profit/loss chart) values the legs whose "serie" equals its own:
    /// the result is the money gained or lost at the price on the date. Its own date is "date",
    /// or, when absent, daysToExp days before the first expiration of its legs (daysToExp 0 is
    /// the expiration series).
    /// A series of type Price (a price probability chart) gives the chance, in percent (0 to
    /// 100), that the underlying ends above the price on the date, counted from today with a
    /// lognormal walk from lastTrade.
    ///
    /// The names the code does not show are the plainest: "lastTrade" price and "volatility" on
    /// the underlying (see UnderlyingData). Volatilities and rates are in percent (25 is 25%);
    /// volShift changes the volatility by that percent of itself (10 turns 20 into 22) and
    /// rateShift adds that many points to the rate. A leg without an implied volatility takes
    /// the series' volatility, else the chart's xAxis volatility, else the underlying's; a leg
    /// without a rate takes the series' rate.
    /// </summary>
    public class Calculator
    {
        private ChartData _chartData;

        /// <summary>
        /// A null element throws ArgumentException and a missing "symbols" element a
        /// NullReferenceException (see ChartData).
        /// </summary>
        public Calculator(XElement parameters)
        {
            _chartData = new ChartData(parameters);
        }

        /// <summary>
        /// The series' value at the price on the series' own date.
        /// </summary>
        public double GetResult(int chartId, int seriesId, double price)
        {
            Chart chart = GetChart(chartId);
            Series series = GetSeries(chart, seriesId);
            return GetResult(chart, series, GetSeriesDate(series), price);
        }

        /// <summary>
        /// The series' value at the price on the given date. An unknown chart or series id throws
        /// ArgumentException; a series of another type than Date or Price throws
        /// NotSupportedException.
        /// </summary>
        public double GetResult(int chartId, int seriesId, DateTime date, double price)
        {
            Chart chart = GetChart(chartId);
            return GetResult(chart, GetSeries(chart, seriesId), date, price);
        }

        private double GetResult(Chart chart, Series series, DateTime date, double price)
        {
            switch (series.SeriesType)
            {
                case eSeriesType.Date:
                    return GetProfitLoss(chart, series, date, price);
                case eSeriesType.Price:
                    return GetChanceAbove(chart, series, date, price);
                default:
                    throw new NotSupportedException("Series type " + series.SeriesType);
            }
        }

        private double GetProfitLoss(Chart chart, Series series, DateTime date, double price)
        {
            double result = 0;
            foreach (ILeg leg in GetLegs(series))
            {
                // Legs that expired before the date drop out only when the series asks for it;
                // otherwise they stay at their value on expiration day.
                if (series.ExcludeExpired && leg.IsExpired(date))
                    continue;
                double volatility = leg.Volatility > 0 ? leg.Volatility : GetVolatility(chart, series);
                double rate = (leg.Rate != 0 ? leg.Rate : series.Rate) + series.RateShift;
                result += leg.ProfitLoss(price, date, ShiftVolatility(volatility, series) / 100, rate / 100);
            }
            return result;
        }

        private double GetChanceAbove(Chart chart, Series series, DateTime date, double price)
        {
            double years = (date.Date - DateTime.Today).TotalDays / 365;
            double volatility = ShiftVolatility(GetVolatility(chart, series), series);
            double rate = series.Rate + series.RateShift;
            return 100 * OptionCalculator.GetChanceAbove(_chartData.Underlying.Price, price, years, volatility / 100, rate / 100);
        }

        private IEnumerable<ILeg> GetLegs(Series series)
        {
            return _chartData.Symbols.Where(symbol => symbol.Serie == series.Serie).Select(symbol => (ILeg)new Leg(symbol)).ToList();
        }

        /// <summary>
        /// A series without legs that expire and without a date has no date: that throws
        /// InvalidOperationException.
        /// </summary>
        private DateTime GetSeriesDate(Series series)
        {
            if (series.Date != DateTime.MinValue)
                return series.Date;
            return GetLegs(series).Where(leg => leg.Expiration != DateTime.MaxValue).Min(leg => leg.Expiration).Date.AddDays(-series.DaysToExp);
        }

        private double GetVolatility(Chart chart, Series series)
        {
            if (series.Volatility > 0)
                return series.Volatility;
            if (chart.XAxis.Volatility > 0)
                return chart.XAxis.Volatility;
            return _chartData.Underlying.Volatility;
        }

        private static double ShiftVolatility(double volatility, Series series)
        {
            return volatility * (1 + series.VolatilityShift / 100.0);
        }

        private Chart GetChart(int chartId)
        {
            Chart chart = _chartData.Charts.FirstOrDefault(c => c.ID == chartId);
            if (chart == null)
                throw new ArgumentException("No chart " + chartId, "chartId");
            return chart;
        }

        private static Series GetSeries(Chart chart, int seriesId)
        {
            Series series = chart.SeriesCollection.Series.FirstOrDefault(s => s.ID == seriesId);
            if (series == null)
                throw new ArgumentException("No series " + seriesId + " in chart " + chart.ID, "seriesId");
            return series;
        }
    }
}
