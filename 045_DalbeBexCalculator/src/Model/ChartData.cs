/*
 * Parses a parameters XML element into the underlying data, two period values, a list of symbols
 * and a list of charts, doing all of the work in the constructor. Each child element is handed to
 * the matching model constructor, which reads its own attributes through Converter. The results
 * are exposed through getter-only properties that return the live lists, so callers can change
 * their contents.
 */
using DalbeBex.Calculator.Extensions;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    class ChartData
    {
        private UnderlyingData _underlying;
        private double _period;
        private double _periodProbability;
        private List<Symbol> _symbols = new List<Symbol>();
        private List<Chart> _charts = new List<Chart>();

        /// <summary>
        /// Requires parameters and its symbols child, while the charts child is optional. Missing
        /// period or periodProbability attributes read as 0.
        /// </summary>
        internal ChartData(XElement parameters)
        {
            if (parameters == null)
                throw new ArgumentException("parameters");
            var underlyingElement = parameters.Element("underlying");
            var chartsElement = parameters.Element("charts");
            var symbolsElement = parameters.Element("symbols");
            _period = parameters.Attribute("period").ToValue().ToUSDouble();
            _periodProbability = parameters.Attribute("periodProbability").ToValue().ToUSDouble();
            _underlying = new UnderlyingData(underlyingElement);
            // There is no null check here, so a missing symbols element makes the call to Elements
            // throw.
            foreach (XElement  symbolElement in symbolsElement.Elements("symbol"))
            {
                var symbol = new Symbol(symbolElement);
                _symbols.Add(symbol);
            }
            if (chartsElement != null)
            {
                foreach(XElement chartElement in chartsElement.Elements("chart"))
                {
                    // The id attribute must exist and hold an integer, since int.Parse is used.
                    // Point-of-interest data is read from a points child of pointsOfInterest. The
                    // seriesCollection child must be present, because SeriesCollection does not
                    // check for null.
                    var chart = new Chart() { ID = int.Parse(chartElement.Attribute("id").Value) , 
                                                ChartType = chartElement.Attribute("type").ToValue().ToChartType(),
                                                YAxis = new YAxis(chartElement.Element("yAxis")),
                                                XAxis = new XAxis(chartElement.Element("xAxis")),
                                                PointOfInterest = new Series(chartElement.Element("pointsOfInterest"), "points"),
                                                SeriesCollection =  new SeriesCollection(chartElement.Element("seriesCollection"))};
                    _charts.Add(chart);
                }
            }
        }
        internal List<Symbol> Symbols { get { return _symbols; } }
        internal List<Chart> Charts { get { return _charts; } }
        internal double Period { get { return _period; } }
        internal double PeriodProbability { get { return _periodProbability; } }
        internal UnderlyingData Underlying { get { return _underlying; } }
    }
}
