namespace Tellevex.Kali.Common.Abstractions
{
    /// <summary>
    /// A data service started once the user has logged in (Initialize) and stopped at logout or
    /// exit (FinalizeService), so that the next session's Initialize starts afresh.
    /// </summary>
    public interface IInitializeDataService
    {
        bool Initialize(ConfigurationDictionary properties);
        void FinalizeService();
    }
}
