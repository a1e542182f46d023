namespace Tellevex.Kali.CommonUI.Services 
{
    using System.ComponentModel;
    using System.Windows.Controls;

    using System.Collections.ObjectModel;


    using Tellevex.Kali.Common.Services;

    /// <summary>
    /// The entry point for placing views, which forwards work to CurrentLayout and keeps the list
    /// of named layouts. Property change notifications allow menus to follow changes to the layouts
    /// and the current layout.
    /// </summary>
    public interface ILayoutService : INotifyPropertyChanged
    {
        /// <summary>
        /// Adds a tool to be underneath Layout.  The component will be dynamically assigned to one
        /// of the LayoutTab containers.
        /// </summary>
        /// <param name="View">The user control component</param>
        /// <param name="properties">Configures certain property of the component</param>
        /// <param name="layout">Where the component resides on the screen area.  If null, all tools
        /// will be displayed in the normal placement.</param>
        void AddUIComponent(UserControl View, IControlProperties properties, ToolProperties layout = null);

        /// <summary>
        /// Sets the component as the current component in the UI
        /// </summary>
        /// <param name="uc">The user control component</param>
        void ActivateUIComponent(UserControl uc);


        /// <summary>
        /// Removes the UIComponent from either the tabs or the workspace container
        /// </summary>
        /// <param name="View">The user control component</param>
        void DeleteUIComponent(UserControl View);


        /// <summary>
        /// Adds IBrowser instance for URL call back
        /// </summary>
        /// <param name="w">The browser to be added</param>
        void AddBrowserWindow(IBrowser w, string url);


        /// <summary>
        /// Gets the list of layout properties
        /// </summary>
        ObservableCollection<LayoutProperties> LayoutProperties { get; } 


        /// <summary>
        /// Adds layout to the Layouts container
        /// </summary>
        /// <param name="layout">Relays layout to menus</param>
        void AddLayout(LayoutProperties layout);


        /// <summary>
        /// Removes layout from library
        /// </summary>
        /// <param name="name">The name of the layout to be removed</param>
        void DeleteLayout(string name);

        /// <summary>
        /// Gets the current layout
        /// </summary>
        ILayout CurrentLayout { get; }

        /// <summary>
        /// Loads the layouts that were saved previously
        /// </summary>
        void LoadLayouts();

        /// <summary>
        /// Saves the layouts to some medium
        /// </summary>
        void SaveLayouts();
        
    }

}
