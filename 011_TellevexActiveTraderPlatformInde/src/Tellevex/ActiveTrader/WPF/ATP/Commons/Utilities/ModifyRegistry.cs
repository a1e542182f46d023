using System;
using System.Windows;
using Microsoft.Win32;
using System.Reflection;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Extensions;

namespace Tellevex.ActiveTrader.WPF.ATP.Commons.Utilities
{
    /// <summary>
    /// Provides functions for adding and accessing registry keys
    /// </summary>
    public class ModifyRegistry
    {
        #region Constructor
        /// <summary>
        /// intialize the logger to be used by this utility class
        /// </summary>
        /// <param name="logger" type ="Tellevex.Kali.Common.Abstractions.ILog">Logger to be used by this class</param>
        public ModifyRegistry(ILog logger)
        {
            this._logger = logger;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Read a key in the registry.
        /// </summary>
        /// <param name="keyName">The key name as a string.</param>
        /// <returns>The value as a string, or null if it cannot be read.</returns>
        public string Read(string keyName)
        {
            // Opens read-only. A missing subkey returns null without logging.
            RegistryKey subKey = _baseRegistryKey.OpenSubKey(SubKey);
            if (subKey == null)
            {
                return null;
            }
            try
            {
                // We must use "ToUpper()" because all keys will be saved as Upper-Case.
                return (string)subKey.GetValue(keyName.ToUpper());
            }
            catch (Exception ex)
            {
                // Also reached when the stored value is not a string, such as an int from Write,
                // because the cast then fails. The result is null.
                _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("{0}->{1}", keyName.ToUpper(), ex));
                return null;
            }
        }

        /// <summary>
        /// Write a new key to the registry.
        /// </summary>
        /// <param name="keyName">The key name as a string.</param>
        /// <param name="value">The key value as an object.</param>
        /// <returns>True on success and false on failure.</returns>
        public bool Write(string keyName, object value)
        {
            // CreateSubKey creates the path if absent. Names are upper-cased, so Read and Write
            // with "Layout" and "LAYOUT" use the same value.
            try
            {
                // check to see if the subkey doesn't exist, if it doesn't then create it - OldKey will be returned if it already exists (we can ignore it.)
                RegistryKey subKey = _baseRegistryKey.CreateSubKey(SubKey);
                // We must use "ToUpper()" because all keys will be saved as Upper-Case.
                subKey.SetValue(keyName.ToUpper(), value);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("{0}->{1}", keyName.ToUpper(), ex));
                return false;
            }
        }

        /// <summary>
        /// Delete the specified registry key in the registry
        /// </summary>
        /// <param name="keyName">The key name to be removed as a string.</param>
        /// <returns>True on success and false on failure.</returns>
        public bool DeleteKey(string keyName)
        {
            try
            {
                // CreateSubKey creates an empty subkey if none exists. The name is not
                // upper-cased, but registry value names are case-insensitive, so it still matches
                // what Write stored.
                RegistryKey rk = _baseRegistryKey.CreateSubKey(SubKey);
                if (rk == null)
                {
                    return true;
                }
                // Deleting a value that does not exist throws, so this returns false.
                rk.DeleteValue(keyName);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("{0}->{1}", keyName, ex));
                return false;
            }
        }

        /// <summary>
        /// Delete the sub key tree from the registry
        /// </summary>
        /// <returns>True on success and false on failure.</returns>
        public bool DeleteSubKeyTree()
        {
            try
            {
                // DeleteSubKeyTree throws when the subkey is absent. The check makes a missing
                // tree count as success.
                RegistryKey rk = _baseRegistryKey.OpenSubKey(SubKey);
                if (rk != null)
                {
                    _baseRegistryKey.DeleteSubKeyTree(SubKey);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Debug(MethodBase.GetCurrentMethod(), String.Format("{0}->{1}", "Deleting SubKey Tree ->", ex));
                return false;
            }
        }

        #endregion

        #region Private member fields
        /// <summary>
        /// Path under HKEY_CURRENT_USER, so all settings are per user.
        /// </summary>
        private const string SubKey = "Software\\Contoso\\ActiveTraderPro";
        /// <summary>
        /// private logger object to be used by the class
        /// </summary>
        private ILog _logger;
        #endregion

        #region Private/Protected Methods
        /// <summary>
        /// Base Registry Key
        /// </summary>        
        private Microsoft.Win32.RegistryKey _baseRegistryKey = Registry.CurrentUser;
        #endregion
    }
}
