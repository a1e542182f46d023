using DalbeBex.Calculator.Extensions;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    /// <summary>
    /// The underlying security of a request, read from the "underlying" element of "parameters".
    /// "symbol" and "lastTrade" are the names the chartData reply's own underlying element is
    /// read with (058 DalbebexAdapter, 028 XmlDataExtractor). The code shows no name for the
    /// underlying's volatility; the plainest, "volatility", is taken, in percent like every
    /// volatility of the request (25 means 25%). A null element leaves Symbol null and the
    /// numbers at 0.
    /// </summary>
    public class UnderlyingData
    {
        private string _symbol;
        private double _price;
        private double _volatility;

        public UnderlyingData(XElement xElement)
        {
            if (xElement == null)
                return;
            _symbol = xElement.Attribute("symbol").ToValue();
            _price = xElement.Attribute("lastTrade").ToValue().ToUSDouble();
            _volatility = xElement.Attribute("volatility").ToValue().ToUSDouble();
        }
        public string Symbol { get { return _symbol; } }
        public double Price { get { return _price; } }
        public double Volatility { get { return _volatility; } }
    }
}
