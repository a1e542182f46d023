/*
 * Orders preferences hold one data object, with SetIsDirty for in-place changes.
 */
namespace Solvenor.Infrastructure.Preferences
{
    public interface IOrdersPreferences : IPreferences
    {
        OrdersPreferencesData PreferenceData { get; set; }

        void SetIsDirty();
    }
}
