using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Models;

namespace Tellevex.WealthLab
{
    /// <summary>
    /// The price history of one symbol at one scale: a date list with open, high, low, close and
    /// volume series of the same length. Synthetic bars may follow the actual ones; they extend
    /// the dates into the future (for projected lines and right padding) and repeat the last
    /// actual prices. Count includes them, CountActual does not.
    /// </summary>
    public class Bars
    {
        /// <summary>
        /// Regular session of the intraday bars, which are stamped at their end: a bar stamped
        /// 9:31 covers 9:30 to 9:31, so regular bars lie after 9:30 and up to 16:00.
        /// </summary>
        private static readonly TimeSpan MarketOpen = new TimeSpan(9, 30, 0);
        private static readonly TimeSpan MarketClose = new TimeSpan(16, 0, 0);
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        private readonly List<DateTime> _date = new List<DateTime>();
        private readonly Dictionary<string, DataSeries> _cache = new Dictionary<string, DataSeries>();
        private readonly List<FundamentalItem> _fundamentalItems = new List<FundamentalItem>();
        private int _syntheticBars;

        public Bars(string symbol, BarScaleType scale, int barInterval)
        {
            this.Symbol = symbol;
            this.Scale = scale;
            this.BarInterval = barInterval;
            this.SymbolInfo = new SymbolInfo();
            this.Open = new DataSeries(this, "Open");
            this.High = new DataSeries(this, "High");
            this.Low = new DataSeries(this, "Low");
            this.Close = new DataSeries(this, "Close");
            this.Volume = new DataSeries(this, "Volume");
        }

        public string Symbol { get; private set; }

        public string SecurityName { get; set; }

        public string CUSIP { get; set; }

        public BarScaleType Scale { get; private set; }

        public int BarInterval { get; private set; }

        public BarDataScale DataScale
        {
            get { return new BarDataScale(Scale, BarInterval); }
        }

        public bool IsIntraday
        {
            get { return DataScale.IsIntraday; }
        }

        /// <summary>
        /// True for symbols traded outside the US session; their intraday bars are not split into
        /// regular and extended hours.
        /// </summary>
        public bool IsInternational { get; set; }

        public SymbolInfo SymbolInfo { get; private set; }

        public IList<DateTime> Date
        {
            get { return _date; }
        }

        public DataSeries Open { get; private set; }

        public DataSeries High { get; private set; }

        public DataSeries Low { get; private set; }

        public DataSeries Close { get; private set; }

        public DataSeries Volume { get; private set; }

        public int Count
        {
            get { return _date.Count; }
        }

        public int CountActual
        {
            get { return _date.Count - _syntheticBars; }
        }

