namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>The view names an OmnitureSubject reports as its SourceViewname.</summary>
    public static class SourceView
    {
        public const string SettingsContainerView = "SettingsContainerView";
    }

    /// <summary>The actions an OmnitureSubject reports as its TargetAction.</summary>
    public static class OmnitureTargetAction
    {
        public const string Skip_Confirm = "Skip_Confirm";
        public const string Skip_Preview = "Skip_Preview";
    }
}
