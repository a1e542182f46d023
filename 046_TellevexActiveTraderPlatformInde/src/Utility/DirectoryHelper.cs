namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utility
{
    using System;
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using Tellevex.Kali.Common.Util;
    using global::Microsoft.Win32;

    /// <summary>
    /// Directory Helper
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// The key name
        /// </summary>
        private const string keyName = "SOFTWARE\\Example Vendor\\ActiveTraderPro";
        /// <summary>
        /// Registry.GetValue takes a full path including the hive name, unlike the RegistryKey
        /// calls below, which use keyName relative to a hive.
        /// </summary>
        private const string AtngKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Example Vendor\AT-NG";
        /// <summary>
        /// The Wow6432Node copy is where a 32-bit installer writes on a 64-bit system, so it is
        /// read second.
        /// </summary>
        private const string AtngWowKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Example Vendor\AT-NG";

        /// <summary>
        /// The ATAPPLOGSDIR
        /// </summary>
        private const string ATAPPLOGSDIR = "APPLOGSDIR";

        /// <summary>
        /// The ATAPPSYSDIR
        /// </summary>
        private const string ATAPPSYSDIR = "APPSYSDIR";

        /// <summary>
        /// The TraceMasks registry key
        /// </summary>
        private const string ATTraceMasks = "TraceMasks";

        /// <summary>
        /// Get Application Log Directory. We will attempt two lookups to support 64-bit OS.
        /// </summary>
        /// <returns>The directory</returns>
        public static string GetAppLogDirectory()
        {
            string directory = string.Empty;

            try
            {
                // GetValue returns null when the key is missing and the default, an empty string,
                // when only the value is missing, so only a missing key moves on to the Wow path.
                object registryValue = Registry.GetValue(AtngKeyName, ATAPPLOGSDIR, string.Empty);

                if (registryValue != null)
                {
                    // A value that is not a string becomes null here.
                    directory = registryValue as string;
                }
                else
                {
                    registryValue = Registry.GetValue(AtngWowKeyName, ATAPPLOGSDIR, string.Empty);

                    if (registryValue != null)
                    {
                        directory = registryValue as string;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Registry errors are swallowed, so callers get an empty string on failure, never an
            // exception.
            return directory;
        }

        /// <summary>
        /// Set Value of App Log Directory on Assembly Failure.
        /// </summary>
        /// <param name="data"> AppLog Path of manifest.</param>
        public static void SetAppLogDirectory(string data)
        {
            // Writes under the current user's hive, not the machine key read by
            // GetAppLogDirectory, creating the key if needed.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            key.SetValue(ATAPPLOGSDIR, data, RegistryValueKind.String);
        }

        /// <summary>
        /// Gets the directory in which ATP is installed (on client's machine).
        /// </summary>
        /// <returns>The directory</returns>
        public static string GetAppSystemDirectory()
        {
            // Read AppSystemDir path from registry 
            RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree);
            // Throws if the value is not a string; returns null if it is missing.
            return (string)key.GetValue(ATAPPSYSDIR);
        }

        /// <summary>
        /// Gets the directory where temp files are cached (on client's machine).
        /// </summary>
        /// <returns>The directory</returns>
        public static string GetTempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Checks if a directory has full control access.
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>True if directory has full control, false otherwise</returns>
        public static bool HasFullControl(string path)
        {
            bool isFullControl = false;

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();

                var accessRules = directorySecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();

                foreach (AuthorizationRule rule in accessRules)
                {
                    var fileSystemRule = rule as FileSystemAccessRule;

                    if (null != fileSystemRule && (fileSystemRule.IdentityReference.Equals(currentUser.User) ||
                        (currentUser.Groups != null && currentUser.Groups.Contains(fileSystemRule.IdentityReference))))
                    {
                        // Only rules for the current user or its groups count. Any deny rule for
                        // them removes full control; only an exact FullControl allow rule grants it.
                        if (fileSystemRule.AccessControlType == AccessControlType.Deny)
                        {
                            isFullControl = false;
                            break;
                        }

                        if (fileSystemRule.FileSystemRights == FileSystemRights.FullControl)
                        {
                            isFullControl = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any failure, such as a missing path or denied read of the ACL, gives false.
            return isFullControl;
        }
    }
}
