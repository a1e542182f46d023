using System;
using System.Windows.Forms;

namespace Tellevex.ActiveTrader.WPF.ATP.Modules.BrowserHost.ExtendedBrowser
{
    /// <summary>
    /// The WinForms WebBrowser that also tells when the page closes its window (window.close()),
    /// which IE reports as the destruction of its child window.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        private const int WM_PARENTNOTIFY = 0x210;
        private const int WM_DESTROY = 0x2;

        public event EventHandler Quit;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_PARENTNOTIFY && ((int)m.WParam & 0xFFFF) == WM_DESTROY && !DesignMode)
            {
                Quit?.Invoke(this, EventArgs.Empty);
            }
            base.WndProc(ref m);
        }
    }
}
