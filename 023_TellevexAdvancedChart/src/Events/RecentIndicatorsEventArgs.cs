/*
 * Event arguments wrapping a list of indicator names; the getter returns the very list passed in,
 * so edits to it show through.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.AdvancedChart.Events
{
    public class RecentIndicatorsEventArgs : EventArgs
    {
        private readonly List<string> _indicators;

        public RecentIndicatorsEventArgs(List<string> indicators)
        {
            _indicators = indicators;
        }

        public List<string> Indicators
        {
            get { return _indicators; }
        }
    }
}
