namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    /// <summary>
    /// A row that streams quote updates.
    /// </summary>
    public interface IStreamingObject
    {
    }
}
