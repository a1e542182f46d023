namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    #region Using

    using System.Windows.Input;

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
