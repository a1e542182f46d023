namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Possible Operation System support levels 
    /// </summary>
    public enum OS_SUPPORT_LEVEL
    {
        /// <summary>
        /// Indicates that the Operating System is not
        /// supported by this version of the platform.
        /// </summary>
        OS_NOT_SUPPORTED,
        /// <summary>
        /// Indicates that the Operating System is only 
        /// limitedly supported by this version of the platform.
        /// </summary>
        OS_LIMITED_SUPPORT,
        /// <summary>
        /// Indicates that the Operating System major and minor
        /// version are supported but the service pack is not.
        /// </summary>
        OS_OK_SP_NOT_SUPPORTED,
        /// <summary>
        /// Indicates that the Operating System is supported
        /// by this version of the platform.
        /// </summary>
        OS_FULL,
        /// <summary>
        /// Indicates that the Operating System is unknown to
        /// this version of the platform and will either be
        /// ignored or a preset action will be taken (fail).
        /// </summary>
        OS_UNKNOWN
    };
}
