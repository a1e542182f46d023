/*
 * Builds one Series for each series child of the given element, in document order. The element
 * must not be null, since Elements is called on it directly.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    public class SeriesCollection
    {
        private List<Series> _series = new List<Series>();

        public SeriesCollection(XElement xElement)
        {
            foreach (XElement seriesElement in xElement.Elements("series"))
            {
                _series.Add(new Series(seriesElement, "series"));
            }
        }
        public List<Series> Series { get { return _series; } }
    }
}
