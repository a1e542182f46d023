/*
 * Two shutdown modes with fixed values: Confirm is 0 and Invoke is 1.
 */
namespace Tellevex.Kali.Common.Sequence {
    public enum ShutdownMode {
        Confirm = 0,
        Invoke = 1
    }
}
