namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModel
{
    #region Using Directives

    using System.Windows.Input;
    using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;

    #endregion

    /// <summary>
    /// Interface for the LoadAskColumnsCommand
    /// </summary>
    public interface ILoadDTAskColumnsCommand : ICommand
    {
        #region Methods

        /// <summary>
        /// Dispose of this objects resources
        /// </summary>
        void Dispose();

        #endregion
    }
}
