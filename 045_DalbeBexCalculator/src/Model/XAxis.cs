/*
 * Reads an x-axis element into its parameter type, start, increment, current x value and
 * volatility. A null element leaves Parameter null and all the numbers at 0.
 */
using DalbeBex.Calculator.Extensions;
using System;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    public class XAxis
    {
        private Type _parameter;
        private double _start;
        private double _increment;
        private double _currentXValue;
        private double _volatility;
        
        public XAxis(XElement xElement)
        {
            if (xElement == null)
                return;
            // Only a parameter of "date" gives DateTime; anything else, including a missing
            // attribute, gives double.
            _parameter = xElement.Attribute("parameter").ToValue().ToType();
            _start = xElement.Attribute("start").ToValue().ToUSDouble();
            // Increment takes its value from the count attribute.
            _increment = xElement.Attribute("count").ToValue().ToUSDouble();
            _currentXValue = xElement.Attribute("currentXValue").ToValue().ToUSDouble();
            _volatility = xElement.Attribute("volatility").ToValue().ToUSDouble();
        }
        public Type Parameter { get { return _parameter; } }
        public double Start { get { return _start; } }
        public double Increment { get { return _increment; } }
        public double CurrentXValue { get { return _currentXValue; } }
        public double Volatility { get { return _volatility; } }
    }
}
