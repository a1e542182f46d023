/*
 * A submenu entry, also used as a separator with a null handler. A click posts its handler through
 * UISync with event arguments for the layout given at construction. With no handler, clicks do
 * nothing.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class LayoutSubmenuItem : MenuItemData
    {
        public LayoutSubmenuItem(LayoutProperties layout, EventHandler<LayoutEventArgs> clickEvent)
        {
            _layout = layout;
            _clickEvent = clickEvent;
        }

        public override void OnClick()
        {
            if (_clickEvent != null)
            {
                UISync.Post(() => _clickEvent(this, new LayoutEventArgs(_layout)));
            }
        }

        #region Data members

        private LayoutProperties _layout;
        private EventHandler<LayoutEventArgs> _clickEvent;

        #endregion

    }
}
