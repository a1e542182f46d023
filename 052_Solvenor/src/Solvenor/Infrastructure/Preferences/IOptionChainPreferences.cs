/*
 * Option chain preferences: a data object, default strategy, strike and expiration filters from
 * the StringValue-tagged enums, and SetIsDirty for in-place changes.
 */
using Solvenor.Commons.Enums;
using Solvenor.Infrastructure.Enums;

namespace Solvenor.Infrastructure.Preferences
{
    public interface IOptionChainPreferences : IPreferences
    {
        OptionChainPreferencesData PreferenceData { get; set; }
        OptionStrategy DefaultStrategy { get; set; }
        StrikeFilter DefaultStrikeFilter { get; set; }
        ExpirationDateFilter DefaultExpirationFilter { get; set; }

        void SetIsDirty();
    }
}
