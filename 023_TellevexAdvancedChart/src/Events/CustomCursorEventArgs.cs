/*
 * Event arguments carrying a cursor name, which stays settable after construction.
 */
using System;

namespace Tellevex.AdvancedChart.Events
{
    public class CustomCursorEventArgs : EventArgs
    {
        public CustomCursorEventArgs(string name)
        {
            CursorName = name;
        }

        public string CursorName { get; set; }
    }
}
