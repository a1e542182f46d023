/*
 * Lists the layouts a quick quote can take. The members get the values 0 to 3 in order, so
 * SingleLine is the default value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public enum QuickQuoteLayout
    {
        SingleLine,
        SLQuoteVolumeOnly,
        SLQuoteNoLinks,
        SLVolHV30IV30
    }
}
