using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.ValidationHandler
{
    /// <summary>
    /// Records the broken validation rules of a view model, one message per property.
    /// </summary>
    public class ValidationHandler
    {
        private readonly Dictionary<string, string> _brokenRules = new Dictionary<string, string>();

        /// <summary>
        /// Checks a rule for a property. A rule that holds clears the property's message, a broken
        /// one records the message, so the last check of a property decides what is shown.
        /// </summary>
        /// <param name="property">property the rule belongs to</param>
        /// <param name="message">message shown while the rule is broken</param>
        /// <param name="rule">the rule; true when the value is valid</param>
        /// <returns>the rule's result</returns>
        public bool ValidateRule(string property, string message, Func<bool> rule)
        {
            bool valid = rule();
            lock (_brokenRules)
            {
                if (valid)
                {
                    _brokenRules.Remove(property);
                }
                else
                {
                    _brokenRules[property] = message;
                }
            }

            return valid;
        }

        /// <summary>
        /// Gets the message of the property's broken rule, or null when none is broken.
        /// </summary>
        /// <param name="property">property name</param>
        /// <returns>the message or null</returns>
        public string GetError(string property)
        {
            string message;
            lock (_brokenRules)
            {
                return property != null && _brokenRules.TryGetValue(property, out message) ? message : null;
            }
        }

        /// <summary>
        /// Gets the messages of all broken rules, one a line, or null when none is broken.
        /// </summary>
        /// <returns>the messages or null</returns>
        public string GetErrors()
        {
            lock (_brokenRules)
            {
                return _brokenRules.Count == 0 ? null : string.Join(Environment.NewLine, _brokenRules.Values);
            }
        }
    }
}
