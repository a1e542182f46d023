namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Behaviors
{
    /// <summary>
    /// The corner of the target from which an action menu prefers to open
    /// (ActionMenuChooserBehavior.PreferredMenuDirection).
    /// </summary>
    public enum MenuDirection
    {
        PopsFromAnyDirection,
        PopsFromTopLeft,
        PopsFromTopRight,
        PopsFromBottomLeft,
        PopsFromBottomRight
    }

    /// <summary>
    /// Where an action menu fits inside the application window: one of the four corners, every
    /// corner, none, or the axis along which it does not fit.
    /// </summary>
    public enum FitInAppBoundingEdgeType
    {
        AllTypesFit,
        NoFitOptions,
        VerticalFitProblem,
        HorizontalFitProblem,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
