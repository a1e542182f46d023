/*
 * Starts a named external process with one parameter string; how it is started depends on the
 * implementation.
 */
namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Login.ViewModels
{
    public interface IExternalProcess
    {
        void Launch(string processName, string parameters);
    }
}
