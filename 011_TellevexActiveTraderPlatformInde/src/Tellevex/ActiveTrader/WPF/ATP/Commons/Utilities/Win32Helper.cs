namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Brings a window of another process to the front: a minimized window is restored first.
    /// </summary>
    public static class Win32Helper
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void ForceForegroundWindow(IntPtr hWnd)
        {
            if (IsIconic(hWnd))
            {
                ShowWindowAsync(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);
        }
    }
}
