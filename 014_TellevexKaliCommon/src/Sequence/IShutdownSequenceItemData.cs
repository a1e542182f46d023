/*
 * Metadata that exposes an integer Order for a shutdown sequence item.
 */
namespace Tellevex.Kali.Common.Sequence {
    public interface IShutdownSequenceItemData {
        int Order { get; }
    }
}
