namespace Tellevex.Kali.CommonUI.Services 
{
    using System.Windows.Controls;

    using System.Collections.Generic;
    using System.Collections.ObjectModel;


    using Tellevex.Kali.Common.Services;
    using Tellevex.Kali.Common.Abstractions;

    /// <summary>
    /// Creates, reuses and tracks tool views by key. Enumerating it yields every view it manages.
    /// </summary>
    public interface IViewLocator : IEnumerable<UserControl>
    {

        /// <summary>
        /// Gets a read-only list of tools that are currently active in the view locator
        /// </summary>
        IDictionary<string, ReadOnlyObservableCollection<UserControl>> ToolsInUse { get; }

        /// <summary>
        /// Adds a view within a browser window.
        /// If the tool is separate it will be added on the right window corner.
        /// If the tool can only exist once, the tool will be deleted and added.
        /// </summary>
        /// <param name="key">The control key</param>
        /// <param name="context">Controls the middle layer</param>
        /// <returns>The control requested</returns>
        UserControl AddView(string key, 
            List<Context> context = null, bool newWindow = true);



        /// <summary>
        /// Attempts to add a view to a browser window. If number of instances
        /// allowed have been exhausted, the tool won't be added and returns null.
        /// If the tool is separate it will be added on the right window corner.
        /// The reusedControl is reused. If the tool can only exist once, the previous 
        /// control is deleted and the new control is added.
        /// </summary>
        /// <param name="key">The control requested</param>
        /// <param name="reusedControl">An inactive control</param>
        /// <param name="context">Configures BLL parameters and business logic</param>
        /// <param name="newWindow">Whether a new browser window is required</param>
        /// <returns>The control, could be reused control</returns>
        UserControl TryAddView(string key, 
            UserControl reusedControl = null, List<Context> context = null, bool newWindow = true);

        /// <summary>
        /// Returns true or false depending on whether the control was valid and
        /// subsequently removed
        /// </summary>
        bool RemoveView(UserControl control);

        /// <summary>
        /// Provides the service that can be used to communicate with the browser window.
        /// Will be null if no browser window is in service.
        /// </summary>
        IBrowser getBrowserWindow();

        /// <summary>
        /// Registers an existing control under a key with its context, instead of having the
        /// locator create one.
        /// </summary>
        void SeedView(string key, UserControl control, List<Context> context);

        /// <summary>
        /// Activation and deactivation mark a view as in use or idle without removing it.
        /// </summary>
        void ActivateView(UserControl control);

        void DeactivateView(UserControl control);
    }

}
