using System;
using Tellevex.Kali.Common.Util;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class NewLayoutMenuItem : MenuItemData
    {
        /// <summary>
        /// call back when user click on the menu item.
        /// </summary>
        private Action _clickAction;

        /// <summary>
        /// constructor.
        /// </summary>
        public NewLayoutMenuItem(Action clickAction)
        {
            _clickAction = clickAction;
        }

        /// <summary>
        /// On Click, call back for invoke new layout action.
        /// </summary>
        public override void OnClick()
        {
            // With a null callback the click does nothing.
            if (_clickAction != null)
            {
                // The callback is posted through UISync instead of being run inline, so it runs
                // after the click handler returns.
                UISync.Post(
                    () =>
                        {
                            _clickAction();
                        });
            }
        }
    }
}
