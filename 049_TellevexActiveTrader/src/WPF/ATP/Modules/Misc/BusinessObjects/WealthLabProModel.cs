namespace Tellevex.ActiveTrader.WPF.ATP.Modules.Misc.BusinessObjects
{
    /// <summary>
    /// What the WealthLab Pro launcher service answers (IWealthLabProService); the contract names
    /// no member of it.
    /// </summary>
    public class WealthLabProModel
    {
    }
}
