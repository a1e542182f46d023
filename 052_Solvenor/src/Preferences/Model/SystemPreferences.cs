/*
 * Holds application-wide settings under the data contract name System, such as Color, Layout,
 * Price, Scale, Ticker, the two panel-expanded flags and LayoutSaveSetting. Every property setter
 * stores a new value and raises the inherited IsDirty flag only when it differs from the stored
 * one. The constructor names the object SYSTEM and fills in defaults through those same setters.
 * LayoutSaveSetting supplies its own default in its getter instead.
 */
using System.Runtime.Serialization;
using Solvenor.Infrastructure.Preferences;

namespace Preferences.Model
{
    [DataContract(Name="System")]
    public class SystemPreferences : Preferences, ISystemPreferences
    {
        #region Member Variables

        private string _Color;
        private string _Layout;
        private int _InactiveInterval;
        private string _Price;
        private decimal _Scale;
        private bool _Ticker;
        private double _UserAgreement;
        private double _WelcomeWindow;
        private bool _IsLeftPanelExpanded;
        private bool _IsRightPanelExpanded;
        private string _LayoutSaveSetting;

        #endregion

        #region Constructors

        public SystemPreferences()
            : base()
        {
            // Same text as PreferenceNames.SYSTEM.
            Name = "SYSTEM";
            // These assignments run through the setters while the fields still hold their type
            // defaults, so Scale going from 0 to 1M or Color going from null to Dark passes the
            // change check and sets IsDirty.
            Scale = 1M;
            Color = "Dark";
            Layout = "HorizontalRight";
            Price = "Green";
            // 0 equals the field's default, so this setter changes nothing; UserAgreement and
            // WelcomeWindow below behave the same way.
            InactiveInterval = 0;
            Ticker = true;
            UserAgreement = 0;
            WelcomeWindow = 0;
            IsDirty = false;
            IsLeftPanelExpanded = true;
            IsRightPanelExpanded = true;
        }

        #endregion

        #region Properties

        [DataMember]
        public bool IsLeftPanelExpanded
        {
            get { return _IsLeftPanelExpanded; }
            set
            {
                if (value != _IsLeftPanelExpanded)
                {
                    _IsLeftPanelExpanded = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public bool IsRightPanelExpanded
        {
            get { return _IsRightPanelExpanded; }
            set
            {
                if(value != _IsRightPanelExpanded)
                {
                    _IsRightPanelExpanded = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public string Color
        {
            get { return _Color; }
            set
            {
                // != on strings is an ordinal, case-sensitive comparison, so dark after Dark
                // counts as a change.
                if (value != _Color)
                {
                    _Color = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public string Layout
        {
            get { return _Layout; }
            set
            {
                if(value != _Layout)
                {
                    _Layout = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public int InactiveInterval
        {
            get { return _InactiveInterval; }
            set
            {
                // No range check is made: 0, negative values and any other int are all stored.
                if(value != _InactiveInterval)
                {
                    _InactiveInterval=value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public string Price
        {
            get { return _Price; }
            set
            {
                if (value != _Price)
                {
                    _Price = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public decimal Scale
        {
            get { return _Scale; }
            set
            {
                // Decimal equality ignores trailing zeros, so setting 1.00M when Scale holds 1M is
                // not a change.
                if (value != _Scale)
                {
                    _Scale = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public bool Ticker
        {
            get { return _Ticker; }
            set
            {
                if(value != _Ticker)
                {
                    _Ticker = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public double UserAgreement
        {
            get { return _UserAgreement; }
            set
            {
                // NaN never equals itself, so assigning NaN always passes this check and marks the
                // object dirty, even when NaN is already stored.
                if(value != _UserAgreement)
                {
                    _UserAgreement = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public double WelcomeWindow
        {
            get { return _WelcomeWindow; }
            set
            {
                if(value != _WelcomeWindow)
                {
                    _WelcomeWindow = value;
                    IsDirty = true;
                }
            }
        }

        [DataMember]
        public string LayoutSaveSetting
        {
            get 
            {
                // Null and empty both fall back to LayoutDoNotSave, so callers never see an empty
                // value here.
                if (!string.IsNullOrEmpty(_LayoutSaveSetting))
                    return _LayoutSaveSetting;

                return "LayoutDoNotSave";
            }
            set
            {
                // Compares against the raw field, not the getter's fallback. On a fresh object,
                // setting LayoutDoNotSave changes null to that text and marks the object dirty,
                // although the getter already returned that value.
                if (value != _LayoutSaveSetting)
                {
                    _LayoutSaveSetting = value;
                    IsDirty = true;
                }
            }
        }

        #endregion
    }
}
