namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// A shortcut (preset) of the directed-trade ticket as the preferences store it: the order it
    /// fills in (action, quantity, prices relative to the bid or ask, route, time in force) and the
    /// key it is shown under. Fixed presets have a two-letter code: the side (B buy, S sell) and the
    /// price (B bid, A ask); "C" is a custom preset.
    /// </summary>
    public class PresetType
    {
        public PresetType()
        {
            PresetKey = new PresetKeyItem();
        }

        public PresetKeyItem PresetKey { get; set; }
        public string Action { get; set; }
        public long? Quantity { get; set; }
        public string OrderType { get; set; }
        public string LimitPriceType { get; set; }
        public string LimitPrice { get; set; }
        public string StopLimitPriceType { get; set; }
        public string StopPrice { get; set; }
        public string Amount { get; set; }
        public string BasedOn { get; set; }
        public string DiscretionaryAmount { get; set; }
        public string Display { get; set; }
        public bool IsPeg { get; set; }
        public string Condition { get; set; }
        public string TimeInForce { get; set; }
        public string TradeType { get; set; }
        public string Route { get; set; }
        public string NasdaqRoute { get; set; }
        public string NyseRoute { get; set; }
        public string AmexRegRoute { get; set; }

        /// <summary>The label of a fixed preset when the sell side sells what is held ("SELL BID").</summary>
        public static string GetLongPresetLabelFromPresetCode(string presetCode)
        {
            return GetLabel(presetCode, "BUY", "SELL");
        }

        /// <summary>The label of a fixed preset when the toggle makes it cover and sell short ("SS BID").</summary>
        public static string GetShortPresetLabelFromPresetCode(string presetCode)
        {
            return GetLabel(presetCode, "BTC", "SS");
        }

        private static string GetLabel(string presetCode, string buy, string sell)
        {
            if (string.IsNullOrEmpty(presetCode) || presetCode.Length < 2)
            {
                return presetCode;
            }

            var side = presetCode[0] == 'B' ? buy : presetCode[0] == 'S' ? sell : null;
            var price = presetCode[1] == 'B' ? "BID" : presetCode[1] == 'A' ? "ASK" : null;
            return side == null || price == null ? presetCode : side + " " + price;
        }

        /// <summary>The code and the label of a preset's key.</summary>
        public class PresetKeyItem
        {
            public string Code { get; set; }
            public string Label { get; set; }
        }
    }
}
