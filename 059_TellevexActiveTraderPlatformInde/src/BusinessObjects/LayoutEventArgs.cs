/*
 * Carries a LayoutProperties value as the payload of a routed event; it is set once by the
 * constructor and can't be changed afterwards.
 */
using System.Windows;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class LayoutEventArgs : RoutedEventArgs
    {
        public LayoutProperties Layout { get; private set; }

        public LayoutEventArgs(LayoutProperties layout)
        {
            Layout = layout;
        }
    }
}
