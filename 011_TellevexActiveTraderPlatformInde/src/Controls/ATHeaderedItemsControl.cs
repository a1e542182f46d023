/*
 * A HeaderedItemsControl subclass that adds no members or behavior of its own.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATHeaderedItemsControl : HeaderedItemsControl
    {
        #region Constructors

        public ATHeaderedItemsControl()
        {
            
        }

        #endregion //Constructors
    }
}
