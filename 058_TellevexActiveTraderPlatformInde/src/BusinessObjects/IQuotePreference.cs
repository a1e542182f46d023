using System;
using System.Collections.ObjectModel;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The quote tools' preferences: the fields shown per security type and the symbols used last.
    /// </summary>
    public interface IQuotePreference
    {
        ObservableCollection<QuoteField> EquityFields { get; set; }

        ObservableCollection<QuoteField> IntlEquityFields { get; set; }

        ObservableCollection<QuoteField> IndexFields { get; set; }

        ObservableCollection<QuoteField> MoneyMarketFields { get; set; }

        ObservableCollection<QuoteField> MutualFundFields { get; set; }

        ObservableCollection<QuoteField> OptionFields { get; set; }

        ObservableCollection<String> UsedSymbolsList { get; }

        void UpdatePreference(PreferenceType type);
    }
}
