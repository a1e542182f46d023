/*
 * Holds hard-to-borrow short-sale figures for a security and raises PropertyChanged through cached
 * event args. The interest fields keep the signed value they are given. A negative
 * EstAnnualInterestRate or PreviewConfirmInterest marks the security as hard to borrow through
 * IsHTB or IsHTBInPreviewConfirm, while the rate getters return only the magnitude. Setting either
 * of those two rates also raises a change for its matching flag, because the flag is derived from
 * the same field.
 */
using System.ComponentModel;
using Tellevex.Kali.Common.PAL;
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class HardToBorrow : ObservableObject
    {
        // member data
        private long _shortableShareQuantity;
        /// <summary>
        /// The rate is stored with the sign as set; IsHTB reads this sign, and the getter drops it.
        /// </summary>
        private double _estAnnualInterestRate;
        private double _estDailyFinancingCost;
        private double _previewConfirmAvailability;
        private double _previewConfirmInterest;
        private double _annualInterestRate;
        private double _dailyFinancingCost;

        // object construction
        public HardToBorrow()
        {           
        }

        /// <summary>
        /// member variables
        /// </summary>
        private static readonly PropertyChangedEventArgs ShortableShareQuantityPropertyChangedEventArg =
            new PropertyChangedEventArgs("ShortableShareQuantity");
        /// <summary>
        /// These args are created once and shared by every instance, so raising a change allocates
        /// nothing new per call.
        /// </summary>
        private static readonly PropertyChangedEventArgs EstAnnualInterestRatePropertyChangedEventArg =
            new PropertyChangedEventArgs("EstAnnualInterestRate");
        private static readonly PropertyChangedEventArgs EstDailyFinancingCostPropertyChangedEventArg =
            new PropertyChangedEventArgs("EstDailyFinancingCost");
        private static readonly PropertyChangedEventArgs IsHTBPropertyChangedEventArg =
            new PropertyChangedEventArgs("IsHTB");
        private static readonly PropertyChangedEventArgs PreviewConfirmAvailabilityPropertyChangedEventArg =
            new PropertyChangedEventArgs("PreviewConfirmAvailability");
        private static readonly PropertyChangedEventArgs PreviewConfirmInterestPropertyChangedEventArg =
            new PropertyChangedEventArgs("PreviewConfirmInterest");
        private static readonly PropertyChangedEventArgs AnnualInterestRatePropertyChangedEventArg =
            new PropertyChangedEventArgs("AnnualInterestRate");
        private static readonly PropertyChangedEventArgs DailyFinancingCostPropertyChangedEventArg =
            new PropertyChangedEventArgs("DailyFinancingCost");
        private static readonly PropertyChangedEventArgs IsHTBInPreviewConfirmPropertyChangedEventArg =
            new PropertyChangedEventArgs("IsHTBInPreviewConfirm");

        /// <summary>
        /// Quantity of shortable shares for the security.
        /// </summary>
        public long ShortableShareQuantity
        {
            get
            {
                return _shortableShareQuantity;
            }
            set
            {
                if (_shortableShareQuantity != value)
                {
                    _shortableShareQuantity = value;
                    RaisePropertyChanged(ShortableShareQuantityPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Annualized interest rate that is estimated at preview time.
        /// </summary>
        public double EstAnnualInterestRate
        {
            get
            {
                // For example, setting -3.5 stores -3.5; this getter returns 3.5 and IsHTB becomes
                // true.
                return Math.Abs(_estAnnualInterestRate);
            }
            set
            {
                // The check compares the raw signed value. Changing -3.5 to 3.5 therefore raises
                // both events even though this getter returns 3.5 either way, and IsHTB turns
                // false. Assigning NaN raises every time, since NaN never equals itself.
                if (_estAnnualInterestRate != value)
                {
                    _estAnnualInterestRate = value;
                    RaisePropertyChanged(EstAnnualInterestRatePropertyChangedEventArg);
                    // IsHTB has no setter and is derived from the same field, so its change is
                    // raised here; without it, bound views would keep a stale flag.
                    RaisePropertyChanged(IsHTBPropertyChangedEventArg);
                }
            }
        }

        /// <summary>
        /// Est. Daily Financing Cost - short sale transactions only
        /// </summary>
        public double EstDailyFinancingCost
        {
            get
            {
                return _estDailyFinancingCost;
            }
            set
            {
                if (_estDailyFinancingCost != value)
                {
                    _estDailyFinancingCost = value;
                    RaisePropertyChanged(EstDailyFinancingCostPropertyChangedEventArg);
                }
            }
        }

        public bool IsHTB
        {
            get
            {
                // Zero and positive rates both count as not hard to borrow.
                return (_estAnnualInterestRate < 0);
            }
        }

        /// <summary>
        /// Shortable share quantity.
        /// </summary>
        public double PreviewConfirmAvailability
        {
            get
            {
                return _previewConfirmAvailability;
            }
            set
            {
                if (_previewConfirmAvailability != value)
                {
                    _previewConfirmAvailability = value;
                    RaisePropertyChanged(PreviewConfirmAvailabilityPropertyChangedEventArg);
                }
            }
        }
              
        /// <summary>
        /// Est. Annualized Interest - short sale transactions only
        /// </summary>
        public double PreviewConfirmInterest
        {
            get
            {
                // The same sign rule applies as for EstAnnualInterestRate: the getter returns the
                // magnitude, and IsHTBInPreviewConfirm reads the stored sign.
                return Math.Abs(_previewConfirmInterest);
            }
            set
            {
                if (_previewConfirmInterest != value)
                {
                    _previewConfirmInterest = value;
                    RaisePropertyChanged(PreviewConfirmInterestPropertyChangedEventArg);
                    // This is raised alongside the interest change because IsHTBInPreviewConfirm
                    // is computed from this field and has no setter of its own.
                    RaisePropertyChanged(IsHTBInPreviewConfirmPropertyChangedEventArg);
                }
            }
        }

        public bool IsHTBInPreviewConfirm
        {
            get
            {
                return (_previewConfirmInterest < 0);
            }
        }

        /// <summary>
        /// Annualized Interest rate that is estimated at Order Placement
        /// </summary>
        public double AnnualInterestRate
        {
            get
            {
                // The sign is dropped here and no flag reads it, so a negative value is visible
                // only as its magnitude.
                return Math.Abs(_annualInterestRate);
            }
            set
            {
                if (_annualInterestRate != value)
                {
                    _annualInterestRate = value;
                    RaisePropertyChanged(AnnualInterestRatePropertyChangedEventArg);
                    // since is HTB is not annualized rate  based property, so no need to raise ISHTB property changed
                }
            }
        }

        /// <summary>
        /// Daily Financing Cost - short sale transactions only
        /// </summary>
        public double DailyFinancingCost
        {
            get
            {
                return _dailyFinancingCost;
            }
            set
            {
                // Daily costs are returned as stored, sign included, unlike the interest rates.
                if (_dailyFinancingCost != value)
                {
                    _dailyFinancingCost = value;
                    RaisePropertyChanged(DailyFinancingCostPropertyChangedEventArg);
                }
            }
        }
    }
}
