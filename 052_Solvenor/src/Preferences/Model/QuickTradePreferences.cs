/*
 * Holds quick-trade settings as a data contract named QuickTrade: a default account, three skip
 * flags, and one TradeTicketPreferences object each for stock and option tickets. The string and
 * bool setters store a value and set the inherited IsDirty flag only when it differs from the
 * current one, so assigning the same value again leaves the flag alone. The constructor names the
 * object QUICKTRADE, creates both ticket objects and then clears IsDirty.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using Solvenor.Infrastructure.Preferences;

namespace Preferences.Model
{
    [DataContract(Name = "QuickTrade")]
    [KnownType(typeof(TradeTicketPreferences))]
    public class QuickTradePreferences : Preferences, IQuickTradePreferences
    {
        #region Member Variables

        private static readonly PropertyChangedEventArgs DefaultAccountEventArgs = new PropertyChangedEventArgs("DefaultAccount");
        private static readonly PropertyChangedEventArgs SkipOrderConfirmationEventArgs = new PropertyChangedEventArgs("SkipOrderConfirmation");
        private static readonly PropertyChangedEventArgs SkipSLOPreviewEventArgs = new PropertyChangedEventArgs("SkipSLOPreview");
        private static readonly PropertyChangedEventArgs SkipSLOConfirmationEventArgs = new PropertyChangedEventArgs("SkipSLOConfirmation");
        private static readonly PropertyChangedEventArgs StockTradeTicketPreferencesEventArgs = new PropertyChangedEventArgs("StockTradeTicketPreferences");
        private static readonly PropertyChangedEventArgs OptionTradeTicketPreferncesEventArgs = new PropertyChangedEventArgs("OptionTradeTicketPrefernces");

        /// <summary>
        /// Null until assigned; the constructor leaves it unset.
        /// </summary>
        private string _DefaultAccount;
        private bool _SkipOrderConfirmation;
        private bool _SkipSLOConfirmation;
        private bool _SkipSLOPreview;
        private TradeTicketPreferences _StockTradeTicketPreferences;
        private TradeTicketPreferences _OptionTradeTicketPreferences;

        #endregion

        #region Constructors

        public QuickTradePreferences()
            : base()
        {
            // Same text as PreferenceNames.QUICKTRADE.
            Name = "QUICKTRADE";
            // Each ticket type gets its own instance, so a change made through
            // StockTradeTicketPreferences is not seen through OptionTradeTicketPreferences.
            StockTradeTicketPreferences = new TradeTicketPreferences();
            OptionTradeTicketPreferences = new TradeTicketPreferences();
            // Set last, so the new object reports IsDirty as false whatever the assignments above
            // did to the flag.
            IsDirty = false;
        }

        #endregion

        #region Properties

        [DataMember]
        public string DefaultAccount
        {
            get { return _DefaultAccount; }
            set
            {
                // String != compares by value and case, so replacing "ABC" with "abc" marks the
                // object dirty while assigning an equal string does not; null and an empty string
                // count as different.
                if (value != _DefaultAccount)
                {
                    _DefaultAccount = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public bool SkipOrderConfirmation
        {
            get { return _SkipOrderConfirmation; }
            set
            {
                // For example, setting true on a fresh object flips the field from false and marks
                // it dirty; setting true again changes nothing.
                if (value != _SkipOrderConfirmation)
                {
                    _SkipOrderConfirmation = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public bool SkipSLOPreview
        {
            get { return _SkipSLOPreview; }
            set
            {
                if (value != _SkipSLOPreview)
                {
                    _SkipSLOPreview = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public bool SkipSLOConfirmation
        {
            get { return _SkipSLOConfirmation; }
            set
            {
                if (value != _SkipSLOConfirmation)
                {
                    _SkipSLOConfirmation = value;
                    IsDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the stock trade ticket preferences
        /// </summary>
        [DataMember]
        public TradeTicketPreferences StockTradeTicketPreferences
        {
            get { return _StockTradeTicketPreferences; }
            set
            {
                // TradeTicketPreferences does not overload ==, so this compares references: a
                // different instance is stored even when every field matches.
                if (value != _StockTradeTicketPreferences)
                {
                    _StockTradeTicketPreferences = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the option trade ticket preferences
        /// </summary>
        [DataMember]
        public TradeTicketPreferences OptionTradeTicketPreferences
        {
            get { return _OptionTradeTicketPreferences; }
            set
            {
                if (value != _OptionTradeTicketPreferences)
                {
                    _OptionTradeTicketPreferences = value;
                }
            }
        }

        /// <summary>
        /// Marks the preferences dirty for any change notification, whatever property name the
        /// event carries.
        /// </summary>
        private void _OptionTradeTicketPrefernces_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        #endregion
    }
}
