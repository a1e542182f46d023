/*
 * Parses one series element into settings such as axis names, volatility and rate shifts, rate,
 * volatility and a list of x/y points. The identifying attributes (seriesType, pos, serie, id and
 * excludeExpired) are read from the outer element. The rest come from a data element, which is
 * either the outer element itself or its child named by mainElementName. Missing or unreadable
 * values stay at their defaults (0, false, null or DateTime.MinValue) instead of throwing. Text
 * containing "/" is treated as a US date and stored as a tick count, so dates and numbers share
 * the same double fields.
 */
using DalbeBex.Calculator.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    public class Series
    {
        private string _xAxis;
        private string _yAxis;
        private double _type;
        private int _volatilityShift;
        private DateTime _date;
        private int _rateShift;
        private int _daysToExp;
        private double _rate;
        private int _lcd;
        private Type _xType;
        private eSeriesType _seriesType;
        private int _pos;
        private int _serie;
        private int _ID;
        private bool _isPartial;
        private double _volatility;
        private bool _excludeExpired;
        private List<ModelPoint> _points = new List<ModelPoint>();

        /// <summary>
        /// A null element leaves every field at its default and Points empty.
        /// </summary>
        public Series(XElement xElement, string mainElementName)
        {
            if (xElement == null)
                return;
            _seriesType = xElement.Attribute(XName.Get("seriesType")).ToValue().ToSeriesType();
            int.TryParse(xElement.Attribute(XName.Get("pos")).ToValue(), out _pos);
            int.TryParse(xElement.Attribute(XName.Get("serie")).ToValue(), out _serie);
            int.TryParse(xElement.Attribute(XName.Get("id")).ToValue(), out _ID);
            // SeriesCollection passes "series" elements with the name "series", so the element
            // itself is used. ChartData passes a pointsOfInterest element with "points", so its
            // points child is used. If no data element is found, only the identifying fields are
            // set.
            var element = xElement.Name.LocalName == mainElementName ? xElement : xElement.Element(mainElementName);
            if (element == null)
                return;
            var typeAttribute = element.Attribute(XName.Get("type"));
            if (typeAttribute != null)
            {
                // A "/" marks a date, which is stored as ticks; otherwise the text is parsed as a
                // number, so "2.5" gives 2.5.
                if (!typeAttribute.Value.Contains("/"))
                {
                    _type = typeAttribute.Value.ToUSDouble();
                }
                else
                {
                    _type = typeAttribute.Value.ToUSDate().ToDoubleDate();
                }
            }
            _xAxis = element.Attribute(XName.Get("xAxis")).ToValue();
            _yAxis = element.Attribute(XName.Get("yAxis")).ToValue();
            int.TryParse(element.Attribute(XName.Get("volShift")).ToValue(), out _volatilityShift);
            _date = element.Attribute(XName.Get("date")).ToValue().ToUSDate();
            int.TryParse(element.Attribute(XName.Get("rateShift")).ToValue(), out _rateShift);
            int.TryParse(element.Attribute(XName.Get("daysToExp")).ToValue(), out _daysToExp);
            int.TryParse(element.Attribute(XName.Get("lcd")).ToValue(), out _lcd);
            _rate = element.Attribute(XName.Get("rate")).ToValue().ToUSDouble();
            bool.TryParse(element.Attribute(XName.Get("isPartial")).ToValue(), out _isPartial);
            _volatility = element.Attribute(XName.Get("volatility")).ToValue().ToUSDouble();
            // This is read from the outer element, not the data element, and a missing attribute
            // defaults to false.
            bool.TryParse(xElement.Attribute(XName.Get("excludeExpired")).ToValue() ?? "false", out _excludeExpired);
            foreach (XElement pointElement in element.Elements("point"))
            {
                double x = 0, y = 0;
                var xText = pointElement.Attribute(XName.Get("x")).ToValue();
                // This is reset on every point, so XType reflects only the last point and stays
                // null when there are no points. Each point needs an x attribute, since Contains
                // is called on its text.
                _xType = xText.Contains("/") ? typeof(DateTime) : typeof(double);
                if (_xType == typeof(DateTime))
                {
                    x = xText.ToUSDate().ToDoubleDate();
                }
                else
                {
                    x = xText.ToUSDouble();
                }
                // A missing or unreadable y gives 0.
                y = pointElement.Attribute(XName.Get("y")).ToValue().ToUSDouble();
                var point = new ModelPoint(x, y);
                _points.Add(point);
            }
        }

        public string XAxis { get { return _xAxis; } }
        public string YAxis { get { return _yAxis; } }
        public double Type { get { return _type; } }
        public int VolatilityShift { get { return _volatilityShift; } }
        public DateTime Date { get { return _date; } }
        public int RateShift { get { return _rateShift; } }
        public int DaysToExp { get { return _daysToExp; } }
        public List<ModelPoint> Points { get { return _points; } }
        public double Rate { get { return _rate; } }
        public int Lcd { get { return _lcd; } }
        public Type XType { get { return _xType; } }
        public eSeriesType SeriesType { get { return _seriesType; } }
        public int Pos { get { return _pos; } }
        public int Serie { get { return _serie; } }
        public int ID { get { return _ID; } }
        public bool IsPartial { get { return _isPartial; } }
        public double Volatility { get { return _volatility; } }
        public bool ExcludeExpired { get { return _excludeExpired; } }
    }
}
