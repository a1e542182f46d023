/*
 * Builds the relative URL for a profit-and-loss calculator request from an Order. CreateRequest
 * picks a branch by the order's RowType, fills the underlying properties and the four-slot per-leg
 * arrays, formats them as query parameters, and appends the query to a fixed service path.
 * GetActionCode turns a signed quantity into an action code, and for stock rows its answer depends
 * on the Strategy code, so Strategy must be set before it is called. The properties and arrays
 * belong to the instance and are not cleared between calls. For custom orders with more than four
 * legs the user is asked through a message box, and cancelling yields an empty string.
 */
using Tellevex.OptionsCalculator.Common.Services;
using Tellevex.OptionsCalculator.Common;
using Tellevex.OptionsCalculator.Common.Models;
using System.Windows;
using System.ComponentModel.Composition;
using System.Collections.Generic;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    public class ProfitAndLoss
    {
        /// <summary>
        /// Service path placed in front of the "?" of every request built by CreateRequest.
        /// </summary>
        private const string _pnlService    = "ftgw/mloptions/goto/plCalculator";
        /// <summary>
        /// Maps a strategy display name to the code sent as the strategy parameter; GetActionCode
        /// also reads that code. A name missing from the map makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, string> _dicComplexType;

        public string UlSymbol { get; set; }
        public string UlAction { get; set; }
        public string UlLastPrice { get; set; }
        public string UlQuantity { get; set; }
        public string Strategy { get; set; }

        /// <summary>
        /// Filled by MEF composition through the Import attribute. Because the property is static,
        /// every ProfitAndLoss instance shares one logger.
        /// </summary>
        [Import ( typeof ( IApplicationLogger ) )]
        public static IApplicationLogger IsolatedStorageLogger { get; set; }

        /// <summary>
        /// Parallel arrays indexed by option slot 0 to 3. Slot i of each array describes the same
        /// leg and feeds the optSecurity(i+1) query block.
        /// </summary>
        private readonly string[] _optActions   = new string[4];
        private readonly string[] _optAsks      = new string[4];
        private readonly string[] _optBids      = new string[4];
        private readonly string[] _optExps      = new string[4];
        private readonly string[] _optQuantities= new string[4];
        private readonly string[] _optStrikes   = new string[4];
        private readonly string[] _optSymbols   = new string[4];
        private readonly string[] _optTypes     = new string[4];

        private Order[] _legs                   = new Order[4];

        public ProfitAndLoss()
        {
            _dicComplexType = new Dictionary<string, string>
                               {
                                   {"Cash Covered Put", "SL"},
                                   {"Collar", "NT"},
                                   {"Conversion", "NT"},
                                   {"Convertible Hedge", string.Empty},
                                   {"Covered Call", "BW"},
                                   {"Covered Put", "NT"},
                                   {"Credit Spread", "SP"},
                                   {"Debit Spread", "SP"},
                                   {"Hedge Call", "NT"},
                                   {"Long Box Spread", "NT"},
                                   {"Long Butterfly Spread", "BF"},
                                   {"Long Calendar Butterfly Spread", "NT"},
                                   {"Long Calendar Condor Spread", "NT"},
                                   {"Long Call", "SL"},
                                   {"Long Condor Spread", "CD"},
                                   {"Long Put", "SL"},
                                   {"Naked Call", "SL"},
                                   {"Naked Put", "SL"},
                                   {"Protective Put", "NT"},
                                   {"Reverse Conversion", "NT"},
                                   {"Short Box Spread", "NT"},
                                   {"Short Butterfly Spread", "BF"},
                                   {"Short Calendar Iron Butterfly Spread", "NT"},
                                   {"Short Calendar Iron Condor Spread", "NT"},
                                   {"Short Iron Butterfly Spread", "NT"},
                                   {"Short Iron Condor Spread", "NT"},
                                   {"Straddle", "ST"},
                                   {"Unpaired", "UL"},
                                   {"Simulated Strategy", "NT"},
                               };
        }

        /// <summary>
        /// Builds the URL for one order. At most one branch matches, because each tests a different
        /// RowType. For a Strategy row named "Unpaired", or for any other row type, no branch runs
        /// and the result is the service path followed by "?" and nothing else.
        /// </summary>
        public string CreateRequest(Order orderToTrade, string action)
        {
            var plCalController	    = string.Empty;
            var plCalControllerOpt	= string.Empty;
            var optUl               = string.Empty;
            var opt1                = string.Empty;
            var opt2                = string.Empty;
            var opt3                = string.Empty;
            var opt4                = string.Empty;

            UlAction                = "I";
            UlQuantity              = "0";

            // Complex Strategies
            if (orderToTrade.RowType == StrategyRowType.Strategy && orderToTrade.StrategyFullName != "Unpaired")
            {
                UlSymbol            = orderToTrade.UlSymbol;
                UlLastPrice         = orderToTrade.UlLast.ToString();
                // Runs before the leg loop so GetActionCode sees the right code for Rollup rows.
                Strategy            = _dicComplexType[orderToTrade.StrategyFullName];

                var noOfOpts        = 0;

                foreach (var leg in orderToTrade.StrategyLegs)
                {
                    // Only Leg rows fill option slots, and a fifth or later Leg row is dropped
                    // without notice.
                    if (leg.RowType == StrategyRowType.Leg && noOfOpts < 4)
                    {
                        _optSymbols[noOfOpts]       = leg.Symbol;
                        _optExps[noOfOpts]          = leg.Expiration.ToString("MM/dd/yyyy");
                        _optStrikes[noOfOpts]       = leg.Strike.ToString();
                        _optTypes[noOfOpts]         = leg.OptionType;
                        _optBids[noOfOpts]          = leg.Bid.ToString();
                        _optAsks[noOfOpts]          = leg.Ask.ToString();
                        // The sign is stripped because the direction travels in the action code
                        // instead. For example, "-3" becomes quantity "3" with action "S".
                        _optQuantities[noOfOpts]    = leg.Quantity.Replace("-",string.Empty);
                        _optActions[noOfOpts]       = GetActionCode(leg.Quantity, leg.RowType);

                        noOfOpts++;
                    }

                    // A Rollup row supplies the underlying's direction and size. If several Rollup
                    // rows are present, the last one wins.
                    if (leg.RowType == StrategyRowType.Rollup)
                    {
                        UlAction = GetActionCode(leg.Quantity, leg.RowType);
                        UlQuantity = leg.Quantity.Replace("-", string.Empty);
                    }

                }

                // Underlying block. ulSecurity and ulChange are fixed, and the other values come
                // from the properties set above.
                optUl = string.Format("ulSymbol={0}&ulAction={1}&ulLastPrice={2}&strategy={3}&ulSecurity=E&ulQuantity={4}&ulChange=0",
                                        UlSymbol, UlAction, UlLastPrice, Strategy, UlQuantity);

                // All four option blocks are always formatted, but the switch below keeps only the
                // first noOfOpts of them.
                opt1  = string.Format("optSecurity1=O&optSymbol1={0}&optAction1={1}&optExp1={2}&optStrike1={3}&optType1={4}&optBid1={5}&optAsk1={6}&optQuantity1={7}",
                                        _optSymbols[0], _optActions[0], _optExps[0], _optStrikes[0], _optTypes[0], _optBids[0], _optAsks[0], _optQuantities[0]);
                    
                opt2  = string.Format("optSecurity2=O&optSymbol2={0}&optAction2={1}&optExp2={2}&optStrike2={3}&optType2={4}&optBid2={5}&optAsk2={6}&optQuantity2={7}",
                                        _optSymbols[1], _optActions[1], _optExps[1], _optStrikes[1], _optTypes[1], _optBids[1], _optAsks[1], _optQuantities[1]);

                opt3  = string.Format("optSecurity3=O&optSymbol3={0}&optAction3={1}&optExp3={2}&optStrike3={3}&optType3={4}&optBid3={5}&optAsk3={6}&optQuantity3={7}",
                                        _optSymbols[2], _optActions[2], _optExps[2], _optStrikes[2], _optTypes[2], _optBids[2], _optAsks[2], _optQuantities[2]);
                    
                opt4  = string.Format("optSecurity4=O&optSymbol4={0}&optAction4={1}&optExp4={2}&optStrike4={3}&optType4={4}&optBid4={5}&optAsk4={6}&optQuantity4={7}", 
                                        _optSymbols[3], _optActions[3], _optExps[3], _optStrikes[3], _optTypes[3], _optBids[3], _optAsks[3], _optQuantities[3]);

                // Joins the underlying block with as many option blocks as there are filled slots.
                // With two Leg rows the query is "ulSymbol=…&optSecurity1=…&optSecurity2=…".
                switch (noOfOpts)
                {
                    case 0:
                        plCalControllerOpt = string.Format("{0}", optUl); 
                        break;
                    case 1:
                        plCalControllerOpt = string.Format("{0}&{1}", optUl, opt1); 
                        break;
                    case 2:
                        plCalControllerOpt = string.Format("{0}&{1}&{2}", optUl, opt1, opt2); 
                        break;
                    case 3:
                        plCalControllerOpt = string.Format("{0}&{1}&{2}&{3}", optUl, opt1, opt2, opt3); 
                        break;
                    case 4:
                        plCalControllerOpt = string.Format("{0}&{1}&{2}&{3}&{4}", optUl, opt1, opt2, opt3, opt4); 
                        break;
                }
            }

            // A stock-only position sends just the underlying block, with the "Unpaired" strategy
            // code and no option parameters.
            if(orderToTrade.RowType == StrategyRowType.UnpairedStock)
            {
                UlSymbol            = orderToTrade.UlSymbol;
                UlLastPrice         = orderToTrade.UlLast.ToString();
                Strategy            = _dicComplexType["Unpaired"];

                UlQuantity = orderToTrade.Quantity.Replace("-", string.Empty);
                // Strategy is already "UL" at this point, so GetActionCode gives "B" or "S" from
                // the quantity's sign.
                UlAction = GetActionCode(orderToTrade.Quantity, orderToTrade.RowType);

                plCalControllerOpt = string.Format("ulSymbol={0}&ulAction={1}&ulLastPrice={2}&strategy={3}&ulSecurity=E&ulQuantity={4}&ulChange=0",
                                        UlSymbol, UlAction, UlLastPrice, Strategy, UlQuantity);
            }

            // A single unpaired option goes into slot 0. The underlying is sent with quantity 0
            // and action "I", so only the option carries a position.
            if (orderToTrade.RowType == StrategyRowType.Unpaired)
            {
                UlSymbol = orderToTrade.UlSymbol;
                UlLastPrice = orderToTrade.UlLast.ToString();
                Strategy = _dicComplexType["Unpaired"];
                UlQuantity = "0";
                UlAction = "I";

                _optSymbols[0] = orderToTrade.Symbol;
                _optExps[0] = orderToTrade.Expiration.ToString("MM/dd/yyyy");
                _optStrikes[0] = orderToTrade.Strike.ToString();
                _optTypes[0] = orderToTrade.OptionType;
                _optBids[0] = orderToTrade.Bid.ToString();
                _optAsks[0] = orderToTrade.Ask.ToString();
                _optQuantities[0] = orderToTrade.Quantity.Replace("-", string.Empty);
                // GetActionCode treats Unpaired rows like Leg rows, so the sign of the quantity
                // picks "B" or "S".
                _optActions[0] = GetActionCode(orderToTrade.Quantity, orderToTrade.RowType);

                optUl = string.Format("ulSymbol={0}&ulAction={1}&ulLastPrice={2}&strategy={3}&ulSecurity=E&ulQuantity={4}&ulChange=0",
                                        UlSymbol, UlAction, UlLastPrice, Strategy, UlQuantity);

                opt1 = string.Format("optSecurity1=O&optSymbol1={0}&optAction1={1}&optExp1={2}&optStrike1={3}&optType1={4}&optBid1={5}&optAsk1={6}&optQuantity1={7}",
                                        _optSymbols[0], _optActions[0], _optExps[0], _optStrikes[0], _optTypes[0], _optBids[0], _optAsks[0], _optQuantities[0]);

                plCalControllerOpt = string.Format("{0}&{1}", optUl, opt1);
            }
            
            // Custom Strategies
            if (orderToTrade.RowType == StrategyRowType.Custom)
            {
                UlSymbol            = orderToTrade.UlSymbol;
                UlLastPrice         = orderToTrade.UlLast.ToString();
                // The code depends on StrategyFullName. For example, "Simulated Strategy" maps to
                // "NT", which lets the stock leg get a "B" or "S" action in GetActionCode.
                Strategy            = _dicComplexType[orderToTrade.StrategyFullName];

                var noOfOpts        = 0;
                var noOfUl          = 0;

                foreach (var leg in orderToTrade.StrategyLegs)
                {
                    // The slot limit works as in the complex branch, except that SelectedOptionRow
                    // rows are counted here.
                    if (leg.RowType == StrategyRowType.SelectedOptionRow && noOfOpts < 4)
                    {
                        var yy              = leg.Expiration.ToString("yy");
                        var mm              = leg.Expiration.ToString("MM");
                        var dd              = leg.Expiration.ToString("dd");
                        
                        // Writes the synthesized symbol back onto the leg object itself. For
                        // underlying "ABC", type "C" and strike 50 it gives "-ABC", then six
                        // digits for the expiration year, month and day, then "C50".
                        leg.Symbol          = string.Format("-{0}{1}{2}{3}{4}{5}", UlSymbol, yy, mm, dd, leg.OptionType, leg.Strike.ToString());

                        _optSymbols[noOfOpts]       = leg.Symbol;
                        _optExps[noOfOpts]          = leg.Expiration.ToString("MM/dd/yyyy");
                        _optStrikes[noOfOpts]       = leg.Strike.ToString();
                        _optTypes[noOfOpts]         = leg.OptionType;
                        _optBids[noOfOpts]          = leg.Bid.ToString();
                        _optAsks[noOfOpts]          = leg.Ask.ToString();
                        _optQuantities[noOfOpts]    = leg.Quantity.Replace("-", string.Empty);
                        // Custom rows take their direction from BuyOrSell rather than from the
                        // quantity's sign. "1" or "-1" is passed only so GetActionCode returns "B"
                        // or "S".
                        if (leg.BuyOrSell == "Buy")
                        {
                            _optActions[noOfOpts] = GetActionCode("1", leg.RowType);
                        }
                        else
                        {
                            _optActions[noOfOpts] = GetActionCode("-1", leg.RowType);
                        }
                        noOfOpts++;
                    }

                    // The stock leg is used only while no option slot has been filled, so it
                    // counts only if it comes before every selected option row in StrategyLegs.
                    if (leg.RowType == StrategyRowType.StockLeg && noOfOpts < 1)
                    {
                        UlAction        = GetActionCode(leg.Quantity, leg.RowType);
                        UlQuantity      = leg.Quantity.Replace("-", string.Empty);
                        // This replaces the action just computed from the quantity, so the final
                        // direction comes from BuyOrSell.
                        UlAction        = GetActionCode(leg.BuyOrSell == "Buy" ? "1" : "-1" , leg.RowType);

                        noOfUl++;
                    }
                            
                }

                optUl               = string.Format("ulSymbol={0}&ulAction={1}&ulLastPrice={2}&strategy={3}&ulSecurity=E&ulQuantity={4}&ulChange=0",
                                        UlSymbol, UlAction, UlLastPrice, Strategy, UlQuantity);

                opt1                = string.Format("optSecurity1=O&optSymbol1={0}&optAction1={1}&optExp1={2}&optStrike1={3}&optType1={4}&optBid1={5}&optAsk1={6}&optQuantity1={7}",
                                        _optSymbols[0], _optActions[0], _optExps[0], _optStrikes[0], _optTypes[0], _optBids[0], _optAsks[0], _optQuantities[0]);

                opt2                = string.Format("optSecurity2=O&optSymbol2={0}&optAction2={1}&optExp2={2}&optStrike2={3}&optType2={4}&optBid2={5}&optAsk2={6}&optQuantity2={7}",
                                        _optSymbols[1], _optActions[1], _optExps[1], _optStrikes[1], _optTypes[1], _optBids[1], _optAsks[1], _optQuantities[1]);

                opt3                = string.Format("optSecurity3=O&optSymbol3={0}&optAction3={1}&optExp3={2}&optStrike3={3}&optType3={4}&optBid3={5}&optAsk3={6}&optQuantity3={7}",
                                        _optSymbols[2], _optActions[2], _optExps[2], _optStrikes[2], _optTypes[2], _optBids[2], _optAsks[2], _optQuantities[2]);

                opt4                = string.Format("optSecurity4=O&optSymbol4={0}&optAction4={1}&optExp4={2}&optStrike4={3}&optType4={4}&optBid4={5}&optAsk4={6}&optQuantity4={7}",
                                        _optSymbols[3], _optActions[3], _optExps[3], _optStrikes[3], _optTypes[3], _optBids[3], _optAsks[3], _optQuantities[3]);

                // Count includes every row in StrategyLegs, stock legs too. Five rows trigger the
                // prompt even if only four are options, and choosing Cancel returns an empty
                // string instead of a URL.
                if (orderToTrade.StrategyLegs.Count > 4)
                {
                   var warningMessage = MessageBox.Show(
                       "You may pass up to 4 option contracts to the P/L Calculator.  If you have more than 4 option contracts or a stock in your simulated positions only the first 4 option contracts will be passed",
                       "Warning", MessageBoxButton.OKCancel);

                    if(warningMessage != MessageBoxResult.OK)
                    {
                        return string.Empty;    
                    }
                }

                // Same slot selection as in the complex branch. A custom order with only a stock
                // leg sends just the underlying block.
                switch (noOfOpts)
                {
                    case 0:
                        plCalControllerOpt = string.Format("{0}", optUl); 
                        break;
                    case 1:
                        plCalControllerOpt = string.Format("{0}&{1}", optUl, opt1); 
                        break;
                    case 2:
                        plCalControllerOpt = string.Format("{0}&{1}&{2}", optUl, opt1, opt2); 
                        break;
                    case 3:
                        plCalControllerOpt = string.Format("{0}&{1}&{2}&{3}", optUl, opt1, opt2, opt3); 
                        break;
                    case 4:
                        plCalControllerOpt = string.Format("{0}&{1}&{2}&{3}&{4}", optUl, opt1, opt2, opt3, opt4); 
                        break;
                }
            }

            // Joins the service path and the query with "?". An order that matched no branch
            // leaves the query empty.
            plCalController = string.Format("{0}?{1}", _pnlService, plCalControllerOpt);
            return plCalController;
        }

        /// <summary>
        /// Returns "B" for a positive quantity, "S" for a negative one, and "I" otherwise. Only
        /// option-type rows get a sign-based code unconditionally.
        /// </summary>
        private string GetActionCode(string quantity, StrategyRowType type)
        {
            if (type == StrategyRowType.Leg || type == StrategyRowType.SelectedOptionRow || type == StrategyRowType.Unpaired)
            {
                double qty;
                if (double.TryParse(quantity, out qty))
                {
                    if (qty > 0)
                        return "B";
                    if (qty < 0)
                        return "S";
                }
            }

            // Stock rows get a sign-based code only under the strategy codes "NT", "BW" or "UL".
            // For example, a Rollup quantity of "-100" yields "S" under "BW" but "I" under "SP".
            if ((type == StrategyRowType.Rollup || type == StrategyRowType.StockLeg || type == StrategyRowType.UnpairedStock) && (Strategy == "NT" || Strategy == "BW" || Strategy == "UL"))
            {
                double qty;
                if (double.TryParse(quantity, out qty))
                {
                    if (qty > 0)
                        return "B";
                    if (qty < 0)
                        return "S";
                }
            }

            // Also reached for zero, for a quantity that does not parse as a double, and for every
            // other row type.
            return "I";
        }
    }
}
