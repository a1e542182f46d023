namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Formats a number for the order descriptions. The parameter names the decimals: its first
    /// digit the fewest, its second the most ("24D": 2 to 4 decimals, "150.5" → "150.50"). A
    /// value that is not a number throws (the callers show it blank).
    /// </summary>
    public static class NumericHelper
    {
        public static string Convert(string value, string parameter)
        {
            double number = double.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
            int minDecimals = 2, maxDecimals = 2;
            if (!string.IsNullOrEmpty(parameter) && parameter.Length >= 2 && char.IsDigit(parameter[0]) && char.IsDigit(parameter[1]))
            {
                minDecimals = parameter[0] - '0';
                maxDecimals = Math.Max(minDecimals, parameter[1] - '0');
            }
            string format = "#,##0" + (maxDecimals > 0 ? "." + new string('0', minDecimals) + new string('#', maxDecimals - minDecimals) : string.Empty);
            return number.ToString(format, CultureInfo.InvariantCulture);
        }

        public static string Convert(double value, string parameter)
        {
            return Convert(value.ToString("R", CultureInfo.InvariantCulture), parameter);
        }
    }
}
