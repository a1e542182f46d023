/*
 * Caches the latest US-equivalent quote figures for one security as doubles that can be written on
 * one thread and read on others without locks. Each property wraps its own field with
 * Volatile.Read and Volatile.Write, giving acquire and release ordering for that field alone;
 * nothing ties properties together, so a reader may see values from different updates.
 * ChangePercent is the only derived value, recomputed on each read from LastPrice and ClosePrice.
 */
using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class USEquivalentQuoteValues
    {
        //cahced latest values
        private double _exchangeRate = 0;
        /// <summary>
        /// Every field starts at 0, so a value that was never set reads the same as a real zero.
        /// </summary>
        private double _lastPrice = 0;
        private double _change = 0;
        private double _bidPrice = 0;
        private double _askPrice = 0;
        private double _dayHigh = 0;
        private double _dayLow = 0;
        private double _yearHigh = 0;
        private double _yearLow = 0;
        private double _openPrice = 0;
        private double _dividend = 0;
        private double _closePrice = 0;
        private double _ePS = 0;
        /// <summary>
        /// Each property from here to EPS follows this pattern: the getter is a Volatile.Read and
        /// the setter a Volatile.Write of its own field, with no check on the value.
        /// </summary>
        public double ExchangeRate
        {
            get
            {
                return Volatile.Read(ref _exchangeRate);          
            }
            set
            {
                Volatile.Write(ref _exchangeRate, value);                
            }
        }
        public double LastPrice
        {
            get
            {
                return Volatile.Read(ref _lastPrice);          
            }
            set
            {
                Volatile.Write(ref _lastPrice, value);                
            }
        }
        /// <summary>
        /// Change is stored as given and is not derived from LastPrice and ClosePrice, so it can
        /// differ from the difference that ChangePercent uses.
        /// </summary>
        public double Change
        {
            get
            {
                return Volatile.Read(ref _change);          
            }
            set
            {
                Volatile.Write(ref _change, value);                
            }
        }
        public double BidPrice
        {
            get
            {
                return Volatile.Read(ref _bidPrice);          
            }
            set
            {
                Volatile.Write(ref _bidPrice, value);                
            }
        }
        public double AskPrice
        {
            get
            {
                return Volatile.Read(ref _askPrice);          
            }
            set
            {
                Volatile.Write(ref _askPrice, value);                
            }
        }
        public double DayHigh
        {
            get
            {
                return Volatile.Read(ref _dayHigh);          
            }
            set
            {
                Volatile.Write(ref _dayHigh, value);                
            }
        }
        public double DayLow
        {
            get
            {
                return Volatile.Read(ref _dayLow);          
            }
            set
            {
                Volatile.Write(ref _dayLow, value);                
            }
        }
        public double YearHigh
        {
            get
            {
                return Volatile.Read(ref _yearHigh);          
            }
            set
            {
                Volatile.Write(ref _yearHigh, value);                
            }
        }
        public double YearLow
        {
            get
            {
                return Volatile.Read(ref _yearLow);          
            }
            set
            {
                Volatile.Write(ref _yearLow, value);                
            }
        }
        public double OpenPrice
        {
            get
            {
                return Volatile.Read(ref _openPrice);          
            }
            set
            {
                Volatile.Write(ref _openPrice, value);                
            }
        }
        public double Dividend
        {
            get
            {
                return Volatile.Read(ref _dividend);          
            }
            set
            {
                Volatile.Write(ref _dividend, value);                
            }
        }
        public double ClosePrice
        {
            get
            {
                return Volatile.Read(ref _closePrice);          
            }
            set
            {
                Volatile.Write(ref _closePrice, value);                
            }
        }
        public double EPS
        {
            get
            {
                return Volatile.Read(ref _ePS);          
            }
            set
            {
                Volatile.Write(ref _ePS, value);                
            }
        }
        /// <summary>
        /// Read-only and backed by no field; its value comes from the two properties at the moment
        /// of each read.
        /// </summary>
        public double ChangePercent
        {
	        get 
	        { 
                // A zero ClosePrice, including one never set, returns 0 instead of dividing by
                // zero, which for doubles would give infinity or NaN rather than throw.
                if( ClosePrice == 0 )
                {
                    return 0;
                }
                else
                {
                    // Example: LastPrice 105 and ClosePrice 100 give (5 / 100) * 100 = 5;
                    // LastPrice 95 gives -5. Each property is read separately, so a concurrent
                    // write can land between the reads.
                    return ((LastPrice - ClosePrice) / ClosePrice) * 100;
                }
	        }
        }
    }
}
