/*
 * Holds an account's agreement, visibility, trust and retirement flags as an observable object;
 * each setter stores its field and raises a change event under its own property name. The account
 * filters read IsHidden, IsOptionAgree and IsMarginAgree, and Account.IsTrustAccount reads
 * IsFriagTrustAccount.
 */
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class AccountIndicators : ObservableObject
    {
        private bool _isMarginAgree;
        private bool _isOptionAgree;
        private bool _isHidden;
        private bool _isFriagTrustAccount;
		private bool _isRetirementAccount;

		public bool IsMarginAgree
        {
            get { return _isMarginAgree; }
            set
            {
                _isMarginAgree = value;
                RaisePropertyChanged("IsMarginAgree");
            }
        }

        public bool IsOptionAgree
        {
            get { return _isOptionAgree; }
            set
            {
                _isOptionAgree = value;
                RaisePropertyChanged("IsOptionAgree");
            }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                RaisePropertyChanged("IsHidden");
            }
        }

        public bool IsFriagTrustAccount
        {
            get { return _isFriagTrustAccount; }
            set
            {
                _isFriagTrustAccount = value;
                // Account raises IsTrustAccount only when its own flag or its whole Indicators
                // object changes, not on this event.
                RaisePropertyChanged("IsFriagTrustAccount");
            }
        }

		public bool IsRetirementAccount
		{
			get { return _isRetirementAccount; }
			set
			{
				_isRetirementAccount = value;
				RaisePropertyChanged("IsRetirementAccount");
			}
		}
    }
}
