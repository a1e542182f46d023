/*
 * Builds the option-type menu, with one item for each Puts, Calls or All entry in the given list,
 * and preselects the type stored as the default strategy. Clicking an item calls back into
 * OnOptionTypeChanged, which updates SelectedItem and then raises OptionTypeChanged. Both
 * SelectOptionType overloads go through the same path by clicking the matching item.
 */
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public class OptionTypeMenuItems : OptionChainMenuItems
    {
        public OptionTypeMenuItems(IOptionChainPreferences optionChainPreferences, List<OptionTypes> optionTypeList)
        {
            var defaultStrategy = optionChainPreferences.DefaultStrategy;
            // The stored integer is read as an OptionTypes value; any number with no matching
            // member falls back to Puts.
            defaultStrategy = Enum.IsDefined(typeof(OptionTypes), defaultStrategy)
                ? defaultStrategy
                : (int)OptionTypes.Puts;

            // Items follow the list's order. Other values add nothing, and a repeated value adds a
            // second identical item.
            foreach (var optionTypes in optionTypeList)
            {
                if (optionTypes == OptionTypes.Puts)
                {
                    RootItem.Items.Add(new OptionTypeMenuItem(this.OnOptionTypeChanged)
                    {
                        Text = OptionTypes.Puts.GetStringValue(),
                        MenuOptionTypes = OptionTypes.Puts
                    });
                }
                else if (optionTypes == OptionTypes.Calls)
                {

                    RootItem.Items.Add(new OptionTypeMenuItem(this.OnOptionTypeChanged)
                    {
                        Text = OptionTypes.Calls.GetStringValue(),
                        MenuOptionTypes = OptionTypes.Calls
                    });
                }
                else if (optionTypes == OptionTypes.All)
                {
                    RootItem.Items.Add(new OptionTypeMenuItem(this.OnOptionTypeChanged)
                    {
                        Text = OptionTypes.All.GetStringValue(),
                        MenuOptionTypes = OptionTypes.All
                    });
                }
            }
            // This is null when the default type is not in the list. Setting it here does not
            // raise OptionTypeChanged.
            SelectedItem = RootItem.Items.Where(optionType => optionType is OptionTypeMenuItem && ((OptionTypeMenuItem)optionType).MenuOptionTypes == (OptionTypes)defaultStrategy).FirstOrDefault();

        }
        public void SelectOptionType(OptionTypes optionType)
        {
            // The type must be in the menu; otherwise FirstOrDefault yields null and the OnClick
            // call throws.
            RootItem.Items.Where(optionTypeItem => optionTypeItem is OptionTypeMenuItem && ((OptionTypeMenuItem)optionTypeItem).MenuOptionTypes == optionType).FirstOrDefault().OnClick();
        }

        public void SelectOptionType(string optionType)
        {
            // Matches the enum member name exactly and case-sensitively, e.g. "Calls", not
            // "calls".
            RootItem.Items.Where(optionTypeItem => optionTypeItem is OptionTypeMenuItem && ((OptionTypeMenuItem)optionTypeItem).MenuOptionTypes.ToString() == optionType).FirstOrDefault().OnClick();
        }

        public event EventHandler<OptionTypeChangedEventArgs> OptionTypeChanged;

        public void OnOptionTypeChanged(OptionTypeChangedEventArgs optionTypeChangedEventArgs)
        {
            // Selection is updated before the event fires, so handlers already see the new
            // SelectedItem.
            SelectedItem = RootItem.Items.Where(optionType => optionType is OptionTypeMenuItem && ((OptionTypeMenuItem)optionType).MenuOptionTypes == optionTypeChangedEventArgs.SelectedOptionType).FirstOrDefault();
            if (this.OptionTypeChanged != null)
            {
                OptionTypeChanged(this, optionTypeChangedEventArgs);
            }
        }
    }

    public class OptionTypeMenuItem : MenuItemData
    {
        private Action<OptionTypeChangedEventArgs> selectOptionType;
        public OptionTypeMenuItem(Action<OptionTypeChangedEventArgs> selectOptionType)
        {
            this.selectOptionType = selectOptionType;
        }

        public override void OnClick()
        {
            // Reports this item's own type through the callback supplied at construction.
            selectOptionType(new OptionTypeChangedEventArgs(this.MenuOptionTypes));
        }
        public OptionTypes MenuOptionTypes
        {
            get;
            set;
        }
    }

    public class OptionTypeChangedEventArgs : EventArgs
    {
        public OptionTypeChangedEventArgs(OptionTypes optionType)
        {
            SelectedOptionType = optionType;
        }

        public OptionTypes SelectedOptionType { get; private set; }
    }
}
