/*
 * Subclasses Expander without adding or overriding any member.
 */
using System.Windows.Controls;
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATExpander: Expander { }
}
