/*
 * Hosts an ATWindow in a top-level window of its own so it can float, and returns it when docked.
 * FloatWindow stores the content, sizes and positions the window, and shows it; OnApplyTemplate
 * then places the content in the template's root panel and links the two through FloatingPanel.
 * Once the native window exists, a message hook keeps the maximized size within the nearest
 * monitor's work area and stops sizing below MinWidth and MinHeight. The hook also restores the
 * content on a system restore. Closing the window closes the hosted content, but Dock detaches
 * that handler before it closes.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    [TemplatePart(Name = ElementLayoutRoot, Type = typeof (Panel))]
    public class ATFloatingWindow : Window
    {
        #region Private Fields

        private const string ElementLayoutRoot = "PART_LayoutRootPanel";
        /// <summary>
        /// The ATWindow being floated; it is set by FloatWindow and read by OnApplyTemplate, Dock
        /// and the message hook.
        /// </summary>
        private ATWindow _contentWindow;
        private Panel _rootPanel;
        /// <summary>
        /// Created in InitializeWindowSource; ResizeWindow uses its handle, so SourceInitialized
        /// must have run first.
        /// </summary>
        private System.Windows.Interop.HwndSource hwndSource;

        #endregion //Private Fields

        #region Constructors

        static ATFloatingWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ATFloatingWindow),
                                                     new FrameworkPropertyMetadata(typeof (ATFloatingWindow)));
        }

        public ATFloatingWindow()
        {
            DefaultStyleKey = typeof (ATFloatingWindow);
            SourceInitialized += InitializeWindowSource;
        }

        #endregion //Constructors

        #region Public Members

        public override void OnApplyTemplate()
        {
            // The content is moved into the root panel only when both the content and the template
            // part are present, and the panel then takes the content's size.
            _rootPanel = GetTemplateChild(ElementLayoutRoot) as Panel;

            if (_rootPanel != null && _contentWindow != null)
            {
                _rootPanel.Children.Add(_contentWindow);
                _contentWindow.FloatingPanel = _rootPanel;
                _rootPanel.Width = _contentWindow.Width;
                _rootPanel.Height = _contentWindow.Height;
            }

            base.OnApplyTemplate();
        }

        public bool FloatWindow(ATWindow window, Point position)
        {
            // This must be set before the template is applied, which happens when the window is
            // first shown, so that OnApplyTemplate can host it.
            _contentWindow = window;

            if (!String.IsNullOrEmpty(window.Title))
            {
                // The title is shown in the current culture's title case; an empty title leaves
                // the window's title unchanged.
                Title = GetTitleCase(window.Title);
            }

            Width = window.Width;
            Height = window.Height;

            //subscribe to on closed
            Closed += OnFloatingWindowClosed;

            Left = position.X;
            Top = position.Y;
            // The window is placed at the given screen point, and the content's own position is
            // reset to the origin because it now sits inside the floating window's panel.
            window.Position = new Point(0, 0);

            Show();
            Focus();

            return true;
        }

        public void Dock()
        {
            // There is nothing to do unless the window holds content inside a root panel.
            if (_contentWindow == null || _rootPanel == null)
                return;

            _rootPanel.Children.Remove(_contentWindow);
            //this must be done here before the window is closed
            CleanUp();

            // After CleanUp, Closed is no longer handled here, so docking does not close the
            // hosted ATWindow.
            Close();
            _contentWindow.FloatingPanel = null;
        }

        private void OnFloatingWindowClosed(object sender, EventArgs e)
        {

            var eventSource = sender as ATFloatingWindow;

            if (eventSource != null && this == eventSource)
            {
                // The hosted content is taken to be the root panel's first child; if that is an
                // ATWindow, it is closed along with the floating window.
                if (_rootPanel != null && _rootPanel.Children.Count > 0)
                {
                    var atWindow = _rootPanel.Children[0] as ATWindow;
                    if (atWindow != null)
                        atWindow.CloseWindow();
                }
            }
        }

        public void CleanUp()
        {
            SourceInitialized -= InitializeWindowSource;
            Closed -= OnFloatingWindowClosed;
        }
        
        #endregion //Public Members

        #region Private Members

        /// <summary>
        /// ToTitleCase leaves all-capital words as they are, so the text is lowered first: MARKET
        /// DEPTH becomes Market Depth. If a CultureInfo cannot be built from the culture name, the
        /// text is returned unchanged.
        /// </summary>
        private string GetTitleCase(string text)
        {
            if (String.IsNullOrEmpty(text))
                return String.Empty;

            try
            {
                string strCulture = Thread.CurrentThread.CurrentCulture.ToString();
                CultureInfo theCultureInfo = new CultureInfo(strCulture);
                TextInfo textInfo = theCultureInfo.TextInfo;

                return textInfo.ToTitleCase(textInfo.ToLower(text));
            }
            catch (ArgumentNullException)
            {
                return text;
            }
            catch (ArgumentException)
            {
                return text;
            }
        }

        private void InitializeWindowSource(object sender, EventArgs e)
        {
            // SourceInitialized is raised once the native window handle exists, so the hook is
            // added here, and from then on WndProc sees this window's messages.
            hwndSource = PresentationSource.FromVisual(sender as Visual) as System.Windows.Interop.HwndSource;
            hwndSource.AddHook(WndProc);
        }

        /// <summary>
        /// Sends the window a system command made by adding direction to SC_SIZE, so that the
        /// system starts a resize; this depends on hwndSource already being set.
        /// </summary>
        public void ResizeWindow(int direction)
        {
            //Resizing the Window as per direction
            NativeMethods.SendMessage(hwndSource.Handle, 0x112, (IntPtr)(NativeMethods.SC_SIZE + direction), IntPtr.Zero);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Is the size being changed?
            if (msg == NativeMethods.WM_GETMINMAXINFO)
            {
                // The maximized size and position are rewritten, and the message is marked
                // handled.
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
            }
            else if(msg == NativeMethods.WM_WINDOWPOSCHANGING)
            {
                NativeMethods.WINDOWPOS windowPos = (NativeMethods.WINDOWPOS) Marshal.PtrToStructure(lParam, typeof (NativeMethods.WINDOWPOS));
                
                // When the size is not changing, there is nothing to clamp.
                if ((windowPos.flags & NativeMethods.SWP_NOSIZE) != 0)
                    return IntPtr.Zero;

                Window targetWindow = (Window)System.Windows.Interop.HwndSource.FromHwnd(hwnd).RootVisual;

                if (targetWindow == null)
                    return IntPtr.Zero;

                bool sizeClamped = false;

                // Keep x/y from going below the minimum size.
                if ((windowPos.cx < this.MinWidth)) { windowPos.cx = (int)this.MinWidth; sizeClamped = true; }

                if ((windowPos.cy < this.MinHeight)) { windowPos.cy = (int)this.MinHeight; sizeClamped = true; }


                // The structure is written back, and the message marked handled, only when a
                // dimension was raised; for example, with MinWidth 200 a width of 150 becomes 200.
                if (sizeClamped == false)
                    return IntPtr.Zero;

                Marshal.StructureToPtr(windowPos, lParam, true);
                handled = true;
            } else if (msg == NativeMethods.WM_SYSCOMMAND)
            {
                // The low four bits of wParam are masked off before comparing with SC_RESTORE. On
                // a restore, the content is made visible and no longer minimized, and the message
                // stays unhandled so the normal restore goes ahead.
                if (((int)wParam & 0xFFF0) == NativeMethods.SC_RESTORE && _contentWindow != null)
                {
                    _contentWindow.Visibility = Visibility.Visible;
                    _contentWindow.IsMinimized = false;
                }
            }

            return (IntPtr)0;

        }

        /// <summary>
        /// Sets the maximized position to the work area's offset within the monitor, and the
        /// maximized size to the work area's size. For example, a 1920 by 1080 monitor with a bar
        /// 40 high at the bottom has a work area of 1920 by 1040 at offset 0,0. If no monitor is
        /// found, the structure is written back unchanged.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            NativeMethods.MINMAXINFO mmi = (NativeMethods.MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));

            // Adjust the maximized size and position to fit the work area of the correct monitor
            int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

            if (monitor != IntPtr.Zero)
            {
                NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                NativeMethods.RECT rcWorkArea = monitorInfo.rcWork;
                NativeMethods.RECT rcMonitorArea = monitorInfo.rcMonitor;
                mmi.ptMaxPosition.X = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                mmi.ptMaxPosition.Y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                mmi.ptMaxSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                mmi.ptMaxSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
            }

            Marshal.StructureToPtr(mmi, lParam, true);
        }

        #endregion //Private Members

    }
}
