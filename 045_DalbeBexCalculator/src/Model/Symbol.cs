/*
 * Parses one symbol element, a position leg with contract, quantity, type, strike, expiration,
 * volatility, prices, rate and multiplier, into getter-only properties. Most attributes are read
 * leniently through Converter and fall back to 0, Unknown or DateTime's default. A few are
 * strictly required, as the constructor shows.
 */
using DalbeBex.Calculator.Extensions;
using System;
using System.Xml.Linq;

namespace DalbeBex.Calculator.Model
{
    public class Symbol
    {
        private string _contract;
        private int _quantity;
        private eSymbolType _symbolType;
        private eContractType _contractType;
        private double _strike;
        private DateTime _expiration;
        private double _impliedVolatility;
        private double? _userPrice;
        private double _price;
        private int _pos;
        private int _serie;
        private double _ulProbPrice;
        private double _rate;
        private int _mult;
        private string _expirationType;
        private string _settlementType;

        /// <summary>
        /// The pos, serie and mult attributes must be present integers, because int.Parse throws
        /// otherwise. The type and contractType attributes must be present, because their
        /// converters call ToLower on the value.
        /// </summary>
        public Symbol(XElement xElement)
        {
            if (xElement == null)
                return;
            _pos = int.Parse(xElement.Attribute("pos").Value);
            _serie = int.Parse(xElement.Attribute("serie").Value);
            _contract = xElement.Attribute(XName.Get("contract")).ToValue();
            // A missing or non-integer quantity leaves 0.
            int.TryParse(xElement.Attribute(XName.Get("quantity")).ToValue(), out _quantity);
            _symbolType = xElement.Attribute(XName.Get("type")).ToValue().ToSymbolType();
            _contractType = xElement.Attribute(XName.Get("contractType")).ToValue().ToContractType();
            _strike = xElement.Attribute(XName.Get("strike")).ToValue().ToUSDouble();
            _expiration = xElement.Attribute(XName.Get("expiration")).ToValue().ToUSDate();
            _impliedVolatility = xElement.Attribute(XName.Get("iv")).ToValue().ToUSDouble();
            // This is nullable so that a missing or unparsable userPrice stays distinct from a
            // user price of 0; price, by contrast, falls back to 0.
            _userPrice = xElement.Attribute(XName.Get("userPrice")).ToValue().ToUSNullableDouble();
            _price = xElement.Attribute(XName.Get("price")).ToValue().ToUSDouble();
            _ulProbPrice = xElement.Attribute(XName.Get("ulProbPrice")).ToValue().ToUSDouble();
            _rate = xElement.Attribute(XName.Get("rate")).ToValue().ToUSDouble();
            _mult = int.Parse(xElement.Attribute(XName.Get("mult")).Value);
            _expirationType = xElement.Attribute(XName.Get("expirationType")).ToValue();
            _settlementType = xElement.Attribute(XName.Get("settlementType")).ToValue();
        }
        public string Contract { get { return _contract; } }
        public int Quantity { get { return _quantity; } }
        public eSymbolType SymbolType { get { return _symbolType; } }
        public eContractType ContractType { get { return _contractType; } }
        public double Strike { get { return _strike; } }
        public DateTime Expiration { get { return _expiration; } }
        public double ImpliedVolatility { get { return _impliedVolatility; } }
        public double? UserPrice { get { return _userPrice; } }
        public double Price { get { return _price; } }
        public double UlProbPrice { get { return _ulProbPrice; } }
        public int Pos { get { return _pos; } }
        public int Serie { get { return _serie; } }
        public double Rate { get { return _rate; } }
        public int Mult { get { return _mult; } }
        public string ExpirationType { get { return _expirationType; } }
        public string SettlementType { get { return _settlementType; } }
    }
}
