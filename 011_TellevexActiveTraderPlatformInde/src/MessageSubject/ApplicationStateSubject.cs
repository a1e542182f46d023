namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>
    /// The purpose of this enum is to find out what subjects are being published by the <see cref="ApplicationState"/> class.
    /// It provides a nice pattern for broadcasting subjects as well as subscribing to them.
    /// Every time a new sequence of application startup actions needs to be broadcasted, a new key should be added to the ApplicationState
    /// Subjects dictionary and then the subject can be subscribed to and broadcast as well.
    /// </summary>
    public enum ApplicationStateSubject
    {
        /// <summary>
        /// Members carry implicit values from zero in declaration order; inserting one shifts every
        /// later value, so append new subjects at the end.
        /// </summary>
        UserSessionInitialized,
        UserSessionFinalized,
        LoginComplete,
        LoginFailed,
        LoginRequired,
        LoginReConnected,
        LogoutComplete,
        /// <summary>
        /// Begin and end subjects come in pairs; subscribers waiting for an end should also see its
        /// begin.
        /// </summary>
        StartSequenceBegin,
        StartSequenceEnd,
        CloseSequenceBegin,
        CloseSequenceEnd,
        ShellLoadBegin,
        ShellLoadComplete,
        ShellClosed,
        // Events published or awaited under these names that no member above stands for.
        Disconnected,
        BookClosed,
        UIStateChange,
        LanguageChanged,
        concurrentSessionDetectedMsg,
        putOnHoldMsq,
        // The names the publishers and subscribers use for the events declared above.
        LoginCompleted = LoginComplete,
        Login = LoginReConnected,
        ReConnect = LoginReConnected,
        DratefenServiceReconnectReady = LoginReConnected,
        Connected = LoginReConnected,
        AppSessionExtend = LoginReConnected,
        LogOut = LogoutComplete,
        Logout = LogoutComplete,
        LoggedOut = LogoutComplete,
        User_SignedOut = LogoutComplete,
        ApplicationExit = ShellClosed,
        ExitRequested = ShellClosed,
        Closed = ShellClosed,
        sessionExpiryMsg = LoginRequired,
        Redisplay_Login_Dialog = LoginRequired,
        Invalid = LoginRequired,
        sessionInitializationCompleteMsg = UserSessionInitialized,
        Reset = UserSessionFinalized,
        ShutdownCompleted = CloseSequenceEnd,
    }
}
