/*
 * Event arguments giving a handler a pane index, scale mode and Bars, plus an Action<Bars>
 * callback through which it can return bars; all members stay settable.
 */
using System;
using Tellevex.WealthLab;
using Tellevex.WealthLab.Chart.Enums;

namespace Tellevex.AdvancedChart.Events
{
    public class PanePlotEventArgs : EventArgs
    {
        public PanePlotEventArgs(int index, ScaleModeType scaleMode, Bars bars, 
            Action<Bars> callback)
        {
            Index = index;
            ScaleMode = scaleMode;
            Bars = bars;
            Callback = callback;
        }

        public int Index { get; set; }
        public ScaleModeType ScaleMode { get; set; }
        public Bars Bars { get; set; }
        public Action<Bars> Callback { get; set; }
    }
}
