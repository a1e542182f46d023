/*
 * One startup step whose Invoke returns a bool, unlike the void shutdown Invoke.
 */
namespace Tellevex.Kali.Common.Sequence {
    public interface IStartupSequenceItem {
        bool Invoke();
    }
}
