/*
 * Attaches a display string to any code element; the option strategy and filter enums use it to
 * give each member readable text.
 */
using System;

namespace Solvenor.Commons.Attributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class StringValueAttribute : Attribute
    {
        private readonly string value;

        // This is a positional argument
        public StringValueAttribute(string value)
        {
            this.value = value;
        }

        public string Value
        {
            get { return value; }
        }
    }
}
