/*
 * Carries the start and end of a selected range, which cannot be changed after construction;
 * ScrollerViewport raises it with double positions.
 */
using System;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public class RangeChangedEventArgs<T> : EventArgs where T : IComparable
    {
        public RangeChangedEventArgs(T start, T end)
        {
            SelectedStart = start;
            SelectedEnd = end;
        }

        public T SelectedStart
        {
            get;
            private set;
        }

        public T SelectedEnd
        {
            get;
            private set;
        }
    }
}
