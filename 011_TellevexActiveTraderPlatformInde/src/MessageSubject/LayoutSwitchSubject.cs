namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>
    /// This enum is defined to wrap and encapsulate the Subject values related to the Layout Switch. 
    /// </summary>
    public enum LayoutSwitchSubject
    {
        /// <summary>
        /// Subject is used to publish the Layout Switch start.
        /// </summary>
        ShellLayoutSwitchStart,

        /// <summary>
        /// Subject is used to publish the Layout Switch End.
        /// </summary>
        ShellLayoutSwitchEnd,

        // The names the publishers and subscribers use for the same two events.
        In = ShellLayoutSwitchStart,
        Out = ShellLayoutSwitchEnd,

    }
}
