/*
 * Holds the default option chain view: a strategy, a strike filter, an expiration filter, and
 * column and sort layout in OptionChainPreferencesData. The constructor fills in the defaults and
 * then clears IsDirty. None of the setters touch IsDirty, so code that changes a value must call
 * SetIsDirty for the change to count as unsaved. The class is a data contract named "OptionChain",
 * and every public property is a data member.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Solvenor.Commons.Enums;
using Solvenor.Infrastructure.Enums;
using Solvenor.Infrastructure.Preferences;
using Preferences.Model;

namespace Preferences.Model
{
    [DataContract(Name = "OptionChain")]
    public class OptionChainPreferences : Preferences, IOptionChainPreferences
    {
        /// <summary>
        /// Default constructor for option chain preferences
        /// </summary>
        public OptionChainPreferences()
        {
            this.Name = "OPTIONCHAIN";
            // Same value the base constructor already sets.
            this.Version = 1.0;
            // Gives a fresh data object whose Columns and SortedBy lists start empty.
            LoadDefaultPreferenceData();
            // Defaults are written to the fields directly rather than through the setters.
            defaultStrategy = OptionStrategy.CallsAndPuts;
            defaultStrikeFilter = StrikeFilter.Ten;
            defaultExpirationFilter = ExpirationDateFilter.Next3Months;
            this.IsDirty = false;
        }

        private void LoadDefaultPreferenceData()
        {
            this.prefData = new Solvenor.Infrastructure.Preferences.OptionChainPreferencesData();
        }

        private Solvenor.Infrastructure.Preferences.OptionChainPreferencesData prefData;
        [DataMember]
        public Solvenor.Infrastructure.Preferences.OptionChainPreferencesData PreferenceData
        {
            get
            {
                return prefData;
            }
            set
            {
                // Stores the reference as given, null included, and does not mark the preferences
                // dirty.
                this.prefData = value;
            }
        }

        private OptionStrategy defaultStrategy;
        /// <summary>
        /// Returns the default option strategy for option chain view
        /// </summary>
        [DataMember]
        public OptionStrategy DefaultStrategy
        {
            get
            {
                return defaultStrategy;
            }
            set
            {
                // Plain store with no change check and no dirty flag; the same holds for the two
                // filter setters below.
                defaultStrategy = value;
            }
        }

        private StrikeFilter defaultStrikeFilter;
        /// <summary>
        /// Returns the default strike filter for option chain view
        /// </summary>
        [DataMember]
        public StrikeFilter DefaultStrikeFilter
        {
            get
            {
                return defaultStrikeFilter;
            }
            set
            {
                defaultStrikeFilter = value;
            }
        }

        private ExpirationDateFilter defaultExpirationFilter;
        /// <summary>
        /// Returns the default expiration date for option chain view
        /// </summary>
        [DataMember]
        public ExpirationDateFilter DefaultExpirationFilter
        {
            get
            {
                return defaultExpirationFilter;
            }
            set
            {
                defaultExpirationFilter = value;
            }
        }
        /// <summary>
        /// The only member of this class that sets IsDirty, because none of the property setters
        /// do.
        /// </summary>
        public void SetIsDirty()
        {
            this.IsDirty = true;
        }

        private static PropertyChangedEventArgs PreferenceDataChangedEventArgs = new PropertyChangedEventArgs("PreferenceData");
        private static PropertyChangedEventArgs DefaultStrategyChangedEventArgs = new PropertyChangedEventArgs("DefaultStrategy");
        private static PropertyChangedEventArgs DefaultStrikeFilterChangedEventArgs = new PropertyChangedEventArgs("DefaultStrikeFilter");
        private static PropertyChangedEventArgs DefaultExpirationFilterChangedEventArgs = new PropertyChangedEventArgs("DefaultExpirationFilter");
    }
}
