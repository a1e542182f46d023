using System;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using System.Linq;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// Options menu items for the Expiration Filter dropdown
    /// </summary>
    public class ExpirationFilterMenuItems : OptionChainMenuItems
    {
        /// <summary>
        /// Initializes a new instance of the ExpirationFilterMenuItems class.
        /// </summary>
        /// 
        /// <param name="optionChainPreferences">
        /// Object containing the user preferences for the option chain grid
        /// </param>
        public ExpirationFilterMenuItems(IOptionChainPreferences optionChainPreferences)
        {
            // The preference is stored as a plain int, so it may not match any
            // ExpirationDateFilter member.
            int expirationFilterVal = optionChainPreferences.DefaultExpirationFilter;
            // A stored number with no matching enum member falls back to Next3Months rather than
            // failing.
            ExpirationDateFilter defaultExpiration =
                (Enum.IsDefined(typeof(ExpirationDateFilter), expirationFilterVal) == true ? (ExpirationDateFilter)expirationFilterVal : ExpirationDateFilter.Next3Months);

            // Each option calls back into OnExpirationFilterChanged, so a click updates this menu
            // and raises its event. The order of these Add calls is the order shown in the
            // dropdown.
            RootItem.Items.Add(new ExpirationFilterMenuItem(OnExpirationFilterChanged)
                { Text = "No Expirations", MenuOptionExpiration = ExpirationDateFilter.NoExpirations });
            RootItem.Items.Add(new ExpirationFilterMenuItem(OnExpirationFilterChanged)
                { Text = "Next 3 Months", MenuOptionExpiration = ExpirationDateFilter.Next3Months });
            RootItem.Items.Add(new ExpirationFilterMenuItem(OnExpirationFilterChanged)
                { Text = "Next 9 Months", MenuOptionExpiration = ExpirationDateFilter.Next9Months });
            RootItem.Items.Add(new ExpirationFilterMenuItem(OnExpirationFilterChanged)
                { Text = "After 9 Months", MenuOptionExpiration = ExpirationDateFilter.After9Months });
            RootItem.Items.Add(new ExpirationFilterMenuItem(OnExpirationFilterChanged)
                { Text = "All Expirations", MenuOptionExpiration = ExpirationDateFilter.All });
            // The default is chosen only after all options exist. It goes through the SelectedItem
            // setter so the header text shows the default label. ExpirationFilterChanged is not
            // raised during construction.
            SelectedItem = RootItem.Items.Where(expirationFilter => (expirationFilter is ExpirationFilterMenuItem && (expirationFilter as ExpirationFilterMenuItem).MenuOptionExpiration == defaultExpiration)).FirstOrDefault()
                ?? RootItem.Items.Where(expirationFilter => (expirationFilter is ExpirationFilterMenuItem && (expirationFilter as ExpirationFilterMenuItem).MenuOptionExpiration == ExpirationDateFilter.Next3Months)).FirstOrDefault();
        }

        /// <summary>
        /// Given an expiration date, performs an OnClick() operation on the corresponding item.
        /// </summary>
        /// 
        /// <param name="expiration">
        /// Expiration Date filter
        /// </param>
        /// 
        public void SelectExpiration(ExpirationDateFilter expiration)
        {
            // This goes through OnClick, so selecting from code updates the selection and raises
            // ExpirationFilterChanged exactly as a user click does.
            RootItem.Items.Where(expirationItem => (expirationItem is ExpirationFilterMenuItem && (expirationItem as ExpirationFilterMenuItem).MenuOptionExpiration == expiration)).FirstOrDefault().OnClick();
        }

        /// <summary>
        /// Given an expiration date in string format, access menu item with respect to that format and performs an OnClick().
        /// </summary>
        /// 
        /// <param name="expiration">
        /// Date In String Format
        /// </param>
        /// 
        public void SelectExpiration(string expiration)
        {
            // The string is compared with the enum member name, such as "Next9Months", not with
            // the menu text "Next 9 Months". The comparison is case-sensitive.
            RootItem.Items.Where(expirationItem => (expirationItem is ExpirationFilterMenuItem && (expirationItem as ExpirationFilterMenuItem).MenuOptionExpiration.ToString() == expiration)).FirstOrDefault().OnClick();
        }

        /// <summary>
        /// Event raised after the filter changes
        /// </summary>
        public event EventHandler<ExpirationFilterChangedEventArgs> ExpirationFilterChanged;

        /// <summary>
        /// Executes after Expiration Filter Changed event is raised.
        /// </summary>
        /// 
        /// <param name="expirationFilterChangedEventArgs">
        /// Object containing expiration date value.
        /// </param>
        /// 
        public void OnExpirationFilterChanged(ExpirationFilterChangedEventArgs expirationFilterChangedEventArgs)
        {
            // The selection is updated before the event is raised, so handlers that read
            // SelectedItem already see the new choice.
            SelectedItem = RootItem.Items.Where(expirationFilter => (expirationFilter is ExpirationFilterMenuItem && (expirationFilter as ExpirationFilterMenuItem).MenuOptionExpiration == (expirationFilterChangedEventArgs as ExpirationFilterChangedEventArgs).SelectedExpiration)).FirstOrDefault();

            // The event has no subscribers until someone attaches a handler, so it is raised only
            // when a handler exists.
            if (ExpirationFilterChanged != null)
            {
                ExpirationFilterChanged (this, expirationFilterChangedEventArgs);
            }
        }
    }

    /// <summary>
    /// Representation of a single radiobutton item in the expiration filter dropdown
    /// </summary>
    public class ExpirationFilterMenuItem : MenuItemData
    {
        private readonly Action<ExpirationFilterChangedEventArgs> selectExpiration;

        /// <summary>
        /// The action passed in receives the event args for this option. ExpirationFilterMenuItems
        /// passes its own OnExpirationFilterChanged here.
        /// </summary>
        public ExpirationFilterMenuItem(Action<ExpirationFilterChangedEventArgs> selectExpirationAction)
        {
            selectExpiration = selectExpirationAction;
        }

        /// <summary>
        /// The value the item represents
        /// </summary>
        public ExpirationDateFilter MenuOptionExpiration { get; set; }

        public override void OnClick()
        {
            // A new args object is created on every click, carrying this option's filter value.
            selectExpiration(new ExpirationFilterChangedEventArgs(MenuOptionExpiration));
        }
    }

    /// <summary>
    /// Essentially just a data holder for the single value for the expiration filter
    /// </summary>
    public class ExpirationFilterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ExpirationFilterChangedEventArgs class.
        /// </summary>
        /// 
        /// <param name="expiration">
        /// Expiration Date Filter
        /// </param>
        /// 
        public ExpirationFilterChangedEventArgs(ExpirationDateFilter expiration)
        {
            SelectedExpiration = expiration;
        }

        public ExpirationDateFilter SelectedExpiration { get; private set; }
    }
}
