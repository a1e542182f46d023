using System;
using System.Collections.Generic;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using Tellevex.ActiveTrader.ATP.Commons.Utilities;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{

    /// <summary>
    /// The interface for Extended View Locator Service. Its
    /// provides the ability to leverage parent views and child 
    /// views as well as their specific action delegates.
    /// </summary>
    public interface IViewLocatorEx
    {
        /// <summary>
        /// Activates the specified ToolComposition for either Performance or Ultimate mode.
        /// </summary>
        /// <param name="compositionName">
        /// Composition to use for definition
        /// </param>
        /// <param name="reusedControl">
        /// An existing control to reuse
        /// </param>
        /// <param name="context">
        /// Any tool context
        /// </param>
        /// <param name="addToUi">
        /// An Action defined when you want to add the user control to UI
        /// if the given compositionName is defined as Performance view
        /// </param>
        /// <param name="newWindow">
        /// Create a new window (ultimate view only)
        /// </param>
        /// <param name="priority">
        /// Priority of the action
        /// </param>
        /// <returns>
        /// Set of actions.
        /// </returns>
        IEnumerable<DefrAction> ActivateView(string compositionName,
                                             UserControl reusedControl,
                                             List<Tellevex.Kali.Common.Abstractions.Context> context,
                                             Action<UserControl> addToUi,
                                             bool newWindow,
                                             DefrDispatcherPriority priority);
    }

}
