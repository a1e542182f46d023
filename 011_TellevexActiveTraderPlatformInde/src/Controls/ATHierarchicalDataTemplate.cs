/*
 * A HierarchicalDataTemplate subclass with only an empty constructor, adding nothing to the base
 * template.
 */
using System.Windows;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls
{
    public class ATHierarchicalDataTemplate : HierarchicalDataTemplate 
    {
        #region Constructors

        public ATHierarchicalDataTemplate()
        {

        }

        #endregion //Constructors
    }
}