        /// <summary>
        /// First bar with a price, skipping leading bars that hold no close.
        /// </summary>
        public int FirstActualBar
        {
            get
            {
                for (int bar = 0; bar < CountActual; bar++)
                {
                    if (Close[bar] != 0.0 && !double.IsNaN(Close[bar]))
                    {
                        return bar;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Close of the last actual bar, 0 without bars.
        /// </summary>
        public double LastClose
        {
            get { return CountActual > 0 ? Close[CountActual - 1] : 0.0; }
        }

        /// <summary>
        /// Indicator series computed over these bars, keyed by their description, so an indicator
        /// asked for twice with the same parameters is computed once.
        /// </summary>
        public IDictionary<string, DataSeries> Cache
        {
            get { return _cache; }
        }

        public IList<FundamentalItem> FundamentalItems
        {
            get { return _fundamentalItems; }
        }

        /// <summary>
        /// Number of synthetic bars after the actual ones. Raising it appends bars dated one bar
        /// interval after each other (intraday bars roll from the close to the next workday's
        /// open) that repeat the last actual bar; lowering it removes them from the end.
        /// </summary>
        public int SyntheticBars
        {
            get { return _syntheticBars; }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (value > _syntheticBars && CountActual > 0)
                {
                    int last = CountActual - 1;
                    for (int n = _syntheticBars; n < value; n++)
                    {
                        AppendBar(NextBarDate(_date[_date.Count - 1]), Open[last], High[last], Low[last], Close[last], Volume[last]);
                    }
                    _syntheticBars = value;
                }
                else if (value < _syntheticBars)
                {
                    RemoveBars(_syntheticBars - value);
                    _syntheticBars = value;
                }
            }
        }

        /// <summary>
        /// Appends an actual bar. Synthetic bars are dropped first, so the new bar follows the last
        /// actual one; the caller recounts them afterwards.
        /// </summary>
        public void Add(DateTime date, double open, double high, double low, double close, double volume)
        {
            SyntheticBars = 0;
            AppendBar(date, open, high, low, close, volume);
        }

        private void AppendBar(DateTime date, double open, double high, double low, double close, double volume)
        {
            _date.Add(date);
            Open.Add(open);
            High.Add(high);
            Low.Add(low);
            Close.Add(close);
            Volume.Add(volume);
        }

        private void RemoveBars(int count)
        {
            _date.RemoveRange(_date.Count - count, count);
            Open.RemoveLast(count);
            High.RemoveLast(count);
            Low.RemoveLast(count);
            Close.RemoveLast(count);
            Volume.RemoveLast(count);
        }

        /// <summary>
        /// Date of the bar after the given one: intraday adds the interval and rolls past the close
        /// to the next workday's open plus one interval; daily moves to the next workday, weekly
        /// by a week, monthly and coarser to the first workday of the next period.
        /// </summary>
        private DateTime NextBarDate(DateTime date)
        {
            switch (Scale)
            {
                case BarScaleType.Minute:
                case BarScaleType.Hourly:
                    int minutes = Math.Max(BarDataScale.MinutesPerBar(DataScale), 1);
                    var next = date.AddMinutes(minutes);
                    if (next.TimeOfDay > MarketClose || next.Date != date.Date)
                    {
                        next = NextWorkday(date.Date).Add(MarketOpen).AddMinutes(minutes);
                    }
                    return next;
                case BarScaleType.Weekly:
                    return OnWorkday(date.AddDays(7));
                case BarScaleType.BiWeekly:
                    return OnWorkday(date.AddDays(14));
                case BarScaleType.Monthly:
                    return OnWorkday(new DateTime(date.Year, date.Month, 1).AddMonths(1));
                case BarScaleType.Quarterly:
                    return OnWorkday(new DateTime(date.Year, date.Month, 1).AddMonths(3));
                case BarScaleType.Yearly:
                    return OnWorkday(new DateTime(date.Year + 1, 1, 1));
                default:
                    return NextWorkday(date);
            }
        }

        private static DateTime NextWorkday(DateTime date)
        {
            return OnWorkday(date.AddDays(1));
        }

        private static DateTime OnWorkday(DateTime date)
        {
            while (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
            {
                date = date.AddDays(1);
            }
            return date;
        }

        /// <summary>
        /// Index of the bar at the date, or -1. With exactMatch, intraday bars must match the time
        /// and other bars the day. Otherwise it is the first bar at or after the date (0 for a date
        /// before the first bar, -1 after the last).
        /// </summary>
        public int ConvertDateToBar(DateTime date, bool exactMatch)
        {
            bool intraday = IsIntraday;
            for (int bar = 0; bar < _date.Count; bar++)
            {
                if (exactMatch)
                {
                    if (intraday ? _date[bar] == date : _date[bar].Date == date.Date)
                    {
                        return bar;
                    }
                }
                else if (_date[bar] >= date || (!intraday && _date[bar].Date == date.Date))
                {
                    return bar;
                }
            }
            return -1;
        }

        public int ConvertDateToBar(DateTime date)
        {
            return ConvertDateToBar(date, true);
        }

        /// <summary>
        /// These bars at another scale (see BarScaleConverter); the same bars when the scale is
        /// already that one.
        /// </summary>
        public Bars ConvertTo(BarDataScale scale)
        {
            return BarScaleConverter.ConvertTo(this, scale);
        }

        /// <summary>
        /// True for a domestic intraday bar outside the regular session (ending at or before
        /// 9:30, or after 16:00).
        /// </summary>
        public bool IsExtendedHoursBar(int bar)
        {
            return IsIntraday && !IsInternational && IsExtendedHours(_date[bar]);
        }

        private static bool IsExtendedHours(DateTime date)
        {
            return date.TimeOfDay <= MarketOpen || date.TimeOfDay > MarketClose;
        }

        public void AddFundamentalItem(FundamentalItem item)
        {
            _fundamentalItems.Add(item);
        }

        /// <summary>
        /// Sets the security type from the server's SC_CODE: E equity, H index, M or S fund,
        /// O option, F future; any other code leaves it undefined.
        /// </summary>
        public void SetSecurityType(string scCode)
        {
            switch ((scCode ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "E":
                    SymbolInfo.SecurityType = SecurityType.Equity;
                    break;
                case "H":
                    SymbolInfo.SecurityType = SecurityType.Index;
                    break;
                case "M":
                case "S":
                    SymbolInfo.SecurityType = SecurityType.MutualFund;
                    break;
                case "O":
                    SymbolInfo.SecurityType = SecurityType.OptionContract;
                    break;
                case "F":
                    SymbolInfo.SecurityType = SecurityType.FuturesContract;
                    break;
                default:
                    SymbolInfo.SecurityType = SecurityType.Undefined;
                    break;
            }
        }

        /// <summary>
        /// Appends the CB elements of a BARS element: lt is the time stamp (anything from "::" on
        /// is dropped), op, hi, lo and cl the prices and vo the volume. Without extendedMarket,
        /// domestic intraday bars outside the regular session are skipped. Elements that do not
        /// parse are skipped; the prices' decimal places set SymbolInfo.Decimals (2 to 4).
        /// </summary>
        public void LoadBars(XElement barsElement, bool extendedMarket)
        {
            if (barsElement == null)
            {
                return;
            }
            int decimals = 2;
            foreach (var cb in barsElement.Elements("CB"))
            {
                var time = (string)cb.Attribute("lt");
                if (time == null)
                {
                    continue;
                }
                time = time.Trim();
                int separator = time.IndexOf("::", StringComparison.Ordinal);
                if (separator > 0)
                {
                    time = time.Remove(separator);
                }
                DateTime date;
                double open, high, low, close, volume;
                if (!DateTime.TryParse(time, Culture, DateTimeStyles.None, out date) ||
                    !TryParse(cb, "op", out open, ref decimals) || !TryParse(cb, "hi", out high, ref decimals) ||
                    !TryParse(cb, "lo", out low, ref decimals) || !TryParse(cb, "cl", out close, ref decimals))
                {
                    continue;
                }
                int ignored = 0;
                if (!TryParse(cb, "vo", out volume, ref ignored))
                {
                    volume = 0.0;
                }
                if (!extendedMarket && IsIntraday && !IsInternational && IsExtendedHours(date))
                {
                    continue;
                }
                Add(date, open, high, low, close, volume);
            }
            SymbolInfo.Decimals = Math.Min(decimals, 4);
        }

        private static bool TryParse(XElement element, string name, out double value, ref int decimals)
        {
            value = 0.0;
            var attribute = element.Attribute(name);
            if (attribute == null || !double.TryParse(attribute.Value.Trim(), NumberStyles.Float, Culture, out value))
            {
                return false;
            }
            int point = attribute.Value.Trim().IndexOf('.');
            if (point >= 0)
            {
                decimals = Math.Max(decimals, attribute.Value.Trim().Length - point - 1);
            }
            return true;
        }

        /// <summary>
        /// Monthly bars arrive stamped with the first day of the following month; each such stamp
        /// moves back one day to the last day of the month the bar covers (1 April becomes
        /// 31 March). Other scales are left as they are.
        /// </summary>
        public void AdjustMonthlyStamp()
        {
            if (Scale != BarScaleType.Monthly)
            {
                return;
            }
            for (int bar = 0; bar < CountActual; bar++)
            {
                if (_date[bar].Day == 1)
                {
                    _date[bar] = _date[bar].Date.AddDays(-1);
                }
            }
        }

        /// <summary>
        /// A copy with another scale, the same symbol details and no bars.
        /// </summary>
        internal Bars CreateEmptyCopy(BarScaleType scale, int barInterval)
        {
            var copy = new Bars(Symbol, scale, barInterval)
                           {
                               SecurityName = SecurityName,
                               CUSIP = CUSIP,
                               IsInternational = IsInternational,
                               SymbolInfo = SymbolInfo
                           };
            copy._fundamentalItems.AddRange(_fundamentalItems);
            return copy;
        }
    }
}
