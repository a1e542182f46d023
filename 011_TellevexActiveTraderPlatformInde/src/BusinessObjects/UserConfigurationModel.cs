using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// This is the business object that encapsulates the GetUserConfiguration message/record/fields returned from the server
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class UserConfigurationModel : ObservableObject
    {
        /// <summary>
        /// The event args are cached once per property and reused on every change to avoid
        /// allocations; they must stay in step with the property names.
        /// </summary>
        private static PropertyChangedEventArgs IsBalancesNewTagsAvailableChangedEventArgs = new PropertyChangedEventArgs("IsBalancesNewTagsAvailable");
        private static PropertyChangedEventArgs IsSPBSMAlertAvailableChangedEventArgs = new PropertyChangedEventArgs("IsSPBSMAlertAvailable");
        private static PropertyChangedEventArgs IsFilteredOptionsDataAvailableChangedEventArgs = new PropertyChangedEventArgs("IsFilteredOptionsDataAvailable");
        /// <summary>
        /// The name matches the property spelling IsEIIAvailible, so bindings on that name receive
        /// the notification.
        /// </summary>
        private static PropertyChangedEventArgs IsEIIAvailableChangedEventArgs = new PropertyChangedEventArgs("IsEIIAvailible");
        
        private OTPEntitlementType _otpEntitlementType;
        private String _otpURL;
        private WLPEntitlementType _wlpEntitlementType;
        private String _wlpInfoURL;
        private String _manageAlertURL;
        private String _newsCookies;

        private bool _isDTEnabled;
        private bool _isDTOptedIn;
        private bool _isTimeSalesEntitled;
        private bool _isActiveTrader;
        private bool _isMultiCurrencyEntitled;
        private bool _isRealTimeQuotesEntitled;
        private int _atpTier;
        private bool _isEIIAvailible;

        /// <summary>
        /// True only if OTP is enabled(not None)
        /// </summary>
        public Boolean IsOTPEntitled
        {
            get
            {
                // A derived flag with no backing field; the OTPEntitlement setter raises its
                // change notification.
                return (OTPEntitlementType.None != OTPEntitlement);
            }
        }

        /// <summary>
        /// Gets or sets the OTP URL.
        /// </summary>
        /// <value>
        /// The OTP URL.
        /// </value>
        public String OTPUrl
        {
            get { return _otpURL; }
            set
            {
                if (_otpURL != value)
                {
                    _otpURL = value;
                    RaisePropertyChanged("OTPUrl");
                }
            }
        }

        /// <summary>
        /// Gets or sets the OTP entitlement.
        /// </summary>
        /// <value>
        /// The OTP entitlement.
        /// </value>
        public OTPEntitlementType OTPEntitlement
        {
            get { return _otpEntitlementType; }
            set
            {
                if (_otpEntitlementType != value)
                {
                    _otpEntitlementType = value;
                    RaisePropertyChanged("OTPEntitlement");
                    // IsOTPEntitled is computed, so it only refreshes for bindings because it is
                    // raised here.
                    RaisePropertyChanged("IsOTPEntitled");
                }
            }
        }

        /// <summary>
        ///  Gets a value indicating whether this instance is WLP entitled.
        /// </summary>
        /// <value>
        ///  <c>true</c> if this instance is WPL entitled; otherwise, <c>false</c>.
        /// </value>
        public bool IsWLPEntitled
        {
            get
            {
                return (WLPEntitlementType.None != WLPEntitlement);
            }
        }

        /// <summary>
        /// Gets or sets the WLP entitlement.
        /// </summary>
        /// <value>
        /// The WLP entitlement.
        /// </value>
        public WLPEntitlementType WLPEntitlement
        {
            get { return _wlpEntitlementType; }
            set
            {
                if (_wlpEntitlementType != value)
                {
                    _wlpEntitlementType = value;
                    RaisePropertyChanged("WLPEntitlement");
                    // IsWLPEntitled is computed, so it only refreshes for bindings because it is
                    // raised here.
                    RaisePropertyChanged("IsWLPEntitled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the WLP info URL.
        /// </summary>
        /// <value>
        /// The WLP info URL.
        /// </value>
        public String WLPInfoUrl
        {
            get { return _wlpInfoURL; }
            set
            {
                if (_wlpInfoURL != value)
                {
                    _wlpInfoURL = value;
                    RaisePropertyChanged("WLPInfoUrl");
                }
            }
        }

        /// <summary>
        /// Gets or sets the news cookies.
        /// </summary>
        /// <value>
        /// The news cookies.
        /// </value>
        public String NewsCookies
        {
            get { return _newsCookies; }
            set
            {
                if (_newsCookies != value)
                {
                    _newsCookies = value;
                    RaisePropertyChanged("NewsCookies");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is DT enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is DT enabled; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsDTEnabled
        {
            get { return _isDTEnabled; }
            set
            {
                if (_isDTEnabled != value)
                {
                    _isDTEnabled = value;
                    RaisePropertyChanged("IsDTEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is DT opted in.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is DT opted in; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsDTOptedIn
        {
            get { return _isDTOptedIn; }
            set
            {
                if (_isDTOptedIn != value)
                {
                    _isDTOptedIn = value;
                    RaisePropertyChanged("IsDTOptedIn");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is time sales entitled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is time sales entitled; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsTimeSalesEntitled
        {
            get { return _isTimeSalesEntitled; }
            set
            {
                if (_isTimeSalesEntitled != value)
                {
                    _isTimeSalesEntitled = value;
                    RaisePropertyChanged("IsTimeSalesEntitled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ATP user.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is ATP user; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsActiveTrader
        {
            get { return _isActiveTrader; }
            set
            {
                if (_isActiveTrader != value)
                {
                    _isActiveTrader = value;
                    RaisePropertyChanged("IsActiveTrader");
                }
            }
        }

        /// <summary>
        /// Gets or sets the manage alert URL.
        /// </summary>
        /// <value>
        /// The manage alert URL.
        /// </value>
        public String ManageAlertUrl
        {
            get { return _manageAlertURL; }
            set
            {
                if (_manageAlertURL != value)
                {
                    _manageAlertURL = value;
                    RaisePropertyChanged("ManageAlertUrl");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is multi currency entitled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is multi currency entitled; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsMultiCurrencyEntitled
        {
            get { return _isMultiCurrencyEntitled; }
            set
            {
                if (_isMultiCurrencyEntitled != value)
                {
                    _isMultiCurrencyEntitled = value;
                    RaisePropertyChanged("IsMultiCurrencyEntitled");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ATP tier.
        /// </summary>
        /// <value>
        /// The ATP tier.
        /// </value>
        public int AtpTier
        {
            get { return _atpTier; }
            set
            {
                // Unlike the other setters, this raises a notification even when the value is
                // unchanged.
                _atpTier = value;
                RaisePropertyChanged("AtpTier");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is real time quotes entitled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is real time quotes entitled; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsRealTimeQuotesEntitled
        {
            get { return _isRealTimeQuotesEntitled; }
            set
            {
                if (_isRealTimeQuotesEntitled != value)
                {
                    _isRealTimeQuotesEntitled = value;
                    RaisePropertyChanged("IsRealTimeQuotesEntitled");
                }
            }
        }

        #region Entitlement to service: required. 

        /// <summary>
        /// These service flags default to true, so the features stay on until the server reports
        /// otherwise. Other flags default to false.
        /// </summary>
        private bool _isBalancesNewTagsAvailable = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is new balances tags enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the new balances tags are available; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsBalancesNewTagsAvailable
        {
            get
            {
                return _isBalancesNewTagsAvailable;
            }
            set
            {
                if (_isBalancesNewTagsAvailable != value)
                {
                    _isBalancesNewTagsAvailable = value;
                    // The cached instance is raised instead of a new args object built from a
                    // string.
                    RaisePropertyChanged(IsBalancesNewTagsAvailableChangedEventArgs);
                }
            }
        }

        private bool _isSPBSMAlertAvailable = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is SPBSM alert enabled.
        /// </summary>
        /// <remarks>
        /// SPBSM - Service Package Behavior Service Model
        /// </remarks>
        /// <value>
        ///   <c>true</c> if the SPBSM alert is available; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsSPBSMAlertAvailable
        {
            get
            {
                return _isSPBSMAlertAvailable;
            }
            set
            {
                if (_isSPBSMAlertAvailable != value)
                {
                    _isSPBSMAlertAvailable = value;
                    RaisePropertyChanged(IsSPBSMAlertAvailableChangedEventArgs);
                }
            }
        }

        private bool _isFilteredOptionsDataAvailable = true;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is filtered option data enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is filtered option data entitled; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsFilteredOptionsDataAvailable
        {
            get
            {
                return _isFilteredOptionsDataAvailable;
            }
            set
            {
                if (_isFilteredOptionsDataAvailable != value)
                {
                    _isFilteredOptionsDataAvailable = value;
                    RaisePropertyChanged(IsFilteredOptionsDataAvailableChangedEventArgs);
                }
            }
        }
#endregion
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is EII available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is EII available; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsEIIAvailible
        {
            get { return _isEIIAvailible; }
            set
            {

                if (_isEIIAvailible != value)
                {
                    _isEIIAvailible = value;
                    // This flag defaults to false, unlike the service flags in the region above.
                    RaisePropertyChanged(IsEIIAvailableChangedEventArgs);
                }
            }
        }
    }
}
