/*
 * Builds an offset filter menu with one fixed item for each supplied offset, followed by one item
 * where a custom value can be typed. Clicking a fixed item, or entering a valid custom value,
 * calls OnOffsetFilterChanged. That method updates SelectedOffset and SelectedItem, then raises
 * OffsetFilterChanged. Clearing the custom text falls back to the offset most recently passed in
 * as selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OffsetFilterMenuItems : OptionChainMenuItems
    {
        private const string OffsetPrefix = "Offset: ";
        /// <summary>
        /// For example, 1234.5 formats as "1,234.5" and 0.25 as "0.25". The separators come from
        /// the current culture.
        /// </summary>
        const string offsetFormatString = "###,##0.###";
        /// <summary>
        /// Fallback value used when the custom entry is cleared.
        /// </summary>
        private double defaultOffset;
        private OffsetFilterMenuItem customOffsetMenu;
        public double SelectedOffset { get; private set; }
        public List<double> DisplayedOffsets { get; private set; }

        public OffsetFilterMenuItems(List<double> offsets, double selectedOffset)
        {
            SetMenuItems(offsets, selectedOffset);
        }

        public void SetOffset(List<double> offsets, double selectedOffset)
        {
            // The old items are removed first, so rebuilding does not append a second set.
            RootItem.Items.Clear();
            SetMenuItems(offsets, selectedOffset);
        }
        private void SetMenuItems(List<double> offsets, double selectedOffset)
        {
            defaultOffset = selectedOffset;
            DisplayedOffsets = offsets;
            foreach (double offset in offsets)
            {
                // Exact double comparison. If no listed offset equals selectedOffset, no item is
                // marked and SelectedOffset keeps its previous value.
                if (offset == selectedOffset)
                {
                    RootItem.Items.Add(SelectedItem = new OffsetFilterMenuItem(OnOffsetFilterChanged, SelectDefaultOffsetFilter){Text = OffsetPrefix + offset.ToString(offsetFormatString), IsCustomOffset = false, Offset = offset});
                    SelectedOffset = selectedOffset;
                }
                else
                {
                    RootItem.Items.Add(new OffsetFilterMenuItem(OnOffsetFilterChanged, SelectDefaultOffsetFilter){Text = OffsetPrefix + offset.ToString(offsetFormatString), IsCustomOffset = false, Offset = offset});
                }
            }
            // The custom item has no offset yet, so clicking it does nothing until a value is
            // typed.
            RootItem.Items.Add(customOffsetMenu = new OffsetFilterMenuItem(OnOffsetFilterChanged, SelectDefaultOffsetFilter){Text = "", IsCustomOffset = true, StaysOpenOnClick = true});
        }

        public event EventHandler<OffsetFilterChangedEventArgs> OffsetFilterChanged;

        public void OnOffsetFilterChanged(OffsetFilterChangedEventArgs offsetArgs)
        {
            // Selecting the current offset again is a no-op and raises no event, even if it comes
            // from the other kind of item.
            if (SelectedOffset != offsetArgs.Offset)
            {
                SelectedOffset = offsetArgs.Offset;
                // The match requires both the custom flag and the value, so a custom 5 and a fixed
                // 5 are different items. The result is null if nothing matches.
                SelectedItem = RootItem.Items.Where(offsetFilter => offsetFilter is OffsetFilterMenuItem && 
                                                    ((OffsetFilterMenuItem)offsetFilter).IsCustomOffset == offsetArgs.IsCustomOffset &&
                                                    ((OffsetFilterMenuItem)offsetFilter).Offset == offsetArgs.Offset).FirstOrDefault();
                if (offsetArgs.IsCustomOffset)
                {
                    // Only a custom choice writes the root caption. Choosing a fixed item leaves
                    // the caption unchanged here.
                    RootItem.Text = OffsetPrefix + offsetArgs.Offset.ToString(offsetFormatString);
                }
                else
                {
                    // Uses SetOffset rather than the Offset setter. This empties the custom item
                    // without calling back into this method.
                    customOffsetMenu.SetOffset(null);
                }
                if (OffsetFilterChanged != null)
                {
                    // Raised after SelectedOffset and SelectedItem are updated, so handlers see
                    // the new state.
                    OffsetFilterChanged(this, offsetArgs);
                }
            }
        }

        public void SelectOffsetFilter(double newOffset)
        {}
        internal void SelectDefaultOffsetFilter()
        {
            OnOffsetFilterChanged(new OffsetFilterChangedEventArgs(defaultOffset, false));
        }

        // SelectedItem has no meaning when the MenuItemData is not in a MenuItemContainer.
        private OffsetFilterMenuItem SelectedItemAsOffsetMenu
        {
            get
            {
                return (SelectedItem is OffsetFilterMenuItem) ? (SelectedItem as OffsetFilterMenuItem) : null;
            }
        }

    }

    public class OffsetFilterMenuItem : MenuItemData
    {
        private Action<OffsetFilterChangedEventArgs> selectOffset;
        private Action selectDefaultOffset;
        private double? offset;
        private string _offsetStr;

        public OffsetFilterMenuItem(Action<OffsetFilterChangedEventArgs> selectOffsetAction, Action selectDefaultOffsetAction)
        {
            this.selectOffset = selectOffsetAction;
            this.selectDefaultOffset = selectDefaultOffsetAction;
            this.UseExplicitValidation = true;
        }

        /// <summary>
        /// Clicking an item with no offset, such as an empty custom entry, is ignored.
        /// </summary>
        public override void OnClick()
        {
            if (offset.HasValue)
            {
                selectOffset(new OffsetFilterChangedEventArgs(offset.Value, this.IsCustomOffset));
            }
        }
        public double? Offset
        {
            get { return offset; }
            set
            {
                if (offset != value)
                {
                    // A value of zero or less is rejected: an error is set and the stored offset
                    // and notifications stay unchanged.
                    if (value != null && value <= 0)
                    {
                        // never set offset to <= 0
                        SetError("Offset", "Enter a positive value");
                        return;
                    }
                    // Rounded to three decimals, for example 1.23456 becomes 1.235. The comparison
                    // above runs before rounding.
                    offset = value.HasValue ? Math.Round(value.Value, 3) : value;
                    ClearError("Offset");
                    RaisePropertyChanged("Offset");
                    // Only the custom item pushes a selection when its value changes. A null value
                    // returns the menu to the default offset.
                    if (this.IsCustomOffset)
                    {
                        if (offset.HasValue)
                        {
                            selectOffset(new OffsetFilterChangedEventArgs(offset.Value, this.IsCustomOffset));
                        }
                        else
                        {
                            selectDefaultOffset();
                        }
                    }
                }
            }
        }
        private static PropertyChangedEventArgs OffsetChangedEventArgs = new PropertyChangedEventArgs("Offset");

        public string OffsetStr
        {
            get { return _offsetStr; }
            set
            {
                value = value.Trim();
                // An earlier parse error is cleared only when the text differs from the last text.
                if (_offsetStr != value)
                {
                    ClearError("OffsetStr");
                }
                _offsetStr = value;
                if (!string.IsNullOrEmpty(value))
                {
                    double newOffset;
                    // Parsed with the invariant culture. For example, "1,000.5" gives 1000.5 and
                    // "1e2" gives 100. Text that fails to parse leaves newOffset at 0, which the
                    // Offset setter rejects with the positive-value error.
                    double.TryParse(value, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
                    CultureInfo.InvariantCulture, out newOffset);
                    Offset = newOffset;
                }
                else
                {
                    // Empty text clears the offset. On the custom item, that selects the default
                    // offset.
                    Offset = null;
                }
                RaisePropertyChanged("OffsetStr");
            }
        }

        public void SetOffset(double? newOffset)
        {
            // Affects only the custom item. It skips the validation, rounding and selection
            // callback of the Offset setter, and leaves OffsetStr unchanged.
            if (this.IsCustomOffset)
            {
                offset = newOffset;
                RaisePropertyChanged("Offset");
            }
        }

        public bool IsCustomOffset { get; set; }

    }
    /// <summary>
    /// Carries the chosen offset and whether it came from the custom entry. Both values are fixed
    /// at construction.
    /// </summary>
    public class OffsetFilterChangedEventArgs : EventArgs
    {
        public OffsetFilterChangedEventArgs(double offset, bool isCustom)
        {
            Offset = offset;
            IsCustomOffset = isCustom;
        }
        public double Offset { get; private set; }
        public bool IsCustomOffset { get; private set; }
    }
}
