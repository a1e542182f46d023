/*
 * An exception that records which chart preference type caused it; each constructor chains down to
 * the three-argument one, which alone sets PreferenceType.
 */
using System;
using Tellevex.AdvancedChart.Common.Enums;

namespace Tellevex.AdvancedChart.Exceptions
{
    public class ChartPreferencesException : Exception
    {
        /// <summary>
        /// Passes an empty string, not null, so Message is empty rather than the base class's
        /// default text.
        /// </summary>
        public ChartPreferencesException(ChartPreferenceType preferenceType)
            : this(preferenceType, string.Empty)
        { }

        public ChartPreferencesException(ChartPreferenceType preferenceType, string message)
            : this(preferenceType, message, null)
        { }

        public ChartPreferencesException(ChartPreferenceType preferenceType, string message, Exception innerException)
            : base(message, innerException)
        {
            this.PreferenceType = preferenceType;
        }

        public ChartPreferenceType PreferenceType { get; private set; }
    }
}
