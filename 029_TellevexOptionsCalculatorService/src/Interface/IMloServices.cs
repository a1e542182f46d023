using System;

namespace Tellevex.OptionsCalculator.Services.Interface
{
    /// <summary>
    /// The option chain and optionable-symbols calls of the calculator. Each reply (the text,
    /// or null on failure) goes to the callback.
    /// </summary>
    public interface IMloServices
    {
        void GetOptionChainData(Action<string> functionUpdateData, string symbol);

        void GetOptionable(Action<string> functionUpdateData);
    }
}
