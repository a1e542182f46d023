/*
 * Fixed list of chart time periods, each wrapped in a TimePeriodInfo, together with a check for
 * whether none of them is checked.
 */
using System.Collections.ObjectModel;
using Tellevex.AdvancedChart.Common.Enums;
using Tellevex.AdvancedChart.ViewModels;

namespace Tellevex.AdvancedChart.Models
{
    public class TimePeriodCollection : ObservableCollection<TimePeriodInfo>
    {
        /// <summary>
        /// The Add order sets the collection order, from five days up to Max.
        /// </summary>
        public TimePeriodCollection()
        {
            Add(new TimePeriodInfo(TimePeriodType.FiveDay));
            Add(new TimePeriodInfo(TimePeriodType.OneMonth));
            Add(new TimePeriodInfo(TimePeriodType.SixMonth));
            Add(new TimePeriodInfo(TimePeriodType.YearToDate));
            Add(new TimePeriodInfo(TimePeriodType.OneYear));
            Add(new TimePeriodInfo(TimePeriodType.TwoYear));
            Add(new TimePeriodInfo(TimePeriodType.FiveYear));
            Add(new TimePeriodInfo(TimePeriodType.TenYear));
            Add(new TimePeriodInfo(TimePeriodType.Max)); 
        }


        /// <summary>
        /// True when no entry is checked, which includes an empty collection. The loop stops at the
        /// first checked entry.
        /// </summary>
        public bool UnselectedAll
        {
            get
            {
                foreach (var timePeriods in this)
                {
                    if (timePeriods.IsChecked)
                        return false;
                }

                return true;
            }
        }
    }
}
