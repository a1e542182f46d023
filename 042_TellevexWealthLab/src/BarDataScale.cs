using System;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab
{
    /// <summary>
    /// A bar scale with its interval, e.g. 5-minute or daily. It is a value: copies are
    /// independent, so a caller that changes the Scale of its copy leaves the original as it was,
    /// and two scales with the same values are equal (also as dictionary keys).
    /// </summary>
    public struct BarDataScale
    {
        private BarScaleType _scale;
        private int _barInterval;

        public BarDataScale(BarScaleType scale, int barInterval)
        {
            _scale = scale;
            _barInterval = barInterval;
        }

        public BarScaleType Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// Minutes per bar for intraday scales; 0 for daily and coarser scales.
        /// </summary>
        public int BarInterval
        {
            get { return _barInterval; }
            set { _barInterval = value; }
        }

        public bool IsIntraday
        {
            get { return _scale == BarScaleType.Minute || _scale == BarScaleType.Hourly; }
        }

        /// <summary>
        /// Intraday bars convert to any multiple of their interval and to every daily or coarser
        /// scale; daily bars convert to any coarser scale; weekly bars only to two-week bars and
        /// monthly bars only to quarterly or yearly bars, because other periods do not line up.
        /// </summary>
        public bool CanConvertTo(BarDataScale target)
        {
            if (this == target)
            {
                return true;
            }
            if (IsIntraday)
            {
                if (target.IsIntraday)
                {
                    int from = MinutesPerBar(this), to = MinutesPerBar(target);
                    return from > 0 && to >= from && to % from == 0;
                }
                return true;
            }
            if (target.IsIntraday || target.Scale < _scale)
            {
                return false;
            }
            switch (_scale)
            {
                case BarScaleType.DailyAtIntraday:
                case BarScaleType.Daily:
                    return true;
                case BarScaleType.Weekly:
                    return target.Scale == BarScaleType.BiWeekly;
                case BarScaleType.Monthly:
                    return target.Scale == BarScaleType.Quarterly || target.Scale == BarScaleType.Yearly;
                case BarScaleType.Quarterly:
                    return target.Scale == BarScaleType.Yearly;
            }
            return target.Scale == _scale;
        }

        internal static int MinutesPerBar(BarDataScale scale)
        {
            return scale.Scale == BarScaleType.Hourly ? 60 * Math.Max(scale.BarInterval, 1) : scale.BarInterval;
        }

        /// <summary>
        /// "Scale,Interval", e.g. "Daily,0"; Parse reads it back.
        /// </summary>
        public override string ToString()
        {
            return _scale + "," + _barInterval;
        }

        public static BarDataScale Parse(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            var parts = value.Split(',');
            var scale = (BarScaleType)Enum.Parse(typeof(BarScaleType), parts[0].Trim(), true);
            var interval = parts.Length > 1 ? int.Parse(parts[1].Trim()) : 0;
            return new BarDataScale(scale, interval);
        }

        public override bool Equals(object obj)
        {
            return obj is BarDataScale && this == (BarDataScale)obj;
        }

        public override int GetHashCode()
        {
            return ((int)_scale * 397) ^ (IsIntraday ? _barInterval : 0);
        }

        /// <summary>
        /// The interval only counts for intraday scales: daily with 0 equals daily with 1.
        /// </summary>
        public static bool operator ==(BarDataScale left, BarDataScale right)
        {
            return left._scale == right._scale && (!left.IsIntraday || left._barInterval == right._barInterval);
        }

        public static bool operator !=(BarDataScale left, BarDataScale right)
        {
            return !(left == right);
        }
    }
}
