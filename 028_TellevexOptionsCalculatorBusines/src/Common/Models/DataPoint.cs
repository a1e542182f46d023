using System;

namespace Tellevex.OptionsCalculator.Common.Models
{
    /// <summary>
    /// One point of a probability cone: the price bound on a date.
    /// </summary>
    public class DataPoint
    {
        public DataPoint(DateTime date, double price)
        {
            Date = date;
            Price = price;
        }

        public DateTime Date { get; private set; }

        public double Price { get; private set; }
    }
}
