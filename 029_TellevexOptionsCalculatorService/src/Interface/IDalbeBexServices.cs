using System;
using Tellevex.OptionsCalculator.Common.Models;

namespace Tellevex.OptionsCalculator.Services.Interface
{
    /// <summary>
    /// The probability and analytics service calls of the calculator. Each reply (the XML text,
    /// or null on failure) goes to the callback.
    /// </summary>
    public interface IDalbeBexServices
    {
        void GetChartData(Action<string> functionUpdateData, Parameters inputParameters);

        void GetProbabilityData(Action<string> functionUpdateData, Parameters inputParameters);

        void GetAnalytics(Action<string> functionUpdateData, Parameters inputParameters);

        void GetExpirationsByUnderlyings(Action<string> functionUpdateData, string symbol);
    }
}
