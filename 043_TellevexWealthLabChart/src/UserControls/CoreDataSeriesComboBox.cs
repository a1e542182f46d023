/*
 * Fills a combo box with the five price and volume series plus one IndicatorReference entry per
 * output of each indicator descriptor, then re-selects the prior choice. The SelectedItem override
 * matches non-string values by their ToString text, so an equal but different object still selects
 * the matching list entry.
 */
using System.Windows.Controls;
using Tellevex.Components;
using Tellevex.WealthLab.Chart.Models;

namespace Tellevex.WealthLab.Chart.UserControls
{
    public class CoreDataSeriesComboBox : ChartComboBox
    {
        /// <summary>New SelectedItem Property that takes care of IndicatorReference-values.</summary>
        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                // Null and plain strings are handed to the base unchanged; any other value is
                // matched below against the items.
                if (value == null || value is string)
                {
                    base.SelectedItem = value;
                    return;
                }

                // The first item whose text equals the value's text is selected; if nothing
                // matches, the selection stays as it was.
                foreach (var item in Items)
                    if (item.ToString().Equals(value.ToString()))
                    {
                        base.SelectedItem = item;
                        return;
                    }
            }
        }

        public void Refresh(IndicatorManager indMgr, IndicatorDescriptor baseDescriptor)
        {
            var oldVal = string.Empty;
            // The "as string" cast means only a string selection can be restored; an
            // IndicatorReference selection is not carried over.
            if (SelectedItem != null)
                oldVal = SelectedItem as string;

            Items.Clear();

            Items.Add("Open");
            Items.Add("High");
            Items.Add("Low");
            Items.Add("Close");
            Items.Add("Volume");

            foreach (IndicatorDescriptor d in indMgr.Descriptors)
            {
                // Descriptors for which IsBasedOn(baseDescriptor) is true are left out of the
                // list.
                if (d.IsBasedOn(baseDescriptor)) continue;

                for (var j = 0; j < d.Indicators.Count; j++)
                    Items.Add(new IndicatorReference(d, j));
            }

            // A previous string choice that is still in the list is kept; in every other case
            // "Close" is selected.
            SelectedItem = oldVal != string.Empty && Items.Contains(oldVal) ? oldVal : "Close";
        }
    }
}
