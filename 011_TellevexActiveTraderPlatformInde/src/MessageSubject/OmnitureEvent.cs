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
        TabNavigation
    }
}
