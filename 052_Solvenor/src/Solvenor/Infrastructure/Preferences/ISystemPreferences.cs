/*
 * Declares the system settings. SystemPreferences implements each one with a setter that raises
 * IsDirty only on a real change, and its LayoutSaveSetting reads as LayoutDoNotSave when unset.
 */
namespace Solvenor.Infrastructure.Preferences
{
    public partial interface ISystemPreferences : IPreferences
    {
        string Color { get; set; }
        string Layout { get; set; }
        int InactiveInterval { get; set; }
        string Price { get; set; }
        decimal Scale { get; set; }
        bool Ticker { get; set; }
        double UserAgreement { get; set; }
        double WelcomeWindow { get; set; }
        bool IsLeftPanelExpanded { get; set; }
        bool IsRightPanelExpanded { get; set; }
        string LayoutSaveSetting { get; set; }
    }
}
