namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Mocks.Alerts
{
    /// <summary>
    /// Interface used to encapsulate an alert responsible to handle
    /// a given request for a given IMockAlertService
    /// </summary>
    public interface IMockAlertScenario
    {
        /// <summary>
        /// Name of the Scenario
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Execute a given scenario
        /// </summary>
        void Execute();

    }
}
