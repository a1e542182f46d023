/*
 * Event data that hands subscribers the same preferences dictionary instance given to the
 * constructor, with no copy made.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.AdvancedChart.DataProviders.Events
{
    public class EdbPreferencesEventArgs : EventArgs
    {
        readonly Dictionary<string, string> _prefs;
        public EdbPreferencesEventArgs(Dictionary<string, string> prefs)
        {
            _prefs = prefs;
        }

        public Dictionary<string, string> Preferences
        {
            get
            {
                return _prefs;
            }
        }
    }
}
