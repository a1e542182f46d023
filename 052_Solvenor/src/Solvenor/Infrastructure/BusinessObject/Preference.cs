using System;
using Solvenor.Commons.Constants;

namespace Solvenor.Infrastructure.BusinessObject
{
    /// <summary>
    /// Preference class to store user settings to persistence storage
    /// </summary>
    public class Preference
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Preference()
        {
        }

        private string _Name;
        /// <summary>
        /// Name of the preference this object contains
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        /// Stored as a number, so Version text that fails to parse becomes 0 and reads back as "0",
        /// never as the text given.
        /// </summary>
        private double _Version;
        /// <summary>
        /// Version number of the preference
        /// </summary>
        public string Version
        {
            get
            {
                return _Version.ToString();
            }
            set
            {
                // TryParse uses the current culture, so "1.5" written under one culture may not
                // parse under another and silently yields 0.
                double.TryParse(value, out _Version);
            }
        }

        private string _Value;
        /// <summary>
        /// Value of the preferences
        /// </summary>
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        private object _PreferenceObject;
        /// <summary>
        /// Holds the typed settings object this entry was read into; the shown code never sets it.
        /// </summary>
        public object PreferenceObject
        {
            get
            {
                return _PreferenceObject;
            }
            set
            {
                _PreferenceObject = value;
            }
        }
    }
}
