using System.Collections.Generic;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// The put/call ratio the option chain shows beside its quote: total call and put volume and
    /// open interest, either from the option statistics or summed over the chain's legs.
    /// </summary>
    public class PutCallRatio : ObservableObject
    {
        private long _callVolume;
        private long _putVolume;
        private double _callOpenInterest;
        private double _putOpenInterest;

        public long CallVolume
        {
            get { return _callVolume; }
            private set { _callVolume = value; RaisePropertyChanged("CallVolume"); }
        }

        public long PutVolume
        {
            get { return _putVolume; }
            private set { _putVolume = value; RaisePropertyChanged("PutVolume"); }
        }

        public double CallOpenInterest
        {
            get { return _callOpenInterest; }
            private set { _callOpenInterest = value; RaisePropertyChanged("CallOpenInterest"); }
        }

        public double PutOpenInterest
        {
            get { return _putOpenInterest; }
            private set { _putOpenInterest = value; RaisePropertyChanged("PutOpenInterest"); }
        }

        /// <summary>Puts over calls by volume; 0 when no call traded.</summary>
        public double VolumeRatio
        {
            get { return CallVolume == 0 ? 0 : (double)PutVolume / CallVolume; }
        }

        /// <summary>Puts over calls by open interest; 0 when no call is open.</summary>
        public double OpenInterestRatio
        {
            get { return CallOpenInterest == 0 ? 0 : PutOpenInterest / CallOpenInterest; }
        }

        public void Clear()
        {
            SetTotalVolumes(0, 0);
            SetTotalInterest(0, 0);
        }

        public void SetTotalVolumes(long callVolume, long putVolume)
        {
            CallVolume = callVolume;
            PutVolume = putVolume;
            RaisePropertyChanged("VolumeRatio");
        }

        public void SetTotalInterest(double callOpenInterest, double putOpenInterest)
        {
            CallOpenInterest = callOpenInterest;
            PutOpenInterest = putOpenInterest;
            RaisePropertyChanged("OpenInterestRatio");
        }

        /// <summary>
        /// Sums the volume and open interest of the legs' quotes, calls and puts apart.
        /// </summary>
        public void SetTotals(IDictionary<string, OptionLeg> legs)
        {
            long callVolume = 0, putVolume = 0;
            double callOpenInterest = 0, putOpenInterest = 0;
            if (legs != null)
            {
                foreach (var leg in legs.Values)
                {
                    if (leg == null || leg.OptionQuote == null)
                    {
                        continue;
                    }
                    if (leg.SubType == "Call")
                    {
                        callVolume += leg.OptionQuote.Volume;
                        callOpenInterest += leg.OptionQuote.OpenInterest;
                    }
                    else
                    {
                        putVolume += leg.OptionQuote.Volume;
                        putOpenInterest += leg.OptionQuote.OpenInterest;
                    }
                }
            }
            SetTotalVolumes(callVolume, putVolume);
            SetTotalInterest(callOpenInterest, putOpenInterest);
        }
    }
}
