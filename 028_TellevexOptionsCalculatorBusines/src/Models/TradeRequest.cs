using System;
using System.Globalization;
using Tellevex.OptionsCalculator.BusinessLogic;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.BusinessLogic.Models
{
    /// <summary>
    /// Builds the relative link, with its query string, that opens a trade ticket for one
    /// strategy-calculator row. The link is chosen from the row type, the strategy name and the
    /// action label. The per-leg arrays and the order fields are instance state that CreateRequest
    /// overwrites on each call. A slot that the current branch does not write keeps its value from
    /// an earlier call, but only the slots a branch writes are placed in its query, so stale values
    /// do not reach the output.
    /// </summary>
    public class TradeRequest
    {
        /// <summary>
        /// Four slots per array, because the widest ticket built here carries four legs (box,
        /// condor and iron spreads). A strategy that needs more legs would overflow these arrays.
        /// </summary>
        private readonly string[] _tradeActionsForLegs = new string[4];
        private readonly string[] _quantitiesForLegs = new string[4];
        private readonly string[] _securitySymbolForLegs = new string[4];
        /// <summary>
        /// Legs is indexed by fixed positions (0 to 3) and by LegCount - 1 in the strategy
        /// branches. The caller must fill it in the strategy's own leg order, with enough entries
        /// for the chosen strategy, or those reads throw or return the wrong contract.
        /// </summary>
        private Order[] _legsOfTheOrderToTrade = new Order[4];
        /// <summary>
        /// The page paths are relative, with no leading slash or host.
        /// </summary>
        private const string _tradeLinkForSingleLeg = "ftgw/fbc/oftrade/optionPlaceOrderInit";
        private const string _tradeLinkForMultiLeg = "ftgw/fbc/oftrade/multiLegInit";
        private const string _tradeLinkForEquity = "ftgw/fbc/oftrade/stockInit";
        private const string _tradeLinkForEntrOrder = "ftgw/fbc/oftrade/EntrOrder";
        private string _orderTicketType;
        private string _mloOrderType;
        private string _complexType;
        private string _orderAction;
        private string _quantityToTrade;

        public string AccountNumber { get; set; }
        public string Strategy { get; set; }
        public string StrategyAction { get; set; }
        public string SecuritySymbol { get; set; }
        public string Quantity { get; set; }

        /// <summary>
        /// The setter replaces the whole array. LegCount is kept separately and is not derived from
        /// it, so the caller must set both so that they agree.
        /// </summary>
        public Order[] Legs
        {
            get { return _legsOfTheOrderToTrade; }
            set { _legsOfTheOrderToTrade = value; }
        }

        /// <summary>
        /// The number of meaningful entries in Legs. It is read only through LegCount - 1 (the last
        /// leg) and the Covered Call two-leg and more-than-two-leg tests, so it must be at least 1
        /// wherever those branches run.
        /// </summary>
        public int LegCount { get; set; }

        /// <summary>
        /// Returns a relative path plus query, or an empty string when the row type, strategy or
        /// action label has no ticket. The action is matched against exact display labels such as
        /// "Buy To Cover", "Ask", "Close Strategy" and "Roll", case-sensitively. The ifs are
        /// independent rather than else-chained, but the labels within a block are distinct, so at
        /// most one branch in each block assigns the query.
        /// </summary>
        public string CreateRequest(Order orderToTrade, string action)
        {
            string tradeLink = string.Empty;
            string requestParameters = string.Empty;

            //============= Common trade requests for equity and entry rows ================//
            #region Equity Entries

            if (orderToTrade.RowType == StrategyRowType.Equity || orderToTrade.RowType == StrategyRowType.EquityPosition)
            {
                // The sign is stripped so the quantity goes out unsigned, while the direction
                // comes from the action code. For example, "-100" becomes "100". Replace removes
                // every hyphen, not only a leading one.
                _quantityToTrade = orderToTrade.Quantity.Replace("-", string.Empty);

                if (action == "Buy To Cover")
                {
                    tradeLink = _tradeLinkForEquity;
                    _orderAction = "BH";
                    requestParameters = string.Format("ACCOUNT={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                      AccountNumber, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Sell Short")
                {
                    tradeLink = _tradeLinkForEquity;
                    _orderAction = "SH";
                    requestParameters = string.Format("ACCOUNT={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                      AccountNumber, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Buy")
                {
                    tradeLink = _tradeLinkForEquity;
                    _orderAction = "B";
                    requestParameters = string.Format("ACCOUNT={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                      AccountNumber, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Sell")
                {
                    tradeLink = _tradeLinkForEquity;
                    _orderAction = "S";
                    requestParameters = string.Format("ACCOUNT={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                      AccountNumber, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                // Ask and Bid on an equity row go to the entry-order page instead of the stock
                // ticket, with ORDER_TYPE "E". Ask maps to a buy and Bid to a sell.
                if (action == "Ask")
                {
                    tradeLink = _tradeLinkForEntrOrder;
                    _orderAction = "B";
                    _orderTicketType = "E";

                    //================================== Build the parameters for the equity or entry at ask trade ======================================//
                    requestParameters = string.Format("ACCOUNT={0}&ORDER_TYPE={1}&SYMBOL={2}&ORDER_ACTION={3}&QTY={4}",
                                                     AccountNumber, _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Bid")
                {
                    tradeLink = _tradeLinkForEntrOrder;
                    _orderAction = "S";
                    _orderTicketType = "E";

                    //====================================== Build the parameters for the equity or entry at bid trade ==========================================//
                    requestParameters = string.Format("ACCOUNT={0}&ORDER_TYPE={1}&SYMBOL={2}&ORDER_ACTION={3}&QTY={4}",
                                                      AccountNumber, _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                // An action label that no equity branch recognises leaves the parameters empty and
                // yields no link. The equity forms carry ACCOUNT themselves because they return
                // before the account prefix at the bottom is added.
                if (string.IsNullOrEmpty(requestParameters)) return string.Empty;
                return tradeLink + "?" + requestParameters;
            }
            #endregion
            //============= Common trade requests for Option Entries ================// 
            #region Option Entries
			if (orderToTrade.RowType == StrategyRowType.OptionLeg)
            {
                // The unsigned copy is what goes into QTY. The signed Quantity is still read below
                // to choose between opening and closing.
                _quantityToTrade = orderToTrade.Quantity.Replace("-", string.Empty);

                if (action == "Ask")
                {
                    tradeLink = _tradeLinkForSingleLeg;
                    // A minus sign anywhere in the quantity marks a short holding. Buying at the
                    // ask then closes it (for example, "-3" gives BCLOSE with QTY 3), while a long
                    // or unsigned quantity opens a new long (for example, "3" gives BOPEN).
                    if (orderToTrade.Quantity.IndexOf("-") >= 0)
                    {
                        _orderAction = "BCLOSE"; //Short position
                    }
                    else
                    {
                        _orderAction = "BOPEN";//Long position
                    }
                    _orderTicketType = "O";

                    requestParameters = string.Format("ACCOUNT={0}&ORDER_TYPE={1}&SYMBOL={2}&ORDER_ACTION={3}&QTY={4}",
                                                    AccountNumber, _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Bid")
                {
                    tradeLink = _tradeLinkForSingleLeg;
                    // The mirror of the Ask case. Selling against a short holding opens more short
                    // (SOPEN), and selling against a long holding closes it (SCLOSE).
                    if (orderToTrade.Quantity.IndexOf("-") >= 0)
                    {
                        _orderAction = "SOPEN"; //Short position 
                    }
                    else
                    {
                        _orderAction = "SCLOSE"; //Long position
                    }
                    _orderTicketType = "O";

                    requestParameters = string.Format("ACCOUNT={0}&ORDER_TYPE={1}&SYMBOL={2}&ORDER_ACTION={3}&QTY={4}",
                                                      AccountNumber, _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (string.IsNullOrEmpty(requestParameters)) return string.Empty;
                return tradeLink + "?" + requestParameters;
            }


            // Option entry rows use the SECURITY_TYPE and SECURITY_ID keys with no ACCOUNT. Ask
            // and Bid map to the plain B and S codes, like the equity entry rows.
            if (orderToTrade.RowType == StrategyRowType.OptionEntry)
            {
                tradeLink = _tradeLinkForEntrOrder;
                _quantityToTrade = orderToTrade.Quantity.Replace("-", string.Empty);
                if (action == "Ask")
                {
                    _orderAction = "B";
                    _orderTicketType = "E";

                    requestParameters = string.Format("SECURITY_TYPE={0}&SECURITY_ID={1}&ORDER_ACTION={2}&QTY={3}",
                                    _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Bid")
                {
                    _orderAction = "S";
                    _orderTicketType = "E";

                    requestParameters = string.Format("SECURITY_TYPE={0}&SECURITY_ID={1}&ORDER_ACTION={2}&QTY={3}",
                                                      _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (string.IsNullOrEmpty(requestParameters)) return string.Empty;
                return tradeLink + "?" + requestParameters;
            }

            // Option position rows use the entry-order page but with option open codes. Ask is
            // always BOPEN and Bid is always SOPEN, whatever the sign of the quantity.
            if (orderToTrade.RowType == StrategyRowType.OptionPosition)
            {
                tradeLink = _tradeLinkForEntrOrder;
                _quantityToTrade = orderToTrade.Quantity.Replace("-", string.Empty);
                if (action == "Ask")
                {
                    _orderAction = "BOPEN";
                    _orderTicketType = "O";

                    requestParameters = string.Format("ORDER_TYPE={0}&SECURITY_ID={1}&ORDER_ACTION={2}&QTY={3}",
                                    _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (action == "Bid")
                {
                    _orderAction = "SOPEN";
                    _orderTicketType = "O";

                    requestParameters = string.Format("ORDER_TYPE={0}&SECURITY_ID={1}&ORDER_ACTION={2}&QTY={3}",
                                                      _orderTicketType, SecuritySymbol, _orderAction, _quantityToTrade);
                }

                if (string.IsNullOrEmpty(requestParameters)) return string.Empty;
                return tradeLink + "?" + requestParameters;
            }

            // Only option-position legs that belong to a named strategy reach the strategy table.
            // The comparison lowercases the name first, so "Unpaired", "UNPAIRED" and "unpaired"
            // all skip this block and end in the empty result at the bottom. StrategyFullName must
            // be non-null here, because ToLower is called on it. The strategy names in the tests
            // below are compared exactly and case-sensitively.
            if (orderToTrade.RowType == StrategyRowType.OptionPositionLeg && orderToTrade.StrategyFullName.ToLower() != "unpaired")
            {
                #region Cash Covered Put
                // Closing a cash covered put is a single-leg buy to close on Legs[0], with its
                // sign removed.
                if (orderToTrade.StrategyFullName == "Cash Covered Put")
                {
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;
                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                     _orderTicketType, _securitySymbolForLegs[0], _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    // A roll is sent as a two-leg ticket. Leg 1 closes the existing put, and leg 2
                    // is an SOPEN with a blank symbol and quantity, so the new contract is chosen
                    // on the ticket itself.
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "V";

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol; //The first leg is the cash covered put leg
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SOPEN";
                        _securitySymbolForLegs[1] = string.Empty; //Second leg is the unpaired leg
                        _quantitiesForLegs[1] = string.Empty;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion
                #region Collar

                // A collar close reads Legs[1] and Legs[2] and skips Legs[0], so Legs must hold at
                // least three entries.
                if (orderToTrade.StrategyFullName == "Collar")
                {
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Collar";
                        _complexType = "CO";

                        //First leg of the strategy is the stock or calls leg -- which does'nt need closing.

                        _tradeActionsForLegs[0] = "BCLOSE";
                        // Legs[1] becomes ticket leg 1 and is bought to close, so its sign is
                        // stripped.
                        _securitySymbolForLegs[0] = Legs[1].Symbol;
                        _quantitiesForLegs[0] = Legs[1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[2].Symbol;
                        // The SCLOSE leg passes Legs[2].Quantity through unchanged, so any sign it
                        // carries appears in QTY_2.
                        _quantitiesForLegs[1] = Legs[2].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Collar
                #region Conversion

                // Builds the same two-leg close as Collar (COMPLEX_TYPE "CO", Legs[1] bought and
                // Legs[2] sold), and needs at least three legs.
                if (orderToTrade.StrategyFullName == "Conversion")
                {
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Collar";
                        _complexType = "CO";

                        //First leg of the strategy is the stock or calls leg -- which does'nt need closing.

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[1].Symbol; //Call leg -- for which the trade action is a buy.
                        _quantitiesForLegs[0] = Legs[1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[2].Symbol; // cash covered put leg --for which the trade action is a sell.
                        _quantitiesForLegs[1] = Legs[2].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Conversion
                #region Convertible Hedge

                if (orderToTrade.StrategyFullName == "Convertible Hedge")
                {
                    // The roll is offered only when the second leg is a call ("C"). Otherwise no
                    // parameters are set and the method returns an empty string.
                    if (action == "Roll"
                        && Legs[1].OptionType == "C")
                    {
                        //identify if there is a call position that has to be hedged.
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        // The old call (Legs[1]) is bought to close. The new leg is an SOPEN left
                        // blank for the ticket to fill in.
                        _complexType = "SP";

                        //First leg of the strategy is the stock or call leg -- which does'nt need rolling.
                        //Second leg of the strategy is the call leg – the trade action for this leg should be a buy

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[1].Symbol; //Call leg -- for which the trade action is a buy.
                        _quantitiesForLegs[0] = Legs[1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SOPEN";
                        _securitySymbolForLegs[1] = string.Empty;
                        _quantitiesForLegs[1] = string.Empty;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0], _quantitiesForLegs[0],
                                          _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Convertible Hedge
                #region Covered Call

                if (orderToTrade.StrategyFullName == "Covered Call")
                {
                    if (action == "Close Strategy")
                    {
                        // This is the two-leg shape where the stock position is leg 0. The stock
                        // is sold (S, with its quantity passed as given) and the call in Legs[1]
                        // is bought back as one buy-write unwind.
                        if (LegCount == 2 && Legs[0].RowType == StrategyRowType.EquityPosition)
                        {
                            tradeLink = _tradeLinkForMultiLeg;
                            _orderTicketType = "MLO";
                            _mloOrderType = "Buy Write/Unwind";
                            _complexType = "BW";

                            //First leg of the strategy is the stock leg -- which is sold.
                            //Second leg of the strategy is the call leg -- which is bought back.
                            _tradeActionsForLegs[0] = "S";
                            _securitySymbolForLegs[0] = Legs[0].Symbol;
                            _quantitiesForLegs[0] = Legs[0].Quantity;

                            _tradeActionsForLegs[1] = "BCLOSE";
                            _securitySymbolForLegs[1] = Legs[1].Symbol;
                            _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                            requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                              _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                              _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                        }

                        // This is the shape with more than two legs where leg 0 is not a stock
                        // position. Only the last leg, the call, goes on the ticket. LegCount == 2
                        // with a non-stock first leg, or LegCount > 2 with a stock first leg,
                        // matches neither test and gives no link.
                        if (LegCount > 2 && Legs[0].RowType != StrategyRowType.EquityPosition)
                        {
                            tradeLink = _tradeLinkForMultiLeg;
                            _orderTicketType = "MLO";
                            _mloOrderType = "Buy Write/Unwind";
                            _complexType = "BW";

                            //Last leg of the strategy is the call leg -- which is bought back.
                            _tradeActionsForLegs[0] = "BCLOSE";
                            _securitySymbolForLegs[0] = Legs[LegCount - 1].Symbol;
                            _quantitiesForLegs[0] = Legs[LegCount - 1].Quantity.Replace("-", string.Empty);

                            requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}",
                                              _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                              _quantitiesForLegs[0]);
                        }
                    }

                    // The roll always closes the last leg (Legs[LegCount - 1]) and adds a blank
                    // SOPEN leg for the replacement call.
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[LegCount - 1].Symbol;
                        _quantitiesForLegs[0] = Legs[LegCount - 1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SOPEN";
                        _securitySymbolForLegs[1] = string.Empty;
                        _quantitiesForLegs[1] = string.Empty;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Covered Call
                #region Covered Put

                if (orderToTrade.StrategyFullName == "Covered Put")
                {
                    // "Close Option" buys back the last leg alone on the single-option ticket.
                    if (action == "Close Option")
                    {
                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[LegCount - 1].Symbol;
                        _quantitiesForLegs[0] = Legs[LegCount - 1].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                          _orderTicketType, _securitySymbolForLegs[0],
                                                          _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    // Covering the stock is offered only when there are exactly two legs and leg 0
                    // is a stock position. That leg is bought to cover (BH) with its sign removed.
                    if (action == "Cover Stock" && LegCount == 2 && Legs[0].RowType == StrategyRowType.EquityPosition)
                    {
                        tradeLink = _tradeLinkForEquity;
                        _orderTicketType = "E";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        //First leg of the strategy is the short stock leg -- which is bought to cover.
                        _tradeActionsForLegs[0] = "BH";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                          _orderTicketType, _securitySymbolForLegs[0],
                                                          _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    // The same roll shape as Covered Call: buy to close the last leg, and add a
                    // blank SOPEN leg.
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[LegCount - 1].Symbol;
                        _quantitiesForLegs[0] = Legs[LegCount - 1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SOPEN";
                        _securitySymbolForLegs[1] = string.Empty;
                        _quantitiesForLegs[1] = string.Empty;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Covered Put
                #region Credit Spread

                // Legs[0] is taken as the short leg (bought to close, unsigned) and Legs[1] as the
                // long leg (sold to close, with its quantity as given).
                if (orderToTrade.StrategyFullName == "Credit Spread")
                {
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        //First leg of the strategy is the short position.
                        //Second leg of the strategy is the long position --which needs to be business sold.

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }

                    // The roll uses the same legs and actions as the close. Only COMPLEX_TYPE
                    // differs ("CO" instead of "SP").
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "CO";

                        //First leg of the strategy is the short position.
                        //Second leg of the strategy is the long position --which needs to be business sold.

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Credit Spread

                #region Debit Spread

                if (orderToTrade.StrategyFullName == "Debit Spread")
                {
                    // The leg order is reversed from the credit spread. Legs[1] is bought to close
                    // first, and Legs[0] is sold to close second.
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[1].Symbol;
                        _quantitiesForLegs[0] = Legs[1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[0].Symbol;
                        _quantitiesForLegs[1] = Legs[0].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }

                    // The same legs as the debit close, sent with COMPLEX_TYPE "CO".
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "CO";

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[1].Symbol;
                        _quantitiesForLegs[0] = Legs[1].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[0].Symbol;
                        _quantitiesForLegs[1] = Legs[0].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Debit Spread

                #region Hedge Call

                if (orderToTrade.StrategyFullName == "Hedge Call")
                {
                    // The last leg must be a call ("C"), or no link is built. That leg is sold to
                    // close with its quantity as given.
                    if (action == "Close Option") //closing call option
                    {
                        //identify if there is a call position that has to be hedged.
                        if (Legs[LegCount - 1].OptionType != "C") return string.Empty;

                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        //First leg of the strategy is the stock or call leg -- which does'nt need closing.
                        //Last leg of the strategy is the call leg – the trade action for this leg should be a close
                        _tradeActionsForLegs[0] = "SCLOSE";
                        _securitySymbolForLegs[0] = Legs[LegCount - 1].Symbol; //Call leg -- for which the trade action is a sell..
                        _quantitiesForLegs[0] = Legs[LegCount - 1].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                          _orderTicketType, _securitySymbolForLegs[0],
                                                          _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    // Ticket leg 1 is a blank BOPEN for the new call. Ticket leg 2 sells Legs[1]
                    // to close.
                    if (action == "Roll") //rolling the 3 leg strategy
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        //First leg of the strategy is the stock or call leg -- which does'nt need rolling.

                        _tradeActionsForLegs[0] = "BOPEN";
                        _securitySymbolForLegs[0] = string.Empty;
                        _quantitiesForLegs[0] = string.Empty;

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Hedge Call

                #region Long Box Spread

                // This needs four legs. Legs 0 and 2 are sold to close (quantity as given), and
                // legs 1 and 3 are bought to close (unsigned), so Legs must already be in that
                // order.
                if (orderToTrade.StrategyFullName == "Long Box Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //First and Third legs of the strategy are the short call and short call legs--for which the trade action is a sell.
                    //Second and last & fourth legs of the strategy are the long put and long call legs --for which the trade action is a buy.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "SCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity;

                    _tradeActionsForLegs[3] = "BCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity.Replace("-", string.Empty);
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                      _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                      _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                      _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Long Box Spread

                #region Long Butterfly Spread

                // This needs three legs, with Legs[0] and Legs[2] sold to close and Legs[1] bought
                // to close.
                if (orderToTrade.StrategyFullName == "Long Butterfly Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Butterfly";
                    _complexType = "BF";

                    //First and Third legs of the strategy are the short call and short call legs--for which the trade action is a sell.
                    //Second leg of the strategy is the long call leg --for which the trade action is a business buy.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "SCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                      _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                      _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2]);
                }
                #endregion Long Butterfly Spread

                #region Long Calendar Butterfly Spread

                // This is the same three-leg pattern as the long butterfly, but sent as a
                // combination ("CO").
                if (orderToTrade.StrategyFullName == "Long Calendar Butterfly Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //First and Third legs of the strategy are the short call and short call legs--for which the trade action is a sell.
                    //Second leg of the strategy is the long call leg --for which the trade action is a business buy.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "SCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                      _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                      _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2]);
                }
                #endregion Long Calendar Butterfly Spread

                #region Long Calendar Condor Spread

                // This needs four legs. The outer legs 0 and 3 are sold to close and the inner
                // legs 1 and 2 are bought to close.
                if (orderToTrade.StrategyFullName == "Long Calendar Condor Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //First and last legs of the strategy are the short legs--for which the trade action is a sell.
                    //Second and third legs of the strategy are the long legs --for which the trade action is a buy.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[3] = "SCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                      _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                      _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                      _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Long Calendar Condor Spread

                #region Long Call

                if (orderToTrade.StrategyFullName == "Long Call")
                {
                    if (action == "Close Strategy")
                    {
                        // A single leg sold to close on the option ticket, using Legs[0].
                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        //Single leg strategy – the trade action for this leg should be a close
                        _tradeActionsForLegs[0] = "SCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol; //Call leg -- for which the trade action is a sell..
                        _quantitiesForLegs[0] = Legs[0].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                          _orderTicketType, _securitySymbolForLegs[0],
                                                          _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    // Ticket leg 1 is a blank BOPEN for the replacement. Ticket leg 2 sells
                    // Legs[0] to close.
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        //First leg of the order is the unpaired leg to be opened.
                        //Second leg of the order is the long position --which is sold to close.
                        _tradeActionsForLegs[0] = "BOPEN";
                        _securitySymbolForLegs[0] = string.Empty;
                        _quantitiesForLegs[0] = string.Empty;

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[0].Symbol;
                        _quantitiesForLegs[1] = Legs[0].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Long Call

                #region Long Condoe Spread

                // This is the same outer-sell, inner-buy four-leg pattern, sent as a condor
                // ("CD").
                if (orderToTrade.StrategyFullName == "Long Condor Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Condor";
                    _complexType = "CD";

                    //First and last legs of the strategy are the short legs--for which the trade action is a sell.
                    //Second and third legs of the strategy are the long legs --for which the trade action is a buy.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[3] = "SCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                      _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                      _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                      _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Long Condor Spread

                #region Long Put

                if (orderToTrade.StrategyFullName == "Long Put")
                {
                    if (action == "Close Strategy")
                    {
                        // Sells Legs[0] to close on the single-option ticket.
                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        //Single leg strategy – the trade action for this leg should be a close
                        _tradeActionsForLegs[0] = "SCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol; //Put leg -- for which the trade action is a sell.
                        _quantitiesForLegs[0] = Legs[0].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                          _orderTicketType, _securitySymbolForLegs[0],
                                                          _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    // A blank BOPEN for the new put, followed by selling Legs[0] to close.
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        //First leg of the order is the unpaired leg to be opened.
                        //Second leg of the order is the long position --which is sold to close.
                        _tradeActionsForLegs[0] = "BOPEN";
                        _securitySymbolForLegs[0] = string.Empty;
                        _quantitiesForLegs[0] = string.Empty;

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[0].Symbol;
                        _quantitiesForLegs[1] = Legs[0].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion

                #region Naked Call

                if (orderToTrade.StrategyFullName == "Naked Call")
                {
                    if (action == "Close Strategy")
                    {
                        // A naked call is closed by buying Legs[0] back, with its sign removed.
                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                               _orderTicketType, _securitySymbolForLegs[0], _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    if (action == "Roll")
                    {
                        // Buy Legs[0] to close, and add a blank SOPEN leg for the new contract.
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SOPEN";
                        _securitySymbolForLegs[1] = string.Empty;
                        _quantitiesForLegs[1] = string.Empty;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Naked Call

                #region Naked Put

                // The same as Naked Call: buy Legs[0] to close, or roll it with a blank SOPEN leg.
                if (orderToTrade.StrategyFullName == "Naked Put")
                {
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForSingleLeg;
                        _orderTicketType = "O";
                        _mloOrderType = string.Empty;
                        _complexType = string.Empty;

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&SYMBOL={1}&ORDER_ACTION={2}&QTY={3}",
                                                               _orderTicketType, _securitySymbolForLegs[0], _tradeActionsForLegs[0], _quantitiesForLegs[0]);
                    }

                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";
                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "SOPEN";
                        _securitySymbolForLegs[1] = string.Empty;
                        _quantitiesForLegs[1] = string.Empty;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion //Naked Put

                #region Protective Put

                if (orderToTrade.StrategyFullName == "Protective Put")
                {
                    // Only a roll is handled. Legs[1] is sold to close, and a blank BOPEN comes
                    // first. Legs[0] is not used.
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Vertical";
                        _complexType = "SP";

                        _tradeActionsForLegs[0] = "BOPEN";
                        _securitySymbolForLegs[0] = string.Empty;
                        _quantitiesForLegs[0] = string.Empty;

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity;

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Protective Put

                #region Reverse Conversion

                // Legs[2] becomes ticket leg 1 (bought to close) and Legs[1] becomes ticket leg 2
                // (sold to close), so at least three legs are required.
                if (orderToTrade.StrategyFullName == "Reverse Conversion" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Conversion";
                    _complexType = "CO";

                    //Second leg of the strategy is the long put leg – the trade action for this leg should be a close
                    //Third leg of the strategy is the short call leg – the trade action for this leg should be a close

                    _tradeActionsForLegs[0] = "BCLOSE";
                    _securitySymbolForLegs[0] = Legs[2].Symbol;
                    _quantitiesForLegs[0] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[1] = "SCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity;

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                }
                #endregion Reverse Conversion

                #region Short Box Spread

                // The inverse of the long box. Legs 0 and 2 are bought to close and legs 1 and 3
                // are sold to close.
                if (orderToTrade.StrategyFullName == "Short Box Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //First and Third legs of the strategy are the long call and long put legs--for which the trade action is a buy.
                    //Second and last & fourth legs of the strategy are the short put and short call legs --for which the trade action is a sell.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "BCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[1] = "SCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity;

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[3] = "SCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                      _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                      _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                      _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Short Box Spread

                #region Short Butterfly Spread

                // Legs 0 and 2 are bought to close and Legs[1] is sold to close.
                if (orderToTrade.StrategyFullName == "Short Butterfly Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Butterfly";
                    _complexType = "BF";

                    //First and Third legs of the strategy are the long call and long call legs--for which the trade action is a buy.
                    //Second leg of the strategy is the short call leg --for which the trade action is a sell.
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "BCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[1] = "SCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity;

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}",
                                      _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                     _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                     _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2]);
                }
                #endregion Short Butterfly Spread

                #region Short Calendar Iron Butterfly Spread

                // This is a four-leg combination. Legs 0 and 3 are sold to close and legs 1 and 2
                // are bought to close.
                if (orderToTrade.StrategyFullName == "Short Calendar Iron Butterfly Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[3] = "SCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                     _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                     _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                     _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                     _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion short Calendar Iron Butterfly Spread

                #region Short Calendar Iron Condor Spread

                // This uses the same action pattern and leg positions as the short calendar iron
                // butterfly.
                if (orderToTrade.StrategyFullName == "Short Calendar Iron Condor Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[3] = "SCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                     _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                     _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                     _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                     _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Short Calendar Iron Condor Spread

                #region Short Iron Butterfly Spread

                // This alternates actions by position: 0 and 2 are sold to close, and 1 and 3 are
                // bought to close.
                if (orderToTrade.StrategyFullName == "Short Iron Butterfly Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "SCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity;

                    _tradeActionsForLegs[3] = "BCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity.Replace("-", string.Empty);
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                     _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                     _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                     _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                     _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Short Iron Butterfly Spread

                #region Short Iron Condor Spread

                // The outer legs 0 and 3 are sold to close and the inner legs 1 and 2 are bought
                // to close.
                if (orderToTrade.StrategyFullName == "Short Iron Condor Spread" && action == "Close Strategy")
                {
                    tradeLink = _tradeLinkForMultiLeg;
                    _orderTicketType = "MLO";
                    _mloOrderType = "Combination";
                    _complexType = "CO";

                    //First leg of the strategy is the long put leg -- for which the trade action is a sell.
                    //Second and third legs of the strategy are the short put and short call legs --for which the trade action is a buy.
                    //Last leg of the strategy is the long call leg -- which would require a sell trade
                    //Legs need to be sorted accordingly while setting the trade actions.

                    _tradeActionsForLegs[0] = "SCLOSE";
                    _securitySymbolForLegs[0] = Legs[0].Symbol;
                    _quantitiesForLegs[0] = Legs[0].Quantity;

                    _tradeActionsForLegs[1] = "BCLOSE";
                    _securitySymbolForLegs[1] = Legs[1].Symbol;
                    _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[2] = "BCLOSE";
                    _securitySymbolForLegs[2] = Legs[2].Symbol;
                    _quantitiesForLegs[2] = Legs[2].Quantity.Replace("-", string.Empty);

                    _tradeActionsForLegs[3] = "SCLOSE";
                    _securitySymbolForLegs[3] = Legs[3].Symbol;
                    _quantitiesForLegs[3] = Legs[3].Quantity;
                    // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                    requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}" +
                                      "&ACTION_2={6}&QTY_2={7}&SYMBOL_3={8}&ACTION_3={9}&QTY_3={10}&SYMBOL_4={11}&ACTION_4={12}&QTY_4={13}",
                                     _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                     _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1],
                                     _securitySymbolForLegs[2], _tradeActionsForLegs[2], _quantitiesForLegs[2], _securitySymbolForLegs[3],
                                     _tradeActionsForLegs[3], _quantitiesForLegs[3]);
                }
                #endregion Short Iron Condor Spread

                #region Short vs Box

                // This strategy never gets a ticket. It returns before the account prefix is
                // added.
                if (orderToTrade.StrategyFullName == "Short vs Box")
                {
                    return string.Empty;
                }
                #endregion Short vs Box

                #region Straddle

                if (orderToTrade.StrategyFullName == "Straddle")
                {
                    // Both legs are bought to close, with their signs removed.
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Straddle";
                        _complexType = "ST";

                        //First leg is the call and second leg is the put.
                        //Both legs are bought to close.

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "BCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }

                    // The same two buy-to-close legs as the close, sent with COMPLEX_TYPE "CO".
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Straddle";
                        _complexType = "CO";

                        //First leg is the call and second leg is the put.
                        //Both legs are bought to close.

                        _tradeActionsForLegs[0] = "BCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity.Replace("-", string.Empty);

                        _tradeActionsForLegs[1] = "BCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity.Replace("-", string.Empty);

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Straddle

                #region Long Straddle

                if (orderToTrade.StrategyFullName == "Long Straddle")
                {
                    // Both legs are sold to close, with their quantities as given.
                    if (action == "Close Strategy")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Straddle";
                        _complexType = "ST";

                        //First leg is the call and second leg is the put.
                        //Trade actions would have to be a sell as the risk profile is long.

                        _tradeActionsForLegs[0] = "SCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity;

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }

                    // The same two sell-to-close legs as the close, with COMPLEX_TYPE "CO".
                    if (action == "Roll")
                    {
                        tradeLink = _tradeLinkForMultiLeg;
                        _orderTicketType = "MLO";
                        _mloOrderType = "Straddle";
                        _complexType = "CO";

                        //First leg is the call and second leg is the put.
                        //Trade actions would have to be a sell as the risk profile is long.

                        _tradeActionsForLegs[0] = "SCLOSE";
                        _securitySymbolForLegs[0] = Legs[0].Symbol;
                        _quantitiesForLegs[0] = Legs[0].Quantity;

                        _tradeActionsForLegs[1] = "SCLOSE";
                        _securitySymbolForLegs[1] = Legs[1].Symbol;
                        _quantitiesForLegs[1] = Legs[1].Quantity;
                        // Quantities maintain the leg's sign -- to identify if the leg is a long or short position.

                        requestParameters = string.Format("ORDER_TYPE={0}&COMPLEX_TYPE={1}&SYMBOL_1={2}&ACTION_1={3}&QTY_1={4}&SYMBOL_2={5}&ACTION_2={6}&QTY_2={7}",
                                          _orderTicketType, _complexType, _securitySymbolForLegs[0], _tradeActionsForLegs[0],
                                          _quantitiesForLegs[0], _securitySymbolForLegs[1], _tradeActionsForLegs[1], _quantitiesForLegs[1]);
                    }
                }
                #endregion Long Straddle
                // The strategy branches leave ACCOUNT out of their formats, and it is prepended
                // here for all of them. For example, account "X1" and
                // "ORDER_TYPE=O&SYMBOL=S&ORDER_ACTION=BCLOSE&QTY=2" become
                // "ACCOUNT=X1&ORDER_TYPE=O&...". A name or action pair that no branch handles
                // leaves requestParameters empty, so the method returns an empty string instead of
                // a link with an empty query.
                if (string.IsNullOrEmpty(requestParameters)) return string.Empty;
                requestParameters = "ACCOUNT=" + AccountNumber + "&" + requestParameters;
                return tradeLink + "?" + requestParameters;
            }
            #endregion
            // Row types not handled above, and unpaired option-position legs, produce no link.
            return string.Empty;
        }
    }
}
