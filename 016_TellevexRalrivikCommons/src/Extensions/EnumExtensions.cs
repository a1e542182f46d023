using System;
using System.Reflection;
using Tellevex.Ralrivik.Commons.Attributes;

namespace Tellevex.Ralrivik.Commons.Extensions
{
    /// <summary>
    /// useful extension methods for enums
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Gets the text of the member's <see cref="EnumDescriptionAttribute"/>.
        /// </summary>
        /// <param name="value">enum value</param>
        /// <returns>the description, or an empty string when the member has none</returns>
        public static string GetDescription(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // A value can stand under more than one name; the first of its names that has a
            // description gives it.
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (Equals(field.GetValue(null), value))
                {
                    var attribute = (EnumDescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(EnumDescriptionAttribute));
                    if (attribute != null)
                    {
                        return attribute.Description;
                    }
                }
            }

            return string.Empty;
        }
    }
}
