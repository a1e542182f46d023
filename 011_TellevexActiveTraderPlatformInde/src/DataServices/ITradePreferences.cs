namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices
{
    using System;

    /// <summary>
    /// The user's trade ticket defaults (implemented by TradePreferences): order type, time in
    /// force, condition, quantity and preset limits for stocks and options, the default ticket
    /// ("D" directed, "M" multi-trade, else the plain ticket) and the confirmations to skip.
    /// </summary>
    public interface ITradePreferences : System.ComponentModel.INotifyPropertyChanged
    {
        bool SkipSLOPreview { get; set; }

        bool SkipSLOConfirmation { get; set; }

        string StockOrderType { get; set; }

        string StockTIF { get; set; }

        string StockCondition { get; set; }

        long StockQuantity { get; set; }

        string PresetStockBuyLimit { get; set; }

        double PresetStockBuyLimitValue { get; set; }

        string PresetStockSellLimit { get; set; }

        double PresetStockSellLimitValue { get; set; }

        string OptionOrderType { get; set; }

        string OptionTIF { get; set; }

        string OptionCondition { get; set; }

        long OptionQuantity { get; set; }

        string PresetOptionBuyLimit { get; set; }

        double PresetOptionBuyLimitValue { get; set; }

        string PresetOptionSellLimit { get; set; }

        double PresetOptionSellLimitValue { get; set; }

        string DefaultTradeTicket { get; set; }

        bool DirectedTradeUserAgreement { get; set; }

        double DefaultCustomTIFCancelDay { get; set; }

        DateTime DefaultCancelCustomTIFTime { get; set; }
    }
}
