/*
 * Turns the CORPORATE_ACTIONS child of a symbol XML element into FundamentalItem objects for
 * splits, selected cash dividends and earnings. The element holds parallel space-separated lists,
 * one per field, where position i across ACTION_TYPE, EX_DATE, RATE and the optional date lists
 * describes one action. Each list is split on its first read and cached when present.
 * FundamentalItems builds the result once through CreateFundamentalItems, which validates the
 * element, classifies each code, converts Unix-second dates and, for earnings, compares each one
 * with the earnings already seen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Tellevex.Ralrivik.Commons.Extensions;
using Tellevex.WealthLab.Enums;

namespace Tellevex.WealthLab.Models
{
    public class CorporateActions
    {
        private const string InternalCorporateActions = "CORPORATE_ACTIONS";
        private const string Count = "count";
        private const string ActionType = "ACTION_TYPE";
        private const string ExDate = "EX_DATE";
        private const string RecDate = "REC_DATE";
        private const string PayDate = "PAY_DATE";
        private const string AppDate = "APP_DATE";
        private const string Rate = "RATE";
        /// <summary>
        /// Semicolon-terminated list; a code maps to Split when the code plus ';' occurs in it,
        /// e.g. "SP.RP" is found as "SP.RP;".
        /// </summary>
        private const string SplitCodes = "SP;SP.RP;";

        //Subset of cash dividend codes to include in the charts.
        private const string DividendCodes =
            "CD.AR;CD.CG;CD.CN;CD.CN15;CD.FC;CD.NU;CD.OP;CD.PS;CD.R;CD.US15;CD.X;CD.LC;CD.LF;CD.CN10;CD.PS.CN15;CD.PS.CN10;CD.PR;CD.SL.PR;CD.SL.IT;";

        /// <summary>
        /// Unix epoch; UnixTimeToDateTime adds whole seconds to it.
        /// </summary>
        private static readonly DateTime MinUnixDate = new DateTime(1970, 1, 1, 0, 0, 0);
        /// <summary>
        /// Fixed en-US culture, so RATE values always parse with '.' as the decimal separator
        /// whatever the machine culture is.
        /// </summary>
        private static readonly CultureInfo Culture = new CultureInfo("en-US");
        /// <summary>
        /// Lazy caches for the split lists; when an element is missing the cache stays null, so the
        /// lookup is repeated on every read.
        /// </summary>
        private string[] _actions;
        private string[] _appDates;
        private IList<FundamentalItem> _fundamentalItems;
        private string[] _excutedDates;
        private string[] _payDates;
        private string[] _rates;
        private string[] _recordDates;
        private string _symbol;

        /// <summary>
        /// Throws ArgumentNullException for a null xlSymbol. A missing CORPORATE_ACTIONS child is
        /// allowed: ActionsElement stays null, Symbol stays empty and FundamentalItems later yields
        /// null.
        /// </summary>
        public CorporateActions(XElement xlSymbol)
        {
            if (xlSymbol == null)
            {
                throw new ArgumentNullException();
            }
            ActionsElement = xlSymbol.Element(InternalCorporateActions);
            // Collects earnings in processing order so HandleEarningChange can compare each new
            // one against earlier ones.
            Earnings = new List<FundamentalItem>();
            _symbol = string.Empty;
            if (ActionsElement != null)
            {
                var attr = ActionsElement.Attribute("symbol");
                if (attr != null)
                {
                    _symbol = attr.Value;
                }
            }
        }

        private string Symbol
        {
            get { return _symbol; }
        }

        private XElement ActionsElement { get; set; }

        private IList<FundamentalItem> Earnings { get; set; }

        private string[] Actions
        {
            get { return _actions ?? (_actions = GetArray(ActionType)); }
        }

        private string[] ExecutedDates
        {
            get { return _excutedDates ?? (_excutedDates = GetArray(ExDate)); }
        }

        private string[] RecordDates
        {
            get { return _recordDates ?? (_recordDates = GetArray(RecDate)); }
        }

        private string[] PayDates
        {
            get { return _payDates ?? (_payDates = GetArray(PayDate)); }
        }

        private string[] AppDates
        {
            get { return _appDates ?? (_appDates = GetArray(AppDate)); }
        }

        private string[] Rates
        {
            get { return _rates ?? (_rates = GetArray(Rate)); }
        }

        /// <summary>
        /// The ActionsElement check must come first because the list properties call GetArray,
        /// which dereferences it. An unparsable count leaves count at 0 and counts as invalid.
        /// REC_DATE, PAY_DATE and APP_DATE are optional because GetDate returns default(DateTime)
        /// for a null list.
        /// </summary>
        private bool IsXElementInvalid()
        {
            if (ActionsElement == null)
            {
                return true;
            }
            var countAttr = ActionsElement.Attribute(Count);
            if (countAttr == null)
            {
                return true;
            }
            int count = 0;
            int.TryParse(countAttr.Value, out count);
            if (count <= 0)
            {
                return true;
            }
            else if (Actions == null || ExecutedDates == null || Rates == null)
            {
                return true;
            }
            return false;
        }

        private IList<FundamentalItem> CreateFundamentalItems()
        {
            if (IsXElementInvalid())
            {
                return null;
            }
            //Get the minimum entries count among three arrays.
            int minLength = Math.Min(Math.Min(Actions.Length, ExecutedDates.Length), Rates.Length);
            var securityFundamentals = new List<FundamentalItem>();
            // Extra entries in a longer list are ignored; e.g. 5 actions, 5 dates and 4 rates
            // process only indexes 0 to 3.
            for (int index = 0; index < minLength; index++)
            {
                var actionCode = Actions[index];

                //Only create the action we want.
                var type = GetFundamentalItemType(actionCode);
                if (type == FundamentalItemType.Unknown)
                {
                    continue;
                }
                var funditem = new FundamentalItem(Symbol, type);
                // A non-numeric RATE entry makes double.Parse throw FormatException, which stops
                // building the whole list.
                funditem.Rate = double.Parse(Rates[index], Culture);
                // Each date is read at the same index as its action; an optional list that is
                // absent or shorter gives default(DateTime).
                funditem.ExecutedDate = GetDate(ExecutedDates, index);
                funditem.RecordDate = GetDate(RecordDates, index);
                funditem.PayDate = GetDate(PayDates, index);
                funditem.AppDate = GetDate(AppDates, index);
                // Earnings get a year-over-year change; splits and dividends record their raw code
                // under the DPC detail key.
                if (type == FundamentalItemType.Earnings)
                {
                    HandleEarningChange(funditem);
                }
                else
                {
                    funditem.SetDetail("DPC", Actions[index]);
                }
                securityFundamentals.Add(funditem);
            }
            return securityFundamentals;
        }

        /// <summary>
        /// E.g. "CD.CN15" becomes "CD.CN15;", which is found in DividendCodes, so the result is
        /// Dividend; "ER" gives Earnings; any other code gives Unknown, and the caller skips it.
        /// </summary>
        private FundamentalItemType GetFundamentalItemType(string action)
        {
            //Append a semicolon so the code is looked up as a list entry.
            var code = action + ";";
            if (SplitCodes.Contains(code))
            {
                return FundamentalItemType.Split;
            }
            else if (DividendCodes.Contains(code))
            {
                return FundamentalItemType.Dividend;
            }
            else if (code == "ER;")
            {
                return FundamentalItemType.Earnings;
            }
            return FundamentalItemType.Unknown;
        }

        /// <summary>
        /// Converts the Unix-seconds entry through UnixTimeToDateTime and ToDLSTime and keeps only
        /// the date part; int.Parse throws on a non-integer entry.
        /// </summary>
        private DateTime GetDate(string[] source, int index)
        {
            if (source == null || index < 0 || index >= source.Length)
            {
                return default(DateTime);
            }
            var date = UnixTimeToDateTime(int.Parse(source[index]));
            return date.ToDLSTime().Date;
        }

        /// <summary>
        /// Takes the first earlier earnings item, in insertion order, executed in the same month of
        /// the previous year. E.g. March of year Y at 1.50 against March of Y-1 at 1.20 gives
        /// ChangeFromLastYear 0.30; with no match the change is left unset. Only items already in
        /// Earnings can match.
        /// </summary>
        private void HandleEarningChange(FundamentalItem earning)
        {
            var priorYear =
                Earnings.Where(priorEarnings => priorEarnings.ExecutedDate.Year == earning.ExecutedDate.Year - 1)
                        .FirstOrDefault(
                            priorEarnings => priorEarnings.ExecutedDate.Month == earning.ExecutedDate.Month);
            if (priorYear != null)
            {
                earning.ChangeFromLastYear = earning.Rate - priorYear.Rate;
            }
            Earnings.Add(earning);
        }

        private static DateTime UnixTimeToDateTime(int unixTime)
        {
            // TimeSpan.TicksPerSecond is a long, so the multiplication is done in long and does
            // not overflow int; e.g. 86400 gives midnight one day after the epoch.
            return MinUnixDate.Add(new TimeSpan(unixTime * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Returns the named child's text split on single spaces, or null when the child is
        /// missing.
        /// </summary>
        private string[] GetArray(string elementName)
        {
            var element = ActionsElement.Element(elementName);
            if (element != null)
            {
                return element.Value.Split(' ');
            }
            return null;
        }

        /// <summary>
        /// When the element is invalid CreateFundamentalItems returns null, which is not cached, so
        /// each read repeats the validation.
        /// </summary>
        public IList<FundamentalItem> FundamentalItems
        {
            get { return _fundamentalItems ?? (_fundamentalItems = CreateFundamentalItems()); }
        }
    }
}
