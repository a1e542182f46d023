namespace Tellevex.Kali.CommonUI.Services 
{
    /// <summary>
    /// A pool of views that can be reused. Controls go in as TDeposit and come out as TWithDraw, so
    /// the two types may differ.
    /// </summary>
    public interface IRecycledControls<TDeposit, TWithDraw>
    {

        /// <summary>
        /// Add a control to the repository 
        /// </summary>
        /// <returns>True or false whether or not the control has been added.</returns>
        bool DepositControl(TDeposit control);

        /// <summary>
        /// Withdraws a control from the repository and hold's it until the holder determines 
        /// whether it wants to throw away the instance or reuse the instance of a control.
        /// An inactive control will be removed from the holding repository.
        /// </summary>
        /// <param name="compositionName">Finds one of this control deemed inactive</param>
        /// <returns>A control removed from the repository</returns>
        TWithDraw Checkout(string compositionName);

        /// <summary>
        /// Adds the control back to the repository. An inactive control will be removed from 
        /// the repository.
        /// </summary>
        /// <param name="control">The control used to bring back to the repository</param>
        void UndoCheckout(TWithDraw control);


        /// <summary>
        /// Empties all the controls from the repository
        /// </summary>
        void EmptyControls();
    }

}
