using System;
using System.Linq;

namespace Tellevex.Components
{
    /// <summary>
    /// The values of an enum type, in declaration order, e.g. to fill a settings combo box.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Values that share a number (aliases) are listed once.
        /// </summary>
        public static object[] GetValues(Type enumType)
        {
            return Enum.GetValues(enumType).Cast<object>().Distinct().ToArray();
        }
    }
}
