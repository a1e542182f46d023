/*
 * Subclasses the WPF TreeView without adding any state or behavior.
 */
using System.Windows.Controls;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATTreeView : TreeView
    {
        #region Constructors

        /// <summary>
        /// Empty; only the implicit TreeView base constructor runs.
        /// </summary>
        public ATTreeView()
        {
        }

        #endregion //Constructors
    }
}
