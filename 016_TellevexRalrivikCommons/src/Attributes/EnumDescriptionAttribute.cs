using System;

namespace Tellevex.Ralrivik.Commons.Attributes
{
    /// <summary>
    /// Gives an enum member the text shown for it to the user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumDescriptionAttribute : Attribute
    {
        public EnumDescriptionAttribute(string description)
        {
            Description = description;
        }

        /// <summary>
        /// Gets the display text.
        /// </summary>
        public string Description { get; private set; }
    }
}
