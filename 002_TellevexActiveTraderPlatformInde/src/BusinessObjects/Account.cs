/*
 * Holds one account's data as an observable object. Each notifying setter stores its field, then
 * raises change events for itself and for any computed property that reads it, so bound views also
 * refresh Name, NicknameSafe and IsTrustAccount. Equality and hashing go by Number alone, so
 * instances with the same number count as one account in sets and lookups.
 */
using Tellevex.Kali.Common.PAL;
using System;
using System.Globalization;
using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class Account : ObservableObject
    {
        private string _number;
        private string _nickname;
        private string _accType;
        private int _authorizationIndicator;
        private bool _isOptionSpreadEnabled;
        private string _OptionLevel;
        private bool _isMultiCurrencyEnabled = false;
        private bool _isCIT=false;
        private double _networth;
        private bool _isTradable;
        private bool _isMSLAIndicator;
        private bool _isFriagTrustPiIndicator;
        private AccountIndicators _indicators;
        private string _htbAgreeSigned;

        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                RaisePropertyChanged("Number");
                // Name is built from the number, so its listeners must hear of this change too.
                RaisePropertyChanged("Name");
            }
        }

        public string Nickname
        {
            get { return _nickname; }
            set
            {
                _nickname = value;
                RaisePropertyChanged("Nickname");
                // Name and NicknameSafe both read _nickname and store nothing of their own, so
                // both are raised alongside Nickname.
                RaisePropertyChanged("Name");
                RaisePropertyChanged("NicknameSafe");
            }
        }

        public string NicknameSafe
        {
            // Maps a null nickname to an empty string, which gives the Name sort a non-null key.
            get { return !string.IsNullOrEmpty(_nickname) ? _nickname : string.Empty; }
        }

        public string Name
        {
            // Invariant culture keeps the text the same on every locale. For example, nickname
            // "Savings" with number "12345" gives "Savings (12345)", while a null nickname formats
            // as empty and gives " (12345)".
            get { return String.Format(CultureInfo.InvariantCulture, "{0} ({1})", _nickname, _number); }
        }

        public string AccountType
        {
            get{return _accType;}
            set { _accType = value; RaisePropertyChanged("AccountType"); }
        }

		public int AccountTypeId
        {
            get
            {
                int accountType;
                // TryParse leaves 0 when the text is null or not an integer, so "5" yields 5 while
                // "abc" or null yields 0.
                int.TryParse(AccountType, out accountType);
                return accountType;
            }
        }

        public int AuthorizationIndicator
        {
            get { return _authorizationIndicator; }
            set { _authorizationIndicator = value; RaisePropertyChanged("AuthorizationIndicator"); }
        }

        public bool OptionsSpreadEnabled
        {
            get { return _isOptionSpreadEnabled; }
            set { _isOptionSpreadEnabled = value; RaisePropertyChanged("OptionsSpreadEnabled"); }
        }

        public string OptionLevel
        {
            get { return _OptionLevel; }
            // Unlike the notifying properties, this setter only stores the value and raises no
            // change event.
            set { _OptionLevel = value;  }
        }

        public bool IsMultiCurrencyEnabled
        {
            get
            {
                return _isMultiCurrencyEnabled;
            }
            set 
            { 
                _isMultiCurrencyEnabled = value;
                RaisePropertyChanged("IsMultiCurrencyEnabled");
            }
        }

        public bool IsCIT
        {
            get
            {
                return _isCIT;
            }
            set
            {
                _isCIT = value;
                RaisePropertyChanged("IsCIT");
            }
        }

        public double NetWorth
        {
            get
            {
                return _networth;
            }
            set
            {
                _networth = value;
                RaisePropertyChanged("NetWorth");
            }
        }

        public bool IsTradable 
        {
            get
            {
                return _isTradable;
            }
            set
            {
                _isTradable = value;
                RaisePropertyChanged("IsTradable");
            }
        }

        public bool IsMSLAIndicator
        {
            get { return _isMSLAIndicator; }
            set
            {
                _isMSLAIndicator = value;
                RaisePropertyChanged("IsMSLAIndicator");
            }
        }

        public bool IsFriagTrustPiIndicator
        {
            get { return _isFriagTrustPiIndicator; }
            set
            {
                _isFriagTrustPiIndicator = value;
                RaisePropertyChanged("IsFriagTrustPiIndicator");
                // IsTrustAccount reads this flag, so its listeners are told as well; the
                // Indicators setter does the same.
                RaisePropertyChanged("IsTrustAccount");
            }
        }

        public string CostBasis
        {
            get;
            set;
        }

        public bool IsTrustAccount
        {
            // True only when indicators are attached, they mark a trust account, and this
            // account's own flag is set. A missing Indicators reads as false.
            get { return Indicators != null && Indicators.IsFriagTrustAccount && IsFriagTrustPiIndicator; }
        }

        public AccountIndicators Indicators
        {
            get { return _indicators; }
            set
            {
                _indicators = value;
                RaisePropertyChanged("Indicators");
                RaisePropertyChanged("IsTrustAccount");
            }
        }

        public string HTBAgreeSigned
        {
            get { return _htbAgreeSigned; }
            set 
            { 
                _htbAgreeSigned = value;
                // Passes one static args instance, created once for the type, instead of building
                // new args on each change.
                RaisePropertyChanged(HTBAgreeSignedChangedEventArgs);
            }
        }

        public bool IsLimitedMarginAccount { get; set; }

        public override bool Equals(object obj)
        {
            var asAccount = obj as Account;

            // Another Account matches on Number alone, whatever its other fields hold; any other
            // object falls back to the base comparison.
            if (asAccount != null)
                return Number == asAccount.Number;

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Matches Equals by hashing only Number, which must be non-null because GetHashCode is
            // called on it directly.
            return Number.GetHashCode();
        }

        static PropertyChangedEventArgs HTBAgreeSignedChangedEventArgs = new PropertyChangedEventArgs("HTBAgreeSigned");
    }

}
