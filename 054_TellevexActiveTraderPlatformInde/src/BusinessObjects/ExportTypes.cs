/*
 * Enumerates export formats; CSV is zero and later members count up.
 */
namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    public enum ExportTypes
    {
        CSV = 0,
        Excel,
        Word,
        XML
    }
}
