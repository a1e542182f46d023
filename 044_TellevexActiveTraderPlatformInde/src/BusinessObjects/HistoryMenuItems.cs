/*
 * Builds the history view's date-range filter menu from a given current date. A single header
 * item's caption mirrors the selection, and its children are the last 10, 30, 60 and 90 days, the
 * nine calendar quarters before the current one, and a Custom entry. Each range item holds a
 * callback to OnHistoryMenuChanged, so a click packs its caption and dates into event args, the
 * matching item becomes SelectedItem, and DateFilterChanged notifies subscribers. Items are looked
 * up again by caption, so captions act as keys.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands;
using Tellevex.Kali.Common.PAL;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// IDate Range Filter Menu Items
    /// </summary>
    public class HistoryMenuItems : ObservableObject, IDisposable
    {
        #region Constants and Static Fields

        private const string LastThirtyDaysCaption = @"Last 30 Days";
        private const string LastTenDaysCaption = @"Last 10 Days";
        private const string LastSixtyDaysCaption = @"Last 60 Days";
        private const string LastNintyDaysCaption = @"Last 90 Days";
        private const string CustomCaption = @"Custom";
        /// <summary>
        /// One cached args instance is reused for every SelectedItem notification.
        /// </summary>
        private static readonly PropertyChangedEventArgs SelectedItemEventArgs = new PropertyChangedEventArgs("SelectedItem");

        #endregion

        #region Fields

        private MenuItemData _selectedItem;
        private ICommand _menuItemClickCommand;

        #endregion

        #region Constructors

        public HistoryMenuItems(DateTime currentDate)
        {
            Items = new ObservableCollection<MenuItemData>();

            // The header is the only top-level entry; every choice lives in its Items, and its
            // Text is rewritten to the selected caption.
            Items.Add(RootItem = new MenuItemData { IsHeader = true, Text = @"ALL DATES" });

            // Maps the month to a quarter from 1 to 4, e.g. month 5 gives (4 / 3) + 1 = 2 by
            // integer division.
            var quarter = ((currentDate.Month - 1) / 3) + 1;
            // Number of past quarters listed.
            const int pastQuarterCount = 9;

            var year = currentDate.Year;

            // Each range starts N days before the current date and ends on it, with .Date dropping
            // the time of day from both bounds.
            RootItem.Items.Add(new HistoryMenuItem(OnHistoryMenuChanged) { Text = LastTenDaysCaption, StartDate = currentDate.AddDays(-10).Date, EndDate = currentDate.Date });
            RootItem.Items.Add(new HistoryMenuItem(OnHistoryMenuChanged) { Text = LastThirtyDaysCaption, StartDate = currentDate.AddDays(-30).Date, EndDate = currentDate.Date });
            RootItem.Items.Add(new HistoryMenuItem(OnHistoryMenuChanged) { Text = LastSixtyDaysCaption, StartDate = currentDate.AddDays(-60).Date, EndDate = currentDate.Date });
            RootItem.Items.Add(new HistoryMenuItem(OnHistoryMenuChanged) { Text = LastNintyDaysCaption, StartDate = currentDate.AddDays(-90).Date, EndDate = currentDate.Date });
            RootItem.Items.Add(new MenuItemData { IsSeparator = true });

            // The quarter list begins with the quarter before the current one; in quarter 1 that
            // wraps to quarter 4 of the previous year.
            var iQuarter = quarter - 1;
            if (iQuarter == 0)
            {
                iQuarter = 4;
                year--;
            }

            for (var quartersLeft = pastQuarterCount; quartersLeft > 0; quartersLeft--)
            {
                // First month of the quarter, e.g. quarter 3 gives 3 * 3 - 2 = 7.
                var startDate = new DateTime(year, ((3 * iQuarter) - 2), 1);
                DateTime endDate;

                if (iQuarter == 4)
                {
                    // Quarter 4 ends on day 31 of month 12 directly, since the general rule below
                    // would ask for month 13.
                    endDate = new DateTime(year, 3 * iQuarter, 31);
                }
                else
                {
                    // The day before the first of the next quarter, e.g. quarter 2 takes day 1 of
                    // month 7 and steps back to the last day of month 6.
                    endDate = new DateTime(year, (3 * iQuarter) + 1, 1).AddDays(-1);
                }

                // The caption, such as "Q2-" followed by the year, is also the key that
                // SelectHistoryMenuItem and OnHistoryMenuChanged match on.
                RootItem.Items.Add(new HistoryMenuItem(OnHistoryMenuChanged) { Text = string.Format(@"Q{0}-{1}", iQuarter, year), StartDate = startDate.Date, EndDate = endDate.Date });

                // Steps back one quarter per pass; with current month 5 the nine entries are
                // quarter 1 of this year, then quarters 4 to 1 of each of the two prior years.
                if (--iQuarter == 0)
                {
                    iQuarter = 4;
                    year--;
                }
            }

            RootItem.Items.Add(new MenuItemData { IsSeparator = true });
            // Custom starts with both dates at DateTime.MinValue and is left with a single
            // "DateRange" child in place of any existing children.
            RootItem.Items.Add(CustomDateRange = new HistoryMenuItem(OnHistoryMenuChanged) { Text = CustomCaption, StartDate = DateTime.MinValue, EndDate = DateTime.MinValue });
            CustomDateRange.Items.Clear();
            CustomDateRange.Items.Add(new MenuItemData { Text = "DateRange" });

            // Assigned directly rather than through OnClick, so DateFilterChanged does not fire
            // here.
            SelectedItem = GetDefaultDateFilter();

            _menuItemClickCommand = new MenuItemClickedCommand();
        }

        #endregion

        #region Properties

        public ObservableCollection<MenuItemData> Items { get; private set; }

        public MenuItemData RootItem { get; private set; }

        public MenuItemData SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;

                    // A null selection leaves the header showing its previous caption.
                    if (_selectedItem != null)
                    {
                        RootItem.Text = _selectedItem.Text;
                    }

                    RaisePropertyChanged(SelectedItemEventArgs);
                }
            }
        }

        public ICommand MenuItemClickCommand
        {
            get { return _menuItemClickCommand; }
        }

        public HistoryMenuItem CustomDateRange { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// The text must equal an existing range caption; with no match FirstOrDefault returns null
        /// and the OnClick call throws.
        /// </summary>
        public void SelectHistoryMenuItem(string text)
        {
            RootItem.Items.Where(dateFilterItem => dateFilterItem is HistoryMenuItem && dateFilterItem.Text == text).FirstOrDefault().OnClick();
        }

        public void ResetDateFilter()
        {
            // Goes through OnClick like a user click, so unlike the constructor's default
            // selection it raises DateFilterChanged.
            RootItem.Items.Where(dateFilterItem => dateFilterItem is HistoryMenuItem && dateFilterItem.Text == LastThirtyDaysCaption).FirstOrDefault().OnClick();
        }

        #endregion

        #region Events

        public event EventHandler<HistoryMenuChangedEventArgs> DateFilterChanged;

        #endregion

        #region Event Handlers

        public void OnHistoryMenuChanged(HistoryMenuChangedEventArgs historyMenuChangedEventArgs)
        {
            // Selection is updated before the event fires, so handlers already see the new
            // SelectedItem; with duplicate captions the first match wins.
            SelectedItem = RootItem.Items.Where(dateFilter => dateFilter is HistoryMenuItem && dateFilter.Text == historyMenuChangedEventArgs.SelectedMenuText).FirstOrDefault();

            if (DateFilterChanged != null)
            {
                DateFilterChanged(this, historyMenuChangedEventArgs);
            }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            // Only drops the command reference; MenuItemClickCommand returns null afterwards.
            _menuItemClickCommand = null;
        }

        #endregion

        #region Helper Methods

        public MenuItemData GetDefaultDateFilter()
        {
            // FirstOrDefault stops at the second child, Last 30 Days, so the entries after it are
            // never compared.
            return RootItem.Items.Where(dateFilter => dateFilter.Text.Equals(LastThirtyDaysCaption)).FirstOrDefault();
        }

        #endregion
    }

    public class HistoryMenuItem : MenuItemData
    {
        private Action<HistoryMenuChangedEventArgs> selectDateFilter;

        public HistoryMenuItem(Action<HistoryMenuChangedEventArgs> selectDateFilterAction)
        {
            selectDateFilter = selectDateFilterAction;
        }

        public string Header { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public override void OnClick()
        {
            // For the Custom entry these are DateTime.MinValue unless StartDate and EndDate have
            // been set on CustomDateRange.
            selectDateFilter(new HistoryMenuChangedEventArgs(Text, StartDate, EndDate));
        }
    }

    public class HistoryMenuChangedEventArgs : EventArgs
    {
        public HistoryMenuChangedEventArgs(string text, DateTime startDate, DateTime endDate)
        {
            SelectedMenuText = text;
            StartDate = startDate;
            EndDate = endDate;
        }
        public string SelectedMenuText { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
