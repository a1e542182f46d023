/*
 * Declares the user32 entry points and the native structures they exchange, so window code can
 * send messages, find the monitor a window is on and read that monitor's full and work rectangles.
 * The message and command constants are passed to or compared against Win32 calls and hook
 * parameters; the structures are read from or written to pointers the system hands over, so their
 * layout must match the native one.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Win32 calls and structures the chromeless and floating windows use for system sizing and
    /// for fitting a maximized window to the monitor's work area.
    /// </summary>
    public static class NativeMethods
    {
        public const int WM_GETMINMAXINFO = 0x0024;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_SIZE = 0xF000;
        public const int SC_RESTORE = 0xF120;
        public const int SWP_NOSIZE = 0x0001;

        /// <summary>
        /// CharSet.Auto selects the wide-character export on Unicode Windows; the return value is
        /// whatever the receiving window procedure returns.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// MONITORINFO is a class, so it is already passed by reference; [In, Out] copies the
        /// rectangles the system fills back into the caller's object.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Sequential layout and this exact field order mirror the native structure read from a
        /// message pointer; reordering fields would shift every value read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// GetMonitorInfo checks cbSize to know which structure it was given, so the size is
            /// filled in before any call.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }
    }
}
