/*
 * Signals that a control template lacks a required named part. The part-name constructors build
 * the message "Required TemplatePart: {name}, not found.", and the parameterless one keeps the
 * base message.
 */
using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class TemplatePartNotFoundException : Exception
    {
        public TemplatePartNotFoundException()
        {
        }

        public TemplatePartNotFoundException(string partName)
            : base(CreateErrorMessage(partName))
        {
        }

        public TemplatePartNotFoundException(string partName, Exception inner)
            : base(CreateErrorMessage(partName), inner)
        {
        }

        private static string CreateErrorMessage(string partName)
        {
            return string.Format("Required TemplatePart: {0}, not found.", partName);
        }
    }
}
