/*
 * Reads single values by key, and gets or replaces named ConfigurationDictionary sets.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface IConfiguration {
        string GetValue(string key);
        ConfigurationDictionary GetDictionary(string name);
        void SetDictionary(string name, ConfigurationDictionary data);
    }
}
