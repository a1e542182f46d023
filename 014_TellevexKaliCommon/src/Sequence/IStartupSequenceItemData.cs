/*
 * Metadata that exposes an integer Order for a startup sequence item.
 */
namespace Tellevex.Kali.Common.Sequence {
    public interface IStartupSequenceItemData {
        int Order { get; }
    }
}
