/*
 * Contract for a calculator that is initialised from a string, then returns a double for a date
 * and a price.
 */
using System;

namespace Tellevex.OptionsCalculator.BusinessLogic.Services
{
    public interface IDynamicCalculatorServices
    {
        bool Initialised { get; set; }

        void InitialiseCalculator(string inputData);

        double GetResult(DateTime date, double priceProbPrice);
    }
}
