/*
 * Abstract trade view model that fills in defaults on a Trade from its security type, its trade
 * action and the current quote. GetTradeCategoryType and GetTradeQuantityType map the security
 * type (and, for funds, the action key) to a category and a quantity type. UpdateLimitPrice picks
 * stock or option presets from the shared trade preferences and passes them to SetLimitPrice,
 * which sends buy action codes to SetBuyLimit and sell codes to SetSellLimit. Those two work out a
 * limit price from the inherited Quote's ask or bid and store it as a string. A step that meets an
 * unrecognised type, action or preset leaves the trade unchanged.
 */
using System.Linq;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    public abstract class BaseTradeViewModel : BaseQuoteViewModel
    {
        /// <summary>
        /// Created in the constructor and read by UpdateLimitPrice for the preset kind and offset
        /// of stock and option limits; a replacement set through TradePreference is used from the
        /// next UpdateLimitPrice call.
        /// </summary>
        protected ITradePreferences _tradePreference;
				
				
        public BaseTradeViewModel()
        {
            _tradePreference = ClassFactory.CreateInstance<ITradePreferences>();
        }

        public ITradePreferences TradePreference
        {
            get { return _tradePreference; }
            // The change notification lets bound views refresh after the preferences object is
            // swapped.
            set { _tradePreference = value; RaisePropertyChanged("TradePreference"); }
        }
				
        /// <summary>
        /// Stocks and ETF options both become EquityOptionETF, and mutual funds and collective
        /// investments become MutualFund. A null Security, FixedProductEquityOption or any other
        /// type leaves the current category in place.
        /// </summary>
        protected void GetTradeCategoryType(Trade tradeItem)
        {
            if (tradeItem.Security != null)
            {
                switch (tradeItem.Security.Type)
                {
                    case SecurityType.FixedProductEquityOption:
                        {
                            break; 
                        }
                    case SecurityType.Stock:
                    case SecurityType.EquityOptionETF:
                        {
                            tradeItem.TradeCategory = Trade.TradeCategoryTypes.EquityOptionETF;
                            break;
                        }
                    case SecurityType.MutulalFund:
                    case SecurityType.CollectiveInvestment:
                        {
                            tradeItem.TradeCategory = Trade.TradeCategoryTypes.MutualFund;
                            break;
                        }

                }
            }
        }

        /// <summary>
        /// Each assignment looks up an entry in Trade.AllQuantityTypeList with FirstOrDefault, so
        /// QuantityType becomes null if the list has no entry with that key.
        /// </summary>
        protected void GetTradeQuantityType(Trade tradeItem)
        {
            if (tradeItem.Security != null)
            {
                switch (tradeItem.Security.Type)
                {
                    case SecurityType.FixedProductEquityOption:
                        {
                            break; 
                        }
                    case SecurityType.Stock:
                    case SecurityType.EquityOptionETF:
                        {
                            tradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Shares);
                            break;
                        }
                    case SecurityType.CollectiveInvestment:
                    case SecurityType.MutulalFund:
                        {
                            // For funds the quantity type follows the action: buys and dollar
                            // sells or exchanges use Dollars, and share sells or exchanges use
                            // Shares. A null action or any other key leaves QuantityType as it
                            // was.
                            if (tradeItem.TradeAction != null)
                            {
                                switch (tradeItem.TradeAction.Key)
                                {
                                    case Trade.Actions.MFBuy:
                                    case Trade.Actions.MFSellDollars:
                                    case Trade.Actions.ExchangeDollars:
                                        {
                                            tradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Dollars);
                                            break;
                                        }
                                    case Trade.Actions.MFSellShares:
                                    case Trade.Actions.ExchangeShares:
                                        {
                                            tradeItem.QuantityType = Trade.AllQuantityTypeList.FirstOrDefault(t => t.Key == Trade.QuantityTypes.Shares);
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The preset pair is chosen from the quote's security type, not the trade's. Only Stock
        /// and EquityOptionETF have presets, so other types, a null quote item or a null quote
        /// change nothing.
        /// </summary>
        protected void UpdateLimitPrice(Trade tradeItem, QuoteItem quoteItem)
        {
            if (quoteItem != null && quoteItem.Quote != null)
            {
                switch (quoteItem.Quote.Security.Type)
                {
                    case SecurityType.Stock:
                        {
                            SetLimitPrice(tradeItem, _tradePreference.PresetStockBuyLimitValue, _tradePreference.PresetStockSellLimitValue,
                                            _tradePreference.PresetStockBuyLimit, _tradePreference.PresetStockSellLimit);
                            break;
                        }
                    case SecurityType.EquityOptionETF:
                        {
                            SetLimitPrice(tradeItem, _tradePreference.PresetOptionBuyLimitValue, _tradePreference.PresetOptionSellLimitValue, 
                                _tradePreference.PresetOptionBuyLimit, _tradePreference.PresetOptionSellLimit);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Four buy codes apply the buy preset and offset, and four sell codes apply the sell
        /// preset and offset; a null action or any other code sets no price.
        /// </summary>
        protected void SetLimitPrice(Trade tradeItem,double buyLimitValue,double sellLimitvalue, string presetBuyLimit,string presetSellLimit)
        {
            if (tradeItem.TradeAction != null)
            {
                switch (tradeItem.TradeAction.Code)
                {
                    case "BH":
                    case "BCLOSE":
                    case "BOPEN":
                    case "B":
                        {
                            SetBuyLimit(tradeItem, presetBuyLimit, buyLimitValue);
                            break;
                        }
                    case "SH":
                    case "SOPEN":
                    case "SCLOSE":
                    case "S":
                        {
                            SetSellLimit(tradeItem, presetSellLimit, sellLimitvalue);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Prices come from the inherited Quote, not from a quote item argument, so Quote must
        /// already hold the current ask and bid.
        /// </summary>
        protected void SetBuyLimit(Trade tradeItem, string presetBuyLimit, double buyLimitValue)
        {
            // Only limit orders ("L") with an empty or whitespace price are filled, so a price
            // already on the trade is never overwritten and a second call after a fill does
            // nothing.
            if (tradeItem.OrderType != null && tradeItem.OrderType.Code == "L" && string.IsNullOrWhiteSpace(tradeItem.LimitStopPrice))
            {
                // Each preset names a base (ask or bid) and a direction: above adds the offset, at
                // uses the base alone, below subtracts it. With AskPrice 10.00 and offset 0.25,
                // Buyask gives 10.25 and BuyBLask gives 9.75. The result is written with
                // double.ToString, so it follows the current culture.
                switch (presetBuyLimit)
                {
                    case "Buyask":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.AskPrice + (double)buyLimitValue).ToString(); 
                            break;
                        }
                    case "BuyATask":
                        {
                            tradeItem.LimitStopPrice = this.Quote.AskPrice.ToString();
                            break;
                        }
                    case "BuyBLask":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.AskPrice - (double)buyLimitValue).ToString();
                            break;
                        }
                    case "BuyABbid":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.BidPrice + (double)buyLimitValue).ToString();
                            break;
                        }
                    case "BuyATbid":
                        {
                            tradeItem.LimitStopPrice = this.Quote.BidPrice.ToString();
                            break;
                        }
                    case "BuyBLbid":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.BidPrice - (double)buyLimitValue).ToString();
                            break;
                        }
                    // An unknown preset leaves the price blank.
                    default:
                        {
                            break;
                        }
                }
                
            }
        }

        /// <summary>
        /// Sell-side counterpart of SetBuyLimit, with the same limit-order and blank-price guard
        /// and the same base and direction scheme under the Sell preset names. It is private, so
        /// only SetLimitPrice reaches it.
        /// </summary>
        void SetSellLimit(Trade tradeItem, string presetSellLimit, double sellLimitvalue)
        {
            if (tradeItem.OrderType != null && tradeItem.OrderType.Code == "L" && string.IsNullOrWhiteSpace(tradeItem.LimitStopPrice))
            {
                switch (presetSellLimit)
                {
                    case "Sellask":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.AskPrice + (double)sellLimitvalue).ToString();
                            break;
                        }
                    case "SellATask":
                        {
                            tradeItem.LimitStopPrice = this.Quote.AskPrice.ToString();
                            break;
                        }
                    case "SellBLask":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.AskPrice - (double)sellLimitvalue).ToString();
                            break;
                        }
                    // With BidPrice 20.00 and offset 0.25, SellABbid gives 20.25 and SellBLbid
                    // gives 19.75.
                    case "SellABbid":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.BidPrice +(double)sellLimitvalue).ToString();
                            break;
                        }
                    case "SellATbid":
                        {
                            tradeItem.LimitStopPrice = this.Quote.BidPrice.ToString();
                            break;
                        }
                    case "SellBLbid":
                        {
                            tradeItem.LimitStopPrice = (this.Quote.BidPrice - (double)sellLimitvalue).ToString();
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }
}
