/*
 * Turns a preferences object's data into text and back; WatchListPreferencesSerializer implements
 * it.
 */
namespace Solvenor.Infrastructure.Preferences
{
    public interface IPreferenceDataSerializer
    {
        string GetSerializedText(IPreferences prefData);

        void UpdateFromSerializedText(IPreferences prefData, string serializedText);
    }
}
