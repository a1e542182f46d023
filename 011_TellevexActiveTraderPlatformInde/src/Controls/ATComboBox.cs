namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The program's combo box: a ComboBox that reports every opening and closing of its drop-down
    /// through one event and exposes the drop-down's scroll viewer, so a behaviour can scroll the
    /// selected item into view.
    /// </summary>
    [TemplatePart(Name = ElementScrollViewer, Type = typeof(ScrollViewer))]
    public class ATComboBox : ComboBox
    {
        /// <summary>The name the standard ComboBox template gives the drop-down's scroll viewer.</summary>
        private const string ElementScrollViewer = "DropDownScrollViewer";

        /// <summary>
        /// Raised after the drop-down opens or closes; IsDropDownOpen tells which.
        /// </summary>
        public event EventHandler IsDropDownOpenChanged;

        public ScrollViewer ScrollViewer { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ScrollViewer = GetTemplateChild(ElementScrollViewer) as ScrollViewer;
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            OnIsDropDownOpenChanged(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
            OnIsDropDownOpenChanged(e);
        }

        private void OnIsDropDownOpenChanged(EventArgs e)
        {
            var handler = IsDropDownOpenChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
