/*
 * Plain data carriers for a preferences service: a request naming application, endpoint and
 * version; a response wrapping a name-to-value dictionary; a value pairing version text with its
 * content; and an error holding a message.
 */
using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Services.Preferences
{
    public class PreferenceError
    {
        public PreferenceError(string message)
        {
            Message = message;
        }

        public string Message { set; get; }
    }


    public class PreferenceRequest
    {

        public string ApplicationName { get; set; }

        public string EndPoint { get; set; }

        public string Version { get; set; }
    }


    public class PreferencesResponse
    {
        /// <summary>
        /// Readonly fixes only the reference; entries can still be added, replaced or removed
        /// through Preferences, and changes the caller makes to the passed dictionary show up here.
        /// </summary>
        private readonly IDictionary<string, PreferenceValue> _preferences;

        public IDictionary<string, PreferenceValue> Preferences { get { return _preferences; } }

        public PreferencesResponse(IDictionary<string, PreferenceValue> preferences)
        {
            _preferences = preferences;
        }
    }

    public class PreferenceValue
    {
        public string Version { get; set; }

        public string Value { get; set; }

        public PreferenceValue(string version, string value)
        {
            Version = version;
            Value = value;
        }

    }
}
