/*
 * Callback-based contract for reading, writing and deleting preferences: each call takes a
 * PreferenceRequest and reports through an onCompleted or onError delegate instead of a return
 * value.
 */
using System;

namespace Tellevex.Ralrivik.Commons.Services.Preferences
{
    public interface IPreferenceService
    {
        void GetPreferences(PreferenceRequest request, Action<PreferencesResponse> onCompleted, Action<PreferenceError> onError);

        void GetPreference(PreferenceRequest request, string name, Action<PreferenceValue> onCompleted, Action<PreferenceError> onError);

        void SetPreference(PreferenceRequest config, string name, string value, Action onCompleted, Action<PreferenceError> onError);

        /// <summary>
        /// Same as the overload above, plus a separate version string for the value being written.
        /// </summary>
        void SetPreference(PreferenceRequest config, string name, string value, string version, Action onCompleted, Action<PreferenceError> onError);

        void DeletePreference(PreferenceRequest config, string name, Action onCompleted, Action<PreferenceError> onError);
    }
}
