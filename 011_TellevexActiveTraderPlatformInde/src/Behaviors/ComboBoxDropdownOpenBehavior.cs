/*
 * When an ATComboBox's drop-down opens with items, finds the item whose leading number is closest
 * to the selected item's leading number, or to ValueToFocus when nothing is selected. It then
 * posts a scroll so that item appears a few rows below the top. The search runs at once in the
 * event handler; the scroll is deferred through UISync.Post.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.Common.Util;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{

    public class ComboBoxDropdownOpenBehavior : Behavior<ATComboBox>
    {
        /// <summary>
        /// Default for ValueToFocus, which is used only when no item is selected.
        /// </summary>
        private const double DEFAULT_DEFAULT_VALUE = 0;

        public double ValueToFocus
        {
            get { return (double)GetValue(ValueToFocusProperty); }
            set { SetValue(ValueToFocusProperty, value); }
        }

        public static readonly DependencyProperty ValueToFocusProperty = DependencyProperty.Register("ValueToFocus", typeof(double), typeof(ComboBoxDropdownOpenBehavior), new PropertyMetadata(DEFAULT_DEFAULT_VALUE));

        protected override void OnAttached()
        {
            AssociatedObject.IsDropDownOpenChanged += AssociatedObject_IsDropDownOpenChanged;
            base.OnAttached();
        }

        private void AssociatedObject_IsDropDownOpenChanged(object sender, System.EventArgs e)
        {
            var cb = sender as ATComboBox;
            if (cb.IsDropDownOpen && cb.Items.Count > 0)
            {
                double val;
                if (cb.SelectedItem == null)
                {
                    val = ValueToFocus;
                }
                else
                {
                    // Only the text before the first space is parsed, so the selected item and
                    // every item in ItemsSource must render through ToString as a number,
                    // optionally followed by space-separated text; for example, "25 x" gives 25.
                    string[] valuePairs = Regex.Split(cb.SelectedItem.ToString(), " ");
                    val = double.Parse(valuePairs[0]);

                }

                var index = 0;
                var itemIndex = 0;
                var minDist = double.MaxValue;

                foreach (var item in cb.ItemsSource)
                {
                    string[] itemPair = Regex.Split(item.ToString(), " ");
                    var itemValue = double.Parse(itemPair[0]);
                    var dist = Math.Abs(itemValue - val);
                    // The strict less-than keeps the earlier item on ties. For example, items 10,
                    // 20 and 30 with a value of 24 give distances 14, 4 and 6, so the index is 1.
                    if (dist < minDist)
                    {
                        minDist = dist;
                        index = itemIndex;
                    }
                    itemIndex++;
                }

                UISync.Post(() =>
                {
                    if (cb.ScrollViewer != null)
                    {
                        cb.ScrollViewer.UpdateLayout();
                        var offset = index - 4; //make sure we can see some options above the selected value
                        cb.ScrollViewer.ScrollToVerticalOffset(offset);
                    }

                });

            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.IsDropDownOpenChanged -= AssociatedObject_IsDropDownOpenChanged;
            base.OnDetaching();
        }
    }
}
