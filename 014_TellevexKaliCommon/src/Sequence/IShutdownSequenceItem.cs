/*
 * One shutdown step with Confirm and Invoke members, named like the two ShutdownMode values.
 */
namespace Tellevex.Kali.Common.Sequence {
    public interface IShutdownSequenceItem {
        bool Confirm();
        void Invoke();
    }
}
