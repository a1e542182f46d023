/*
 * Parses a string of at least 12 digits, laid out as year (4 digits) and then month, day, hour and
 * minute (2 digits each), into a DateTime with zero seconds. It returns false for null, short or
 * non-digit input.
 */
using System;

namespace DorraNo.IxlaNex.API.News
{
    internal class DateTimeHelper
    {
        public static bool TryParse(string s, out DateTime dt)
        {
            dt = DateTime.MinValue;

            if (s == null)
                return false;

            if (s.Length < 12)
                return false;

            foreach (char c in s)
            {
                if (!Char.IsDigit(c))
                    return false;
            }

            // Digits after the twelfth are checked but ignored. An out-of-range field such as
            // month 13 makes the DateTime constructor throw instead of returning false.
            dt = new DateTime(
                Int32.Parse(s.Substring(0, 4)),
                Int32.Parse(s.Substring(4, 2)),
                Int32.Parse(s.Substring(6, 2)),
                Int32.Parse(s.Substring(8, 2)),
                Int32.Parse(s.Substring(10, 2)),
                0);

            return true;
        }
    }
}
