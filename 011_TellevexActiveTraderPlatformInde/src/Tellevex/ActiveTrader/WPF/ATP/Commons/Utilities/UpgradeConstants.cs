namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities
{
   
    /// <summary>
    /// Const values are copied into every calling assembly at compile time, so changing one means
    /// rebuilding all its users. The only relation shown between the two content URL constants is
    /// that AMP_ATP_CONTENT_URL_AMP is ATP_CONTENT_URL wrapped in @ markers. TRUE and FALSE are
    /// uppercase, so an ordinal comparison with bool.ToString output ("True") does not match. The
    /// upgrade codes O, R and D must stay distinct. A month is a fixed 30 days, not a calendar
    /// month.
    /// </summary>
    public class UpgradeConstants
    {
        /// <summary>
        /// from BackgroundCopyJob.DisplayName
        /// BITSJobName only needs to be unique. It does not show up anywhere
        /// </summary>
        public const string BITSJobName = "ActiveTraderPro";

        /// <summary>
        /// New package available on web
        /// </summary>
        public const string NEW_PACKAGE_AVAILABLE_ON_WEB = "NEW_PACKAGE_AVAILABLE_ON_WEB";

        /// <summary>
        /// New package available on Disk
        /// </summary>
        public const string NEW_PACKAGE_AVAILABLE_ON_DISK = "NEW_PACKAGE_AVAILABLE_ON_DISK";

        /// <summary>
        /// Upgrade Info
        /// </summary>
        public const string UPGRADE_INFO = "UPGRADE_INFO";

        /// <summary>
        /// Prompt to download flag
        /// </summary>
        public const string PROMPT_TO_DOWNLOAD = "PROMPT_TO_DOWNLOAD";

        /// <summary>
        /// Content URL when escaped at the backend
        /// </summary>
        public const string AMP_ATP_CONTENT_URL_AMP = "@ATP_CONTENT_URL@";

        /// <summary>
        /// Content URL
        /// </summary>
        public const string ATP_CONTENT_URL = "ATP_CONTENT_URL";

        /// <summary>
        /// String representing False
        /// </summary>
        public const string FALSE = "FALSE";

        /// <summary>
        /// String representing True
        /// </summary>
        public const string TRUE = "TRUE";

        /// <summary>
        /// Optional upgrade code
        /// </summary>
        public const string OPTIONAL_UPGRADE = "O";

        /// <summary>
        /// Required upgrade code
        /// </summary>
        public const string REQUIRED_UPGRADE = "R";

        /// <summary>
        /// Disabled upgrade code
        /// </summary>
        public const string DISABLED_UPGRADE = "D";

        /// <summary>
        /// url tag
        /// </summary>
        public const string URL = "url";

        /// <summary>
        /// Major version
        /// </summary>
        public const string MAJOR = "major";

        /// <summary>
        /// Minor version
        /// </summary>
        public const string MINOR = "minor";

        /// <summary>
        /// Snap version
        /// </summary>
        public const string SNAP = "snap";

        /// <summary>
        /// Action tag
        /// </summary>
        public const string ACTION = "action";

        /// <summary>
        /// Wildcard
        /// </summary>
        public const string WILDCARD = "*";

        /// <summary>
        /// Remind me
        /// </summary>
        public const string REMINDME = "RemindMe";

        /// <summary>
        /// Remind Me Stored date
        /// </summary>
        public const string REMINDMESTOREDDATE = "RemindMeStoredDate";

        /// <summary>
        /// Num Days in Week
        /// </summary>
        public const int NUM_DAYS_IN_WEEK = 7;

        /// <summary>
        /// Num Days in Month
        /// </summary>
        public const int NUM_DAYS_IN_MONTH = 30;
 
    }
}
