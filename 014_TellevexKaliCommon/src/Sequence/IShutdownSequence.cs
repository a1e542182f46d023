/*
 * Shutdown sequence that runs through Invoke and exposes its ShutdownMode and current item.
 */
namespace Tellevex.Kali.Common.Sequence {
    public interface IShutdownSequence {
        bool Invoke();
        ShutdownMode Mode { get; }
        IShutdownSequenceItem CurrentItem { get; }
    }
}
