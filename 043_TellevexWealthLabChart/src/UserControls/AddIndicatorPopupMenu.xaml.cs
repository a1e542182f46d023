/*
 * A popup list of indicators. Picking one either plots it through Manager or, when a Reference is
 * set, attaches it to that Reference, and then closes Popup. Moving the mouse off the list also
 * closes it. Layout passes record the control's real size, which DisplayHeight and DisplayWidth
 * report. Manager and Popup must be assigned before the user makes a selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public partial class AddIndicatorPopupMenu : UserControl
    {
        /// <summary>
        /// These defaults are what DisplayHeight and DisplayWidth return until a layout pass gives
        /// a nonzero actual size.
        /// </summary>
        private double _height = 386;
        private double _width = 220;

        public AddIndicatorPopupMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The popup decorator for the <see cref="Popup"/>.
        /// </summary>
        public Popup Popup { get; set; }

        public IndicatorReference Reference { get; set; }

        public IndicatorManager Manager { get; set; }

        /// <summary>
        /// The display height of the <see cref="AddIndicatorPopupMenu"/> control.
        /// </summary>
        public double DisplayHeight
        {
            get { return _height; }
        }

        /// <summary>
        /// The display width of the <see cref="AddIndicatorPopupMenu"/> control.
        /// </summary>
        public double DisplayWidth
        {
            get { return _width; }
        }

        /// <summary>
        /// Plots a new indicator onto a panel.
        /// </summary>
        private void lbItems_SelectedItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, so clearing the list neither
            // plots nor closes anything.
            if (lbIndicators.SelectedIndex >= 0)
            {
                IndicatorHelper selectedIndicator = lbIndicators.SelectedItem as IndicatorHelper;
                // With no Reference the pick is plotted directly, with true as the second
                // argument; otherwise it is added against the existing Reference.
                if (Reference == null)
                {
                    Manager.PlotIndicator(selectedIndicator, true);
                }
                else
                {
                    Manager.AddIndicator(Reference, selectedIndicator);
                }

                Popup.IsOpen = false;
            }
        }

        private void lbItems_MouseLeave(object sender, MouseEventArgs e)
        {
            Popup.IsOpen = false;
        }

        private void addIndicator_LayoutUpdated(object sender, EventArgs e)
        {
            // Only positive sizes are kept, so a layout pass before measuring leaves the last
            // known size in place.
            if (ActualHeight > 0)
            {
                _height = ActualHeight;
            }

            if (ActualWidth > 0)
            {
                _width = ActualWidth;
            }
        }
    }
}
