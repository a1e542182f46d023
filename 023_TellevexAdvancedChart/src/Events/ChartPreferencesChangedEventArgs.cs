/*
 * Event arguments that name which chart preference changed, through a ChartPreferenceType set at
 * construction and exposed read-only.
 */
using System;
using Tellevex.AdvancedChart.Common.Enums;

namespace Tellevex.AdvancedChart.Events
{
    public class ChartPreferencesChangedEventArgs : EventArgs
    {
        private readonly ChartPreferenceType _whatChanged;

        public ChartPreferencesChangedEventArgs(ChartPreferenceType whatChanged)
        {
            _whatChanged = whatChanged;
        }

        public ChartPreferenceType WhatChanged
        {
            get { return _whatChanged; }
        }
    }
}
