/*
 * Collects the arguments for an analytics call into a string-keyed dictionary. Symbol and CalcType
 * are added under their own keys as soon as they are set. The remaining string properties are read
 * only when GetArgument runs, and they are packed into one "OPTIONAL" entry. Each entry is written
 * with Dictionary.Add, so a key can be written only once per instance: set Symbol and CalcType
 * once each, and call GetArgument once.
 */
using System.Collections.Generic;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class GetAnalyticsRequest
    {
        /// <summary>
        /// Shared by the two setters and LoadOptionalArguements; GetArgument returns this same
        /// dictionary instance.
        /// </summary>
        private Dictionary<string, object> _arguments;

        private string _symbol;
        private string _calcType;

        public string Symbol 
        {
            get { return _symbol; }
            set 
            { 
                // Assigning the current value again skips the Add entirely, so repeating an
                // unchanged symbol leaves the dictionary as it is.
                if (_symbol != value)
                {
                    _symbol = value;
                    _arguments.Add(SYM, value);
                }
            }
        }
        public string CalcType
        {
            get { return _calcType; }
            set
            {
                if (_calcType != value)
                {
                    _calcType = value;
                    _arguments.Add(CALCTYPE, value);
                }
            }
        }
        public string EvalDate { get; set; } // eg. 03/03/2011
        public string Quantity { get; set; }
        public string UnderlyingPrice { get; set; }
        public string VolPeriod { get; set; } // eg. 60 => 60 day volatility
        public string VolPercent { get; set; } // VolatilityChange %
        public string Volatility { get; set; }
        public string Invested { get; set; }

        private const string SYM = "SYM";
        private const string CALCTYPE = "CALCTYPE";

        public GetAnalyticsRequest()
        {
            this._arguments = new Dictionary<string, object>();
        }

        public Dictionary<string, object> GetArgument()
        {
            LoadOptionalArguements();
            return _arguments;
        }

        private void LoadOptionalArguements()
        {
            // Each non-blank property appends "&name=value" in this fixed order. For example,
            // Quantity "10" and VolPeriod "60" give "&quantity=10&volatilityPeriod=60". With
            // nothing set, the entry is an empty string and is still added.
            string optional = string.Empty;
            if (!string.IsNullOrWhiteSpace(Quantity))
            {
                optional += string.Format("&quantity={0}", Quantity);
            }
            if (!string.IsNullOrWhiteSpace(EvalDate))
            {
                optional += string.Format("&evalDate={0}", EvalDate);
            }
            if (!string.IsNullOrWhiteSpace(UnderlyingPrice))
            {
                optional += string.Format("&ulPrice={0}", UnderlyingPrice);
            }
            if (!string.IsNullOrWhiteSpace(VolPeriod))
            {
                optional += string.Format("&volatilityPeriod={0}", VolPeriod);
            }
            if (!string.IsNullOrWhiteSpace(Volatility))
            {
                optional += string.Format("&volatility={0}", Volatility);
            }
            if (!string.IsNullOrWhiteSpace(VolPercent))
            {
                optional += string.Format("&volatilityChange={0}", VolPercent);
            }
            if (!string.IsNullOrWhiteSpace(Invested))
            {
                optional += string.Format("&invested={0}", Invested);
            }
            
            _arguments.Add("OPTIONAL", optional);
        }
    }
}
