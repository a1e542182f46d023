/*
 * Startup sequence that runs through Invoke and exposes its current startup item.
 */
namespace Tellevex.Kali.Common.Sequence {
    public interface IStartupSequence {
        bool Invoke();
        IStartupSequenceItem CurrentItem { get; }
    }
}
