/*
 * Lets Tab or Space commit the highlighted entry of an ATComboBox: on each key down, the
 * highlighted index is looked up, made the selection, and the drop-down is closed. e.Handled is
 * left unset, so other handlers still see the key.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Telerik.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    public class ComboBoxKeyDownBehavior : Behavior<ATComboBox>
    {
        #region Methods
        protected override void OnAttached()
        {
            AssociatedObject.KeyDown += OnKeyDown;
            base.OnAttached();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            RadComboBox comboBox = sender as RadComboBox;
            int highlighted = GetHighlightedIndex(comboBox);
            if (highlighted > -1)
            {
                if (e.Key == Key.Tab || e.Key == Key.Space)
                {
                    comboBox.SelectedIndex = highlighted;
                    comboBox.IsDropDownOpen = false;
                }
            }

        }

        /// <summary>
        /// Scans in item order and returns the first container flagged as highlighted. It returns
        /// -1 when none is highlighted or the highlighted item's container has not been generated,
        /// since ContainerFromIndex then gives null.
        /// </summary>
        private int GetHighlightedIndex(RadComboBox comboBox)
        {
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                RadComboBoxItem item = (RadComboBoxItem)comboBox.ItemContainerGenerator.ContainerFromIndex(i);
                if (item != null && item.IsHighlighted)
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= OnKeyDown;
            base.OnDetaching();
        }
        #endregion Methods
    }
}
