/*
 * Exports one shared set of fixed window settings for the Find Positions in Accounts tool, which
 * the host reads to decide how the tool's window may be closed, docked, linked and sized.
 */
using Tellevex.Kali.CommonUI.Services;
using System.ComponentModel.Composition;
using System.Windows;




namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IControlProperties))]
    public class FindPositionsInAccountsProperties : IControlProperties{
        #region IControlProperties Members

        public bool CanClose
        {
            get { return true; }
        }

        public bool CanDock
        {
            get { return true; }
        }

        public bool CanFloat
        {
            get { return true; }
        }

        public bool CanLink
        {
            get { return true; }
        }

        public bool CanMaximize
        {
            get { return false; }
        }

        public bool CanMinimize
        {
            get { return true; }
        }

        public bool CanResizeHorizontally
        {
            get { return false; }
        }

        public bool CanResizeVertically
        {
            get { return true; }
        }

        public bool CanCollapse
        {
            get { return false; }
        }

        public string ContractName
        {
            // This contract name is also written into the trade context by
            // FindPosInAccountsViewModel.BuildMultipleContext.
            get { return "FindPosInAccountsView"; }
        }

        public string DisplayName
        {
            get { return "Find Positions in Accounts"; }
        }

        public string HeaderContractName
        {
            get { return "FindPosInAccountsSymbolHeader"; }
        }

        public Size InitialSize
        {
            // Both sizes have a width of 351, and horizontal resizing is off, so only the height
            // changes, from 325 at first down to no less than 159.
            get { return new Size(351, 325); }
        }

        public int MaxInstanceCount
        {
            // int.MaxValue lets the host open any number of these tools at once.
            get { return int.MaxValue; }
        }

        public Size MinimumSize
        {
            get { return new Size(351, 159); }
        }

        public double CollapsedHeight
        {
            // NaN stands for no collapsed height, which fits CanCollapse being false.
            get { return double.NaN; }
        }

        #endregion
    }
}
