/*
 * Turns a single-character FSI code into tooltip text by exact, case-sensitive lookup in a fixed
 * table. Null, empty and unknown codes give an empty string. So does "N", whose table entry is
 * empty. Binding back throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Globalization;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Converters
{
    public class FSIToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Keys are single uppercase letters and digits; any lowercase code is absent and so maps
        /// to empty text.
        /// </summary>
        private static Dictionary<string, string> TextForFSICode = new Dictionary<string, string>{
            {"N", string.Empty},
            {"D", "D - Deficient:  Issuer failed to meet NASDAQ continued listing requirements"},
            {"E", "E - Delinquent:  Issuer missed regulatory filing deadline"},
            {"Q","Q - Bankrupt:  Issuer has filed for bankruptcy"},
            {"G", "G - Deficient and bankrupt"},
            {"H", "H - Deficient and delinquent"},
            {"J", "J - Delinquent and bankrupt"},
            {"K", "K - Deficient, delinquent, and bankrupt"},
            {"S","S - Suspended pending delisting"},
            {"0","0 - Not bankrupt, not below continued listing standards, and not late filing"},
            {"1","1 - Bankrupt"},
            {"2","2 - Below continuing listing standards"},
            {"3","3 - Bankrupt and below continuing listing standards"},
            {"4","4 - Late filing"},
            {"5","5 - Bankrupt and late filing"},
            {"6","6 - Below continuing listing standards and late filing"},
            {"7","7 - Bankrupt, below continuing listing standards, and late filing"}
        };
        #region IValueConverter Members

        /// <summary>
        /// Converts FSI Code to more descriptive text
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string fsiCode = value as string;
            if (string.IsNullOrEmpty(fsiCode))
                return string.Empty;

            // Checked first because the dictionary indexer throws on a missing key.
            if (!TextForFSICode.ContainsKey(fsiCode))
                return string.Empty;

            return TextForFSICode[fsiCode];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
