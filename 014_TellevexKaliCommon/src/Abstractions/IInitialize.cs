/*
 * A single initialization call that takes a ConfigurationDictionary of properties and returns a
 * bool.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface IInitialize {
        bool Initialize(ConfigurationDictionary properties);
    }
}
