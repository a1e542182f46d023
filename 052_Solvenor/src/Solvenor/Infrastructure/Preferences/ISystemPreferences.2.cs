namespace Solvenor.Infrastructure.Preferences
{
    /// <summary>
    /// System display and layout settings; user agreement and welcome window are stored as doubles,
    /// not flags, so they hold a numeric value rather than shown or hidden.
    /// </summary>
    public interface ISystemPreferences : IPreferences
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
