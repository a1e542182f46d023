// Stand-in for an outside library: the Infragistics Windows Forms desktop alert
// (namespace Infragistics.Win.Misc). Show opens a real borderless Windows Forms window at the
// bottom right of the primary screen, stacked above the alerts still open, with a caption, a
// text, a close button, automatic closing with a fade, and the link and closed notifications.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Infragistics.Win.Misc
{
    /// <summary>
    /// Shows desktop alert windows. The settings below apply to each window shown after they are
    /// set.
    /// </summary>
    public class UltraDesktopAlert : Component
    {
        private const int DefaultWidth = 300;
        private const int DefaultHeight = 100;
        private const int ScreenMargin = 4;

        private readonly Appearance _appearance = new Appearance();
        private readonly Appearance _captionAppearance = new Appearance();
        private readonly Appearance _textAppearance = new Appearance();
        private readonly List<UltraDesktopAlertWindowInfo> _openWindows = new List<UltraDesktopAlertWindowInfo>();

        public UltraDesktopAlert()
        {
            AutoCloseDelay = 5000;
            FixedSize = Size.Empty;
            ImageSize = Size.Empty;
        }

        public event EventHandler<DesktopAlertLinkClickedEventArgs> DesktopAlertLinkClicked;

        public event EventHandler<DesktopAlertClosedEventArgs> DesktopAlertClosed;

        public DesktopAlertStyle Style { get; set; }

        public AnimationStyle AnimationStyleAutoClose { get; set; }

        public DefaultableBoolean AutoClose { get; set; }

        /// <summary>
        /// Milliseconds a window stays open when AutoClose is True.
        /// </summary>
        public int AutoCloseDelay { get; set; }

        /// <summary>
        /// Size of each window; Size.Empty keeps the default size.
        /// </summary>
        public Size FixedSize { get; set; }

        public MultipleWindowDisplayStyle MultipleWindowDisplayStyle { get; set; }

        public DefaultableBoolean CloseButtonVisible { get; set; }

        public DefaultableBoolean TreatCaptionAsLink { get; set; }

        /// <summary>
        /// No image is drawn in these windows; Size.Empty matches that.
        /// </summary>
        public Size ImageSize { get; set; }

        public Appearance Appearance
        {
            get { return _appearance; }
        }

        public Appearance CaptionAppearance
        {
            get { return _captionAppearance; }
        }

        public Appearance TextAppearance
        {
            get { return _textAppearance; }
        }

        /// <summary>
        /// Opens one alert window and returns its handle. It must be called on a thread that
        /// runs a message loop (a WPF or Windows Forms UI thread).
        /// </summary>
        public UltraDesktopAlertWindowInfo Show(UltraDesktopAlertShowWindowInfo showWindowInfo)
        {
            if (showWindowInfo == null)
            {
                throw new ArgumentNullException("showWindowInfo");
            }

            var windowInfo = new UltraDesktopAlertWindowInfo(showWindowInfo.Key);
            var form = new DesktopAlertForm(this, windowInfo, showWindowInfo);
            windowInfo.Form = form;

            var size = FixedSize.IsEmpty ? new Size(DefaultWidth, DefaultHeight) : FixedSize;
            form.Size = size;
            form.Location = NextLocation(size);

            _openWindows.Add(windowInfo);
            form.Show();
            return windowInfo;
        }

        /// <summary>
        /// Bottom right of the primary screen's working area. Tiled windows stack upwards above
        /// the ones still open, and start again at the bottom when the screen is full.
        /// </summary>
        private Point NextLocation(Size size)
        {
            var area = Screen.PrimaryScreen.WorkingArea;
            var x = area.Right - size.Width - ScreenMargin;
            var y = area.Bottom - size.Height - ScreenMargin;
            var perColumn = Math.Max(1, (area.Height - ScreenMargin) / (size.Height + ScreenMargin));
            var slot = _openWindows.Count % perColumn;
            return new Point(x, y - slot * (size.Height + ScreenMargin));
        }

        internal void OnLinkClicked(UltraDesktopAlertWindowInfo windowInfo, DesktopAlertLinkType linkType)
        {
            var handler = DesktopAlertLinkClicked;
            if (handler != null)
            {
                handler(this, new DesktopAlertLinkClickedEventArgs(windowInfo, linkType));
            }
        }

        internal void OnClosed(UltraDesktopAlertWindowInfo windowInfo)
        {
            _openWindows.Remove(windowInfo);
            var handler = DesktopAlertClosed;
            if (handler != null)
            {
                handler(this, new DesktopAlertClosedEventArgs(windowInfo));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing a window does not close it through Close, so no DesktopAlertClosed is
                // raised for these.
                foreach (var windowInfo in _openWindows.ToArray())
                {
                    windowInfo.Dispose();
                }
                _openWindows.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The alert window itself: caption and text labels, an optional close button, and a
        /// timer that fades the window out and closes it.
        /// </summary>
        private sealed class DesktopAlertForm : Form
        {
            private const int FadeSteps = 10;
            private const int FadeInterval = 30;

            private readonly UltraDesktopAlert _owner;
            private readonly UltraDesktopAlertWindowInfo _windowInfo;
            private readonly Timer _closeTimer = new Timer();
            private readonly Timer _fadeTimer = new Timer();
            private readonly double _opacity;

            internal DesktopAlertForm(UltraDesktopAlert owner, UltraDesktopAlertWindowInfo windowInfo, UltraDesktopAlertShowWindowInfo showWindowInfo)
            {
                _owner = owner;
                _windowInfo = windowInfo;

                FormBorderStyle = FormBorderStyle.FixedSingle;
                ControlBox = false;
                Text = string.Empty;
                ShowInTaskbar = false;
                TopMost = true;
                StartPosition = FormStartPosition.Manual;
                Padding = new Padding(6);

                var appearance = owner.Appearance;
                if (!appearance.BackColor.IsEmpty)
                {
                    BackColor = appearance.BackColor;
                }
                if (!appearance.ForeColor.IsEmpty)
                {
                    ForeColor = appearance.ForeColor;
                }
                _opacity = Math.Max(0, Math.Min(255, (int)appearance.AlphaLevel)) / 255.0;
                Opacity = _opacity;

                // The caller hands in HTML-encoded text, so it is decoded for display.
                var caption = CreateLabel(WebUtility.HtmlDecode(showWindowInfo.Caption ?? string.Empty), owner.CaptionAppearance,
                    owner.TreatCaptionAsLink == DefaultableBoolean.True);
                caption.Dock = DockStyle.Top;
                caption.Height = 20;
                caption.Font = new Font(caption.Font, FontStyle.Bold);
                caption.Click += (sender, e) =>
                {
                    if (owner.TreatCaptionAsLink == DefaultableBoolean.True)
                    {
                        owner.OnLinkClicked(windowInfo, DesktopAlertLinkType.Caption);
                    }
                };

                var text = CreateLabel(WebUtility.HtmlDecode(showWindowInfo.Text ?? string.Empty), owner.TextAppearance, true);
                text.Dock = DockStyle.Fill;
                // HAlign.Left and VAlign.Bottom are the only alignments offered.
                text.TextAlign = ContentAlignment.BottomLeft;
                text.Click += (sender, e) => owner.OnLinkClicked(windowInfo, DesktopAlertLinkType.Text);

                Controls.Add(text);
                if (owner.CloseButtonVisible == DefaultableBoolean.True)
                {
                    var close = new Label { Text = "\u00D7", Dock = DockStyle.Right, Width = 18, Cursor = Cursors.Hand, TextAlign = ContentAlignment.TopCenter };
                    close.Click += (sender, e) => Close();
                    Controls.Add(close);
                }
                Controls.Add(caption);

                if (owner.AutoClose == DefaultableBoolean.True && owner.AutoCloseDelay > 0)
                {
                    _closeTimer.Interval = owner.AutoCloseDelay;
                    _closeTimer.Tick += (sender, e) =>
                    {
                        _closeTimer.Stop();
                        _fadeTimer.Start();
                    };
                    _closeTimer.Start();
                }

                // AnimationStyle.Fade: the opacity drops in steps before the window closes.
                _fadeTimer.Interval = FadeInterval;
                _fadeTimer.Tick += (sender, e) =>
                {
                    var next = Opacity - _opacity / FadeSteps;
                    if (next <= 0.01)
                    {
                        _fadeTimer.Stop();
                        Close();
                    }
                    else
                    {
                        Opacity = next;
                    }
                };
            }

            protected override bool ShowWithoutActivation
            {
                // An alert must not take the focus from the window the user is working in.
                get { return true; }
            }

            private static Label CreateLabel(string text, Appearance appearance, bool isLink)
            {
                var label = new Label { Text = text, AutoEllipsis = true, BackColor = Color.Transparent };
                if (!appearance.ForeColor.IsEmpty)
                {
                    label.ForeColor = appearance.ForeColor;
                }
                label.Font = appearance.FontData.CreateFont(label.Font);
                if (isLink)
                {
                    label.Cursor = Cursors.Hand;
                }
                return label;
            }

            protected override void OnFormClosed(FormClosedEventArgs e)
            {
                _closeTimer.Stop();
                _fadeTimer.Stop();
                base.OnFormClosed(e);
                _owner.OnClosed(_windowInfo);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _closeTimer.Dispose();
                    _fadeTimer.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// What to show in one alert window.
    /// </summary>
    public class UltraDesktopAlertShowWindowInfo
    {
        public string Caption { get; set; }

        public string Text { get; set; }

        public ScreenPosition ScreenPosition { get; set; }

        /// <summary>
        /// Caller's key for the window, handed back in the window info of each notification.
        /// </summary>
        public string Key { get; set; }
    }

    /// <summary>
    /// Handle of one open alert window.
    /// </summary>
    public class UltraDesktopAlertWindowInfo : IDisposable
    {
        internal UltraDesktopAlertWindowInfo(string key)
        {
            Key = key;
        }

        internal Form Form { get; set; }

        public string Key { get; private set; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Closes the window; DesktopAlertClosed is raised for it.
        /// </summary>
        public void Close()
        {
            if (Form != null && !Form.IsDisposed)
            {
                Form.Close();
            }
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                Disposed = true;
                if (Form != null && !Form.IsDisposed)
                {
                    Form.Dispose();
                }
            }
        }
    }

    public class DesktopAlertLinkClickedEventArgs : EventArgs
    {
        internal DesktopAlertLinkClickedEventArgs(UltraDesktopAlertWindowInfo windowInfo, DesktopAlertLinkType linkType)
        {
            WindowInfo = windowInfo;
            LinkType = linkType;
        }

        public UltraDesktopAlertWindowInfo WindowInfo { get; private set; }

        public DesktopAlertLinkType LinkType { get; private set; }
    }

    public class DesktopAlertClosedEventArgs : EventArgs
    {
        internal DesktopAlertClosedEventArgs(UltraDesktopAlertWindowInfo windowInfo)
        {
            WindowInfo = windowInfo;
        }

        public UltraDesktopAlertWindowInfo WindowInfo { get; private set; }
    }

    public enum DesktopAlertLinkType
    {
        Caption,
        Text
    }

    public enum DesktopAlertStyle
    {
        Office2007
    }

    public enum AnimationStyle
    {
        Fade
    }

    public enum MultipleWindowDisplayStyle
    {
        Tiled
    }

    public enum ScreenPosition
    {
        BottomRight
    }
}
