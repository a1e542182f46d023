/*
 * Represents a grouping of option legs on one underlying as a bindable object: Symbol, Name and
 * Legs raise change notifications when replaced. A Name of "Unpaired" marks legs that do not form
 * a strategy. UpdateLegs copies each incoming leg onto the existing leg at the same index instead
 * of replacing the collection. Equality requires the same Name and pairwise-equal legs in order,
 * and hashing combines the name with every leg's hash.
 */
using System;
using Tellevex.Kali.Common.PAL;
using System.Collections.ObjectModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class Strategy : ObservableObject
    {
        private const string UnpairedStrategy = "Unpaired";
        private string _symbol;             // underlying
        private string _name;               // strategy type 
        private ObservableCollection<StrategyLeg> _legs;

        

        public Strategy()
        {
            _legs = new ObservableCollection<StrategyLeg>();
           
        }

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged("Symbol");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public ObservableCollection<StrategyLeg> Legs
        {
            get { return _legs; }
            set
            {
                if (_legs != value)
                {
                    _legs = value;
                    RaisePropertyChanged("Legs");
                }
            }
        }

        // unpaired options are not in strategy.
        public bool IsStrategy
        {
            // The constant is the receiver, so a null Name does not throw and yields true;
            // "Unpaired" yields false, and the match is case-sensitive.
            get { return !UnpairedStrategy.Equals(this.Name); }
        }

        /// <summary>
        /// Walks the source's leg count and indexes this.Legs by the same position, so this
        /// strategy needs at least as many legs as the source or the indexer throws
        /// ArgumentOutOfRangeException. Extra legs here are left as they are, and Legs itself is
        /// not replaced, so no "Legs" notification is raised.
        /// </summary>
        public void UpdateLegs(Strategy strategy)
        {
            for (int i = 0; i < strategy.Legs.Count; i++)
                this.Legs[i].CopyFrom(strategy.Legs[i]);
        }

        public override bool Equals(object obj)
        {
            Strategy otherStrategy = obj as Strategy;
            // this.Name must be non-null or the Equals call throws. A different name or leg count
            // falls through to base.Equals.
            if (null != otherStrategy
                && this.Name.Equals(otherStrategy.Name)
                && otherStrategy.Legs.Count == this.Legs.Count)
            {
                // Legs are compared by position, so the same legs in a different order make the
                // strategies unequal.
                for (int i = 0; i < this.Legs.Count; i++)
                {
                    if (false == this.Legs[i].Equals(otherStrategy.Legs[i]))
                        return false;
                }
                return true;
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Requires a non-null Name. XOR ignores leg order, which is consistent with the
            // stricter ordered Equals, and two legs with the same hash cancel out (h ^ h = 0).
            int hashCode = this.Name.GetHashCode();
               
            foreach (var leg in this.Legs)
            {
                hashCode ^= leg.GetHashCode(); 
            }
            return hashCode;
        }
    }
}
