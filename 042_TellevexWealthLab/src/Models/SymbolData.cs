/*
 * Wraps an XML server response for one symbol and turns it into a Bars collection. The constructor
 * parses and checks the response and throws SymbolDataException when the identifier is missing or
 * the status mentions multi-currency. The first GetBars call fills Bars in a fixed order: security
 * info, then the BARS data, then the corporate actions from the Symbol element. Every lookup takes
 * the first element with that name anywhere in the document.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Tellevex.WealthLab.Enums;
using Tellevex.WealthLab.Exceptions;
using Tellevex.WealthLab.Extensions;

namespace Tellevex.WealthLab.Models
{
    public class SymbolData
    {
        private string _requestedSymbol;

        /// <summary>
        /// A null initialData throws NullReferenceException at Trim, and malformed XML throws from
        /// XDocument.Parse before any check runs.
        /// </summary>
        public SymbolData(string initialData, BarScaleType scaleType, int interval)
        {
            this.ResultXDoc = XDocument.Parse(initialData.Trim());
            this.CheckResultXDoc();
            this.ScaleType = scaleType;
            this.Interval = interval;
        }

        private Bars Bars { get; set; }

        private XDocument ResultXDoc { get; set; }

        public BarScaleType ScaleType { get; private set; }

        public int Interval { get; private set; }

        /// <summary>
        /// Falls back to the IDENTIFIER value while no non-blank symbol is assigned; the error
        /// messages use it.
        /// </summary>
        public string RequestedSymbol
        {
            get { return string.IsNullOrWhiteSpace(_requestedSymbol) ? Symbol : _requestedSymbol; }
            set { _requestedSymbol = value; }
        }

        public string Symbol
        {
            get { return GetElementValue("IDENTIFIER"); }
        }

        public string StatusCode
        {
            get { return GetElementValue("CODE"); }
        }

        public string StatusText
        {
            get { return GetElementValue("TEXT"); }
        }

        public string Description
        {
            get { return GetElementValue("DESCRIPTION"); }
        }

        public string Cusip
        {
            get { return GetElementValue("CUSIP"); }
        }

        public string ScCode
        {
            get { return GetElementValue("SC_CODE"); }
        }

        public string TimeZoneOffset
        {
            get { return GetElementValue("TIMEZONEOFFSET"); }
        }

        //We haven't used the property in this code, just keep it as a reference.
        public string SkipCount
        {
            get { return GetElementValue("SkipCount"); }
        }

        /// <summary>
        /// Builds Bars once and returns the cached instance afterwards, so extendMarket only
        /// affects the first call.
        /// </summary>
        public Bars GetBars(bool extendMarket)
        {
            if (Bars == null)
            {
                BuildBarCollection(extendMarket);
            }
            return Bars;
        }

        private void CheckResultXDoc()
        {
            if (string.IsNullOrWhiteSpace(Symbol))
            {
                //Error in message return from wealth-chart server, we are unable to retrieve data at this time.
                throw new SymbolDataException("Server error, we are unable to retrieve data at this time.");
            }

            // StatusText is an empty string, not null, when TEXT is absent, so Contains just
            // returns false in that case.
            if (StatusText.Contains("multi-currency"))
            {
                throw new SymbolDataException("User is not international enabled.");
            }
        }

        /// <summary>
        /// Bars must exist before SetSecurityInfo and LoadBars write to it, and the security check
        /// throws before any bar data is loaded.
        /// </summary>
        private void BuildBarCollection(bool extendedMarket)
        {
            if (string.IsNullOrWhiteSpace(Symbol))
            {
                return;
            }
            Bars = new Bars(Symbol, ScaleType, Interval);
            SetSecurityInfo();
            LoadBars(extendedMarket);
            HandleFundamentalItems();
        }

        private void LoadBars(bool extendedMarket)
        {
            Bars.LoadBars(GetElement("BARS"), extendedMarket);
            // Symbols beginning with '-' are exempt from the empty-data exception;
            // AdjustMonthlyStamp still runs for them.
            if (Bars.Count == 0 && !Symbol.StartsWith("-"))
            {
                //No data available for Symbol {0}
                throw new SymbolDataException(string.Format("No data available for symbol: {0}", Symbol));
            }
            Bars.AdjustMonthlyStamp();
        }

        private void SetSecurityInfo()
        {
            // Without a DESCRIPTION element Description reads as empty, so this raises the Invalid
            // Symbol error with RequestedSymbol.
            if (GetElement("DESCRIPTION") == null)
            {
                if (string.IsNullOrWhiteSpace(Description))
                {
                    throw new SymbolDataException(string.Format("Invalid Symbol : {0}", RequestedSymbol));
                }
                throw new SymbolDataException(string.Format("{0} : {1}", StatusText, RequestedSymbol));
            }
            Bars.SecurityName = Description;
            Bars.CUSIP = Cusip;
            if (!string.IsNullOrWhiteSpace(ScCode))
            {
                Bars.SetSecurityType(ScCode);
            }
        }

        /// <summary>
        /// If there is no element named Symbol, the CorporateActions constructor throws
        /// ArgumentNullException. The items are added to Bars in list order.
        /// </summary>
        private void HandleFundamentalItems()
        {
            var corpAction = new CorporateActions(GetElement("Symbol"));
            if (corpAction.FundamentalItems != null)
            {
                foreach (var item in corpAction.FundamentalItems)
                {
                    Bars.AddFundamentalItem(item);
                }
            }
        }

        /// <summary>
        /// Searches descendants at any depth and returns an empty string when none match, so
        /// callers never get null.
        /// </summary>
        private string GetElementValue(string element)
        {
            string elemValue = string.Empty;
            if (ResultXDoc != null)
            {
                var e = ResultXDoc.Descendants(element).FirstOrDefault();
                if (e != null)
                {
                    elemValue = e.Value;
                }
            }
            return elemValue;
        }

        private XElement GetElement(string element)
        {
            return (ResultXDoc != null) ? ResultXDoc.Descendants(element).FirstOrDefault() : null;
        }
    }
}
