/*
 * Bundles chart preferences with their preference type and, when loading them produced exceptions,
 * an AggregateException that wraps those exceptions. All three values are fixed at construction
 * because the setters are private.
 */
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.AdvancedChart.Models
{
    public class ChartPreferencesResponse
    {
        /// <summary>
        /// Delegates with a null exception list, so Error stays null for responses built this way.
        /// </summary>
        public ChartPreferencesResponse(ChartPreferenceType preferenceType, ChartPreferences preferences)
            : this(preferenceType, preferences, null)
        {
        }

        public ChartPreferencesResponse(ChartPreferenceType preferenceType, ChartPreferences preferences, IEnumerable<Exception> exceptions)
        {
            Preferences = preferences;
            PreferenceType = preferenceType;

            // Error is set only for a non-null sequence holding at least one exception; a null or
            // empty sequence leaves Error null, so a null Error marks a response without failures.
            if (exceptions != null && exceptions.Count() > 0)
            {
                Error = new AggregateException(exceptions);
            }
        }

        public ChartPreferenceType PreferenceType { get; private set; }
        public ChartPreferences Preferences { get; private set; }
        
        public AggregateException Error { get; private set; }
    }
}
