using DalbeBex.Calculator.Extensions;
using System;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    /// <summary>
    /// Reads a chart's "yAxis" element. The code shows no attribute of it; the plainest, taken
    /// here as in XAxis, is "parameter": "date" gives DateTime, anything else double. A null
    /// element leaves Parameter null.
    /// </summary>
    public class YAxis
    {
        private Type _parameter;

        public YAxis(XElement xElement)
        {
            if (xElement == null)
                return;
            _parameter = xElement.Attribute("parameter").ToValue().ToType();
        }
        public Type Parameter { get { return _parameter; } }
    }
}
