using System;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    /// <summary>
    /// Checks if the OS version and Service pack are greater than the min. requirements.
    /// </summary>
    public class PlatformUtils
    {
        /// <summary>
        /// Read once in the static constructor. Every check below works on this snapshot.
        /// </summary>
        private static OperatingSystem OsInfo;

        static PlatformUtils()
        {
            OsInfo = Environment.OSVersion;
        }

        /// <summary>
        /// Gets the Operating System Version
        /// </summary>
        public static string VersionString
        {
            get { return OsInfo.VersionString; }
        }

        /// <summary>
        /// Gets the level of support the Operating System has based on the min. required 
        /// version.
        /// </summary>
        public static OS_SUPPORT_LEVEL GetOsLevelOfSupport()
        {
            OS_SUPPORT_LEVEL retValue = OS_SUPPORT_LEVEL.OS_FULL;

            // NT 5.1 with any service pack is the floor. A lower NT version, or a non-NT platform
            // (null result), is OS_NOT_SUPPORTED.
            bool? result = IsMinWinNTVersion(5, 1, 0);
            if (result.HasValue && result.Value == true)
            {
                // -1 means no service pack minimum for this version. Only XP (3) and Vista (1)
                // have one, so later versions stay OS_FULL.
                int requiredMinServicePack = -1;

                // Get the min. service pack required for the current OS.
                if (IsWinXP == true)
                {
                    requiredMinServicePack = 3;
                }
                else if (IsVista == true)
                {
                    requiredMinServicePack = 1;
                }

                if (requiredMinServicePack != -1)
                {
                    // An unknown service pack (null) is never treated as too old.
                    if (ServicePack != null && ServicePack < requiredMinServicePack)
                    {
                        retValue = OS_SUPPORT_LEVEL.OS_OK_SP_NOT_SUPPORTED;
                    }
                }
            }
            else
            {
                retValue = OS_SUPPORT_LEVEL.OS_NOT_SUPPORTED;
            }

            return retValue;
        }

        private static bool IsMinRequiredWindowsVersion
        {
            get
            {
                // Same test as the floor above, but 5.1 must also be at service pack 3 or later.
                bool? result = IsMinWinNTVersion(5, 1, 3);
                return (result != null && result.Value == true);
            }
        }

        /// <summary>
        /// Gets a nullable boolean value if the OS is windows.
        /// If the OS is not Windows, then the value is null, otherwise True/False.
        /// </summary>
        /// <param name="majorVersion">Major version to compare</param>
        /// <param name="minorVersion">Minor Version to compare</param>
        /// <returns>True if greater Platformid == Win32Windows, False if not</returns>
        private static bool? IsMinWin32Version(int majorVersion, int minorVersion)
        {
            bool? retValue = null;

            // Only the 9x platform is compared here. NT and other platforms return null, not
            // false.
            if (OsInfo.Platform == PlatformID.Win32Windows)
            {
                retValue = false;

                // Check the major Version first
                if (OsInfo.Version.Major > majorVersion)
                {
                    retValue = true;
                }
                else if (OsInfo.Version.Major == majorVersion) // Check the minor version
                {
                    if (OsInfo.Version.Minor >= minorVersion)
                    {
                        retValue =  true;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Gets a nullable boolean value if the OS is windows.
        /// If the OS is not Windows, then the value is null, otherwise True/False.
        /// </summary>
        /// <param name="majorVersion">Major version to compare</param>
        /// <param name="minorVersion">Minor Version to compare</param>
        /// <param name="servicePack">Service pack to compare</param>
        /// <returns>True if greater Platformid == Win32NT, False if not</returns>
        public static bool? IsMinWinNTVersion(int majorVersion, int minorVersion, int servicePack)
        {
            bool? retValue = null;

            // If the OS is of the Windows NT family
            if (OsInfo.Platform == PlatformID.Win32NT)
            {
                // From here on NT always gets true or false, never null.
                retValue = false;

                // Check the major Version first
                if (OsInfo.Version.Major > majorVersion)
                {
                    retValue = true;
                }
                else if (OsInfo.Version.Major == majorVersion)  // If the major version is equal, check the minor version
                {
                    // The service pack is compared only when major and minor match exactly. With a
                    // minimum of (5,1,3), 6.0 passes with any service pack, while 5.1 with service
                    // pack 2 fails.
                    if (OsInfo.Version.Minor > minorVersion)
                    {
                        retValue = true;
                    }
                    else if (OsInfo.Version.Minor == minorVersion) // If the minor version is also equal, then check the Service pack version
                    {
                        // Also check the service pack
                        if (ServicePack != null && ServicePack >= servicePack)
                        {
                            retValue = true;
                        }
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Flag to determine if the OS is windows.
        /// </summary>
        public static bool IsWin95Family
        {
            get { return (OsInfo.Platform == PlatformID.Win32Windows); }
        }

        /// <summary>
        /// Flag to determine if hte OS is windows NT, 2000, XP, etc.
        /// </summary>
        public static bool IsWinNTFamily
        {
            get { return (OsInfo.Platform == PlatformID.Win32NT); }
        }

        /// <summary>
        /// Flag to determine if the OS is a Mac
        /// </summary>
        public static bool IsMacFamily
        {
            get { return (OsInfo.Platform == PlatformID.MacOSX); }
        }

        /// <summary>
        /// Number of service packs installed.
        /// </summary>
        public static int? ServicePack
        {
            get
            {
                int? retValue = null;
                // Only the length is checked, not the prefix text. An empty string gives null, and
                // "Service Pack 3" gives 3.
                string servicePackString = @"Service Pack ";

                // If the string contains service pack information.
                if (OsInfo.ServicePack.Length > servicePackString.Length)
                {
                    // Convert.ToInt32 throws FormatException if anything other than digits follows
                    // the prefix.
                    retValue = Convert.ToInt32(OsInfo.ServicePack.Substring(servicePackString.Length));    
                }

                return retValue;
            }
        }

        /// <summary>
        /// Flag to determine if the OS is windows 95
        /// </summary>
        /// <returns>True if the OS is Windows 95; False otherwise</returns>
        public static bool IsWin95
        {
            // The 9x family is told apart by minor version: 0, 10 and 90.
            get { return (IsWin95Family == true && OsInfo.Version.Minor == 0); }
        }

        /// <summary>
        /// Windows 98
        /// </summary>
        /// <returns>True if true; False otherwise</returns>
        public static bool IsWin98
        {
            get
            {
                bool retValue = false;
                if (IsWin95Family == true && OsInfo.Version.Minor == 10)
                {
                    retValue = (OsInfo.Version.Revision.ToString() != "2222A");
                }

                return retValue;
            }
        }

        /// <summary>
        /// Windows 98 Second Edition
        /// </summary>
        /// <returns>true if true; false otherwise</returns>
        public static bool IsWin98SE
        {
            get
            {
                bool retValue = false;
                if (IsWin95Family == true && OsInfo.Version.Minor == 10)
                {
                    retValue = (OsInfo.Version.Revision.ToString() == "2222A");
                }

                return retValue;
            }
        }

        /// <summary>
        /// Windows ME
        /// </summary>
        /// <returns>true if true; false otherwise</returns>
        public static bool IsWinME
        {
            get { return (IsWin95Family == true && OsInfo.Version.Minor == 90); }
        }

        /// <summary>
        /// Windows NT4
        /// </summary>
        /// <returns>true is true; false otherwise</returns>
        public static bool IsWinNT4
        {
            get { return (IsWinNTFamily == true && OsInfo.Version.Major == 4); }
        }

        /// <summary>
        /// Windows 2000
        /// </summary>
        /// <returns>true is true; false otherwise</returns>
        public static bool IsWin2000
        {
            get { return (IsWinNTFamily == true && OsInfo.Version.Major == 5 && OsInfo.Version.Minor == 0); }
        }

        /// <summary>
        /// Windows XP
        /// </summary>
        /// <returns>true is true; false otherwise</returns>
        public static bool IsWinXP
        {
            get { return (IsWinNTFamily == true && OsInfo.Version.Major == 5 && OsInfo.Version.Minor == 1); }
        }

        /// <summary>
        /// Windows Vista
        /// </summary>
        /// <returns>true is true; false otherwise</returns>
        public static bool IsVista
        {
            get { return (IsWinNTFamily == true && OsInfo.Version.Major == 6 && OsInfo.Version.Minor == 0); }
        }

        /// <summary>
        /// Windows 7
        /// </summary>
        public static bool IsWindows7
        {
            get { return (IsWinNTFamily == true && OsInfo.Version.Major == 6 && OsInfo.Version.Minor == 1); }
        }
    }
}
