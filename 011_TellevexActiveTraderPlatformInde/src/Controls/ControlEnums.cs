namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    /// <summary>
    /// The visual state of an ATFlagIconButton.
    /// </summary>
    public enum FlagIconState
    {
        Default,
        Highlighted,
        Critical
    }

    /// <summary>
    /// Where a MarkerItem's indicator points.
    /// </summary>
    public enum MarkerOrientation
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// The buttons a message or input dialog shows.
    /// </summary>
    public enum MessageButtonType
    {
        OK,
        OkCancel,
        YesNo,
        SaveCancel,
        CLOSE,
        // The names callers use for the members above.
        Ok = OK,
        Yes = YesNo
    }

    /// <summary>
    /// The icon an ATMessageWindow shows beside its message.
    /// </summary>
    public enum MessageIconType
    {
        None,
        Information,
        Warning,
        Error,
        // The names callers use for the members above.
        NoIcon = None,
        INFORMATION = Information,
        Info = Information,
        Exclamation = Warning,
        Critical = Error
    }
}
