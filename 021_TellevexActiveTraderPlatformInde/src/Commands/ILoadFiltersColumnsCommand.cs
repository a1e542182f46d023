namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Commands
{
    using System.Windows.Input;

    /// <summary>
    /// ICommand interface that empowers clients to manipulate the columns of a filter view.  Such filter views should reflect the user's preference in
    /// terms of the column format, order and set.
    /// </summary>
    public interface ILoadFiltersColumnsCommand : ICommand
    {
        /// <summary>
        /// Cancel any outstanding requests to get filter columns.
        /// </summary>
        void CleanUp();
    }
}
