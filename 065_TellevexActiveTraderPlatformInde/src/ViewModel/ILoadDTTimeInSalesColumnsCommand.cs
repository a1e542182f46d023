namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    #region Using

    using System.Windows.Input;
    using Tellevex.Kali.Framework;

    #endregion

    /// <summary>
    /// ILoadDTTimeInSalesColumnsCommand interface
    /// </summary>
    public  interface ILoadDTTimeInSalesColumnsCommand : ICommand
    {
        #region Methods

        /// <summary>
        /// DisposeMethod
        /// </summary>
        void Dispose();
        #endregion
    }
}
