/*
 * Converts between account type IDs and display labels using one fixed ID-to-label table, in both
 * binding directions. Convert accepts an int or a numeric string and goes through FromID;
 * ConvertBack goes through FromText.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class AccountTypeConverter : IValueConverter
    {
        #region Fields 
        static Dictionary<int, string> idList = new Dictionary<int, string>
        {
             { 0, "DVP / RVP" }
            ,{ 1, "Cash" }
            ,{ 2, "Margin" }
            ,{ 3, "Short" }
            ,{ 4, "Legal" }
            ,{ 5, "Restricted Securities" }
            ,{ 6, "Financing" }
            ,{ 7, "Partially Called Bonds" }
            ,{ 8, "When Issued Securites" }
            ,{ 9, "Dividend Interest / Disbursement" }
        };

        #endregion

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Kept only when the value is null.
            string retVal = "--";

            if (value != null)
            {
                // Stays -1 for values that are neither int nor string, so a long 2 yields the
                // label for -1, which is "-1".
                int valInt = -1;
                if(value is int)
                {
                    valInt = (int)value;
                }
                else if(value is string)
                {
                    int.TryParse((string)value, out valInt);
                }

                retVal = FromID(valInt);
            }

            return retVal;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                return DependencyProperty.UnsetValue;

            return FromText((string)value);
        }
        /// <summary>
        /// IDs missing from the table come back as their number in text, e.g. 42 gives "42".
        /// </summary>
        public static string FromID(int acctTypeID)
        {
            string retVal;
            if (!idList.TryGetValue(acctTypeID, out retVal))
            {
                retVal = acctTypeID.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Matches the label exactly and case-sensitively; the cast to int? makes FirstOrDefault
        /// return null rather than 0 on no match, so a miss is not confused with ID 0. Unmatched
        /// text gives -1, including numbers that FromID produced for unknown IDs.
        /// </summary>
        public static int FromText(string acctTypeText)
        {
            int? retVal = idList
                .Where(kvp => kvp.Value == acctTypeText)
                .Select(kvp => (int?)kvp.Key)
                .FirstOrDefault();
            if (!retVal.HasValue)
            {
                retVal = -1;
            }

            return retVal.Value;
        }
        #endregion
    }
}
