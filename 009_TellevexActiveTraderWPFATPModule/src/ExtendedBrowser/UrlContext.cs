/*
 * Bit flags for a URL's context: None is zero and each other member is a distinct bit, so values
 * combine with bitwise OR.
 */
using System;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ExtendedBrowser
{
    [Flags]
    public enum UrlContext
    {
        None = 0,
        Unloading = 0x1,
        UserInited = 0x2,
        UserFirstInited = 0x4,
        OverrideKey = 0x8,
        ShowHelp = 0x10,
        HtmlDialog = 0x20,
        FromProxy = 0x40
    }
}
