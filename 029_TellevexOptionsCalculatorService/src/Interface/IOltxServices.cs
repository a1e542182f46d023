using System;

namespace Tellevex.OptionsCalculator.Services.Interface
{
    /// <summary>
    /// The account calls of the calculator: the account list and the option positions of an
    /// account. Each reply (the XML text, or null on failure) goes to the callback.
    /// </summary>
    public interface IOltxServices
    {
        void GetAccountList(Action<string> functionUpdateData);

        void GetOptionsSummuryForAccount(Action<string> functionUpdateData, string accountNumber);
    }
}
