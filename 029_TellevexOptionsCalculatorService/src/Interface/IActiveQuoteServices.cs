using System;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.Services.Interface
{
    /// <summary>
    /// The quote service calls of the calculator: price history, quotes and strike prices. Each
    /// reply (the XML text, or null on failure) goes to the callback.
    /// </summary>
    public interface IActiveQuoteServices
    {
        void GetHistoricalData(Action<string> callback, Parameters inputParameters);

        void GetScriptData(Action<string> functionUpdateData, Parameters inputParameters);

        void GetStrikePrices(Action<string> functionUpdateData, string symbol);
    }
}
