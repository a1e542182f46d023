namespace Solvenor.Infrastructure.Preferences
{
    /// <summary>
    /// System display and layout settings; user agreement and welcome window are stored as doubles,
    /// not flags, so they hold a numeric value rather than shown or hidden.
    /// </summary>
    public partial interface ISystemPreferences : IPreferences
    {
    }
}
