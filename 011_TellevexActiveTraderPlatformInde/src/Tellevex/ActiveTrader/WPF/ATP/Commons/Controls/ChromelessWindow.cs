/*
 * Window without standard chrome whose template supplies eight border parts that act as resize
 * grips. OnApplyTemplate finds whichever borders exist and wires their mouse events. Moving over a
 * border sets a directional cursor, and pressing on it asks the operating system to start a resize
 * from that edge, except while the window is maximized. Once the native window handle exists, a
 * message hook adjusts the maximize and minimum-track sizes so a maximized window fills the
 * monitor's work area. Closing the window removes the handlers that the constructor and
 * OnApplyTemplate added.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities;

namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Controls
{
    /// <summary>
    /// Names the template parts that OnApplyTemplate looks up; a template may omit any of them, and
    /// a missing edge simply gets no resize behaviour.
    /// </summary>
    [TemplatePart(Name = "PART_Bottom", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Right", Type = typeof(Border))]
    [TemplatePart(Name = "PART_LeftTop", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Top", Type = typeof(Border))]
    [TemplatePart(Name = "PART_RightTop", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Left", Type = typeof(Border))]
    [TemplatePart(Name = "PART_RightBottom", Type = typeof(Border))]
    [TemplatePart(Name = "PART_LeftBottom", Type = typeof(Border))]
    public class ChromelessWindow : System.Windows.Window
    {
        #region --Constructors--

        /// <summary>
        /// Points the default style key at this type so the theme style for ChromelessWindow, which
        /// should provide the PART_ borders, is used instead of the plain Window style.
        /// </summary>
        static ChromelessWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChromelessWindow), new FrameworkPropertyMetadata(typeof(ChromelessWindow)));
        }
        #endregion

        #region --Public Functions--
        /// <summary>
        /// The native handle does not exist yet at construction, so the message hook is installed
        /// from SourceInitialized; Closed is hooked so the subscriptions can be undone later.
        /// </summary>
        public ChromelessWindow()
        {
            this.SourceInitialized += new EventHandler(InitializeWindowSource);
            this.Closed += new EventHandler(OnChromelessWindowClosed);
        }

        /// <summary>
        /// Caches each named border in a field, null when the template lacks it, and
        /// OnChromelessWindowClosed later reads these same fields to unsubscribe.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.borderLeftTop = this.GetTemplateChild("PART_LeftTop") as Border;
            this.borderTop = this.GetTemplateChild("PART_Top") as Border;
            this.borderRightTop = this.GetTemplateChild("PART_RightTop") as Border;

            this.borderLeft = this.GetTemplateChild("PART_Left") as Border;
            this.borderRight = this.GetTemplateChild("PART_Right") as Border;

            this.borderLeftBottom = this.GetTemplateChild("PART_LeftBottom") as Border;
            this.borderBottom = this.GetTemplateChild("PART_Bottom") as Border;
            this.borderRightBottom = this.GetTemplateChild("PART_RightBottom") as Border;

            #region Add event handler for resizing window
            // Each present border gets a pair of handlers: MouseMove picks the cursor, and
            // MouseLeftButtonDown starts the native resize for that edge or corner.
            if (borderLeftTop != null)
            {
                borderLeftTop.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnLeftTopMouseLeftButtonDown);
                borderLeftTop.MouseMove += new System.Windows.Input.MouseEventHandler(OnLeftTopMouseMove);
            }
            if (borderTop != null)
            {
                borderTop.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnTopMouseLeftButtonDown);
                borderTop.MouseMove += new System.Windows.Input.MouseEventHandler(OnTopMouseMove);
            }
            if (borderRightTop != null)
            {
                borderRightTop.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnRightTopMouseLeftButtonDown);
                borderRightTop.MouseMove += new System.Windows.Input.MouseEventHandler(OnRightTopMouseMove);
            }
            if (borderLeft != null)
            {
                borderLeft.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnLeftMouseLeftButtonDown);
                borderLeft.MouseMove += new System.Windows.Input.MouseEventHandler(OnLeftMouseMove);
            }
            if (borderRight != null)
            {
                borderRight.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnRightMouseLeftButtonDown);
                borderRight.MouseMove += new System.Windows.Input.MouseEventHandler(OnRightMouseMove);
            }
            if (borderLeftBottom != null)
            {
                borderLeftBottom.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnLeftBottomMouseLeftButtonDown);
                borderLeftBottom.MouseMove += new System.Windows.Input.MouseEventHandler(OnLeftBottomMouseMove);
            }
            if (borderBottom != null)
            {
                borderBottom.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnBottomMouseLeftButtonDown);
                borderBottom.MouseMove += new System.Windows.Input.MouseEventHandler(OnBottomMouseMove);
            }
            if (borderRightBottom != null)
            {
                borderRightBottom.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(OnRightBottomMouseLeftButtonDown);
                borderRightBottom.MouseMove += new System.Windows.Input.MouseEventHandler(OnRightBottomMouseMove);
            }
            #endregion
        }

        /// <summary>
        /// Removes handlers by constructing new delegates; a delegate for the same method on the
        /// same instance compares equal, so -= detaches the one added earlier. The border fields
        /// are those found by the latest OnApplyTemplate.
        /// </summary>
        private void OnChromelessWindowClosed(object sender, EventArgs e)
        {
            this.SourceInitialized -= new EventHandler(InitializeWindowSource);
            this.Closed -= new EventHandler(OnChromelessWindowClosed);

            if (borderLeftTop != null)
            {
                borderLeftTop.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnLeftTopMouseLeftButtonDown);
                borderLeftTop.MouseMove -= new System.Windows.Input.MouseEventHandler(OnLeftTopMouseMove);
            }
            if (borderTop != null)
            {
                borderTop.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnTopMouseLeftButtonDown);
                borderTop.MouseMove -= new System.Windows.Input.MouseEventHandler(OnTopMouseMove);
            }
            if (borderRightTop != null)
            {
                borderRightTop.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnRightTopMouseLeftButtonDown);
                borderRightTop.MouseMove -= new System.Windows.Input.MouseEventHandler(OnRightTopMouseMove);
            }
            if (borderLeft != null)
            {
                borderLeft.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnLeftMouseLeftButtonDown);
                borderLeft.MouseMove -= new System.Windows.Input.MouseEventHandler(OnLeftMouseMove);
            }
            if (borderRight != null)
            {
                borderRight.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnRightMouseLeftButtonDown);
                borderRight.MouseMove -= new System.Windows.Input.MouseEventHandler(OnRightMouseMove);
            }
            if (borderLeftBottom != null)
            {
                borderLeftBottom.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnLeftBottomMouseLeftButtonDown);
                borderLeftBottom.MouseMove -= new System.Windows.Input.MouseEventHandler(OnLeftBottomMouseMove);
            }
            if (borderBottom != null)
            {
                borderBottom.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnBottomMouseLeftButtonDown);
                borderBottom.MouseMove -= new System.Windows.Input.MouseEventHandler(OnBottomMouseMove);
            }
            if (borderRightBottom != null)
            {
                borderRightBottom.MouseLeftButtonDown -= new System.Windows.Input.MouseButtonEventHandler(OnRightBottomMouseLeftButtonDown);
                borderRightBottom.MouseMove -= new System.Windows.Input.MouseEventHandler(OnRightBottomMouseMove);
            }
        }

        /// <summary>
        /// While maximized the grips show the normal arrow, because the matching button-down
        /// handler will not resize; otherwise the top-left corner shows the NW-SE diagonal, as the
        /// bottom-right corner does.
        /// </summary>
        private void OnLeftTopMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        private void OnTopMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        /// <summary>
        /// The top-right and bottom-left corners share the NE-SW diagonal cursor.
        /// </summary>
        private void OnRightTopMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        /// <summary>
        /// The left and right edges use the horizontal sizing cursor, and the top and bottom edges
        /// the vertical one.
        /// </summary>
        private void OnLeftMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void OnRightMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void OnLeftBottomMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeNESW;
        }

        private void OnBottomMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void OnRightBottomMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized) { ((Border)sender).Cursor = System.Windows.Input.Cursors.Arrow; return; }
            ((Border)sender).Cursor = System.Windows.Input.Cursors.SizeNWSE;
        }

        /// <summary>
        /// Each button-down handler ignores the press while maximized, matching the arrow cursor,
        /// and otherwise passes its own edge or corner to ResizeWindow.
        /// </summary>
        private void OnLeftTopMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.TopLeft);
        }

        private void OnTopMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.Top);
        }

        private void OnRightTopMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.TopRight);
        }

        private void OnLeftMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.Left);
        }

        private void OnRightMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.Right);
        }

        private void OnLeftBottomMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.BottomLeft);
        }

        private void OnBottomMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.Bottom);
        }

        private void OnRightBottomMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
                ResizeWindow(ResizeDirection.BottomRight);
        }
        #endregion


        #region --Private Functions--
        /// <summary>
        /// Runs once the native window exists; the HwndSource is kept because ResizeWindow needs
        /// its Handle, and the hook must be attached to it to see WM_GETMINMAXINFO.
        /// </summary>
        private void InitializeWindowSource(object sender, EventArgs e)
        {
            this.hwndSource = PresentationSource.FromVisual((System.Windows.Media.Visual)sender) as HwndSource;
            this.hwndSource.AddHook(new HwndSourceHook((WndProc)));
        }

        /// <summary>
        /// Sends WM_SYSCOMMAND synchronously with the direction added to the base 61440, so TopLeft
        /// (4) sends 61444 and BottomRight (8) sends 61448; the system then runs its own resize
        /// loop while the button is held. Depends on hwndSource having been set in
        /// InitializeWindowSource.
        /// </summary>
        private void ResizeWindow(ResizeDirection direction)
        {
            NativeMethods.SendMessage(hwndSource.Handle, WM_SYSCOMMAND, (IntPtr)(61440 + (int)direction), IntPtr.Zero);
        }

        /// <summary>
        /// Hook that acts only on WM_GETMINMAXINFO; every other message is left unhandled, and the
        /// returned zero is ignored for them.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0024:/* WM_GETMINMAXINFO */
                    // Copies the native structure out of lParam, edits the copy, and writes it
                    // back at the end so the changes reach the system.
                    NativeMethods.MINMAXINFO mmi = (NativeMethods.MINMAXINFO)System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(NativeMethods.MINMAXINFO));

                    int MONITOR_DEFAULTTONEAREST = 2;
                    // Uses the monitor nearest the window, so a window spanning two screens is
                    // measured against one of them.
                    IntPtr monitor = NativeMethods.MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
                    if (monitor != IntPtr.Zero)
                    {
                        NativeMethods.MONITORINFO monitorInfo = new NativeMethods.MONITORINFO();
                        NativeMethods.GetMonitorInfo(monitor, monitorInfo);
                        NativeMethods.RECT rcWorkArea = monitorInfo.rcWork;
                        NativeMethods.RECT rcMonitorArea = monitorInfo.rcMonitor;
                        // The maximized position is taken relative to the monitor's origin: with a
                        // monitor whose left edge is 0 and a 40-pixel taskbar on the left, the
                        // work area starts at 40, so X becomes 40.
                        mmi.ptMaxPosition.X = Math.Abs(rcWorkArea.Left - rcMonitorArea.Left);
                        mmi.ptMaxPosition.Y = Math.Abs(rcWorkArea.Top - rcMonitorArea.Top);
                        // The maximized size is the work area, not the full monitor, so the
                        // taskbar stays visible; a 1920x1080 monitor with a 40-pixel bottom
                        // taskbar gives 1920x1040.
                        mmi.ptMaxSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                        mmi.ptMaxSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);


                        // The track size is capped to the work area only while already maximized;
                        // in the normal state the system's default maximum track size stays in
                        // place.
                        if (this.WindowState == System.Windows.WindowState.Maximized)
                        { 
                            mmi.ptMaxTrackSize.X = Math.Abs(rcWorkArea.Right - rcWorkArea.Left);
                            mmi.ptMaxTrackSize.Y = Math.Abs(rcWorkArea.Bottom - rcWorkArea.Top);
                        }

                        // Carries MinWidth and MinHeight into the native minimum drag size,
                        // rounded to whole numbers, so 299.6 becomes 300.
                        mmi.ptMinTrackSize.X = (int)Math.Round(this.MinWidth);
                        mmi.ptMinTrackSize.Y = (int)Math.Round(this.MinHeight);
                    }

                    // Written back and marked handled even when no monitor was found, in which
                    // case the structure goes back unchanged.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(mmi, lParam, true);
                    handled = true;
                    break;
            }

            return (IntPtr)0;
        }
        #endregion

        #region --Private Constants/Fields/Enumerations--
        private const int WM_SYSCOMMAND = 274;
        private const int dragSpace = 4;
        private Border borderLeftTop;
        private Border borderTop;
        private Border borderRightTop;
        private Border borderLeft;
        private Border borderRight;
        private Border borderLeftBottom;
        private Border borderBottom;
        private Border borderRightBottom;
        private HwndSource hwndSource;
        private IntPtr retInt = IntPtr.Zero;
        /// <summary>
        /// ResizeWindow adds these values, 1 to 8, to its base command, so their numbers matter and
        /// not just their names; renumbering changes the command that is sent.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }
        #endregion
    }
}
