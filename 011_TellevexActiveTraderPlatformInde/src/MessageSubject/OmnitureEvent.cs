using System.ComponentModel;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MessageSubject
{
    /// <summary>
    /// This enum is defined to wrap and encapsulate the tracked user action events. 
    /// </summary>
    public enum OmnitureEvent
    {
        /// <summary>
        /// Unused is the zero value, so an unassigned event field reads as Unused.
        /// </summary>
        [Description("Unused")]
        Unused,

        [Description("Article_Click")]
        ArticleClicked,

        [Description("Navigation")]
        Navigation,

        [Description("CallToAction")]
        CallToAction,

        [Description("Click_CheckBox")]
        CheckBoxClicked,

        /// <summary>
        /// This description uses a space, unlike the underscores in the others.
        /// </summary>
        [Description("Tab Navigation")]
        TabNavigation,

        Link,

        LinkClicked,

        ToolPlatform,

        UpdateDirectedTradeToggle,

        ClickOf,

        LinkOf,

        OnClick,

        Open,

        Delete,

        AnalyticsDataAndDashboard,

        event18,

        LinkTracking,

        Action,

        // The names callers use for the members above; each carries its member's description,
        // which is the text reported whichever name ToString gives.
        [Description("Article_Click")]
        Click = ArticleClicked,

        [Description("Tab Navigation")]
        TabChange = TabNavigation
    }
}
