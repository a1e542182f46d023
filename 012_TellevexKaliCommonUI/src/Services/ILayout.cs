namespace Tellevex.Kali.CommonUI.Services 
{
    using System.Windows;

    using System.Windows.Controls;

    /// <summary>
    /// One screen arrangement of tools that can be activated, deactivated and saved under a name.
    /// </summary>
    public interface ILayout
    {

        /// <summary>
        /// Gets or sets layout properties
        /// </summary>
        LayoutProperties Properties { get; set; }

        /// <summary>
        /// Adds a tool to be underneath Layout.  The component will be dynamically assigned to one
        /// of the LayoutTab containers.
        /// </summary>
        /// <param name="uc">The user control component</param>
        /// <param name="properties">Configures certain property of the component</param>
        /// <param name="layout">Where the component resides on the screen area.  If null, all tools
        /// will be displayed in the normal placement.</param>
        void AddUIControl(UserControl uc, IControlProperties properties, 
            ToolProperties layout = null);

        /// <summary>
        /// Removes the UIComponent wholesale from a container
        /// </summary>
        /// <param name="uc">The user control component</param>
        void DeleteUIComponent(UserControl uc);

        /// <summary>
        /// Sets the component as the current component in the UI
        /// </summary>
        /// <param name="uc">The user control component</param>
        void ActivateUIComponent(UserControl uc);

        /// <summary>
        /// Re-organizes the UIComponents into dynamic user-specified formats
        /// </summary>
        /// <param name="style">Legacy. Use zero. layout common categories</param>
        /// <returns>Success</returns>
        bool ArrangeUIComponents(int style);

        /// <summary>
        /// Gets the layout
        /// </summary>
        UIElement Layout { get; }

        /// <summary>
        /// Deactivates current layout. All added UIComponents are saved.
        /// </summary>
        /// <returns>Whether the deactivation was proper</returns>
        bool DeactivateLayout();

        /// <summary>
        /// The counterpart of DeactivateLayout, bringing the saved components back into view.
        /// </summary>
        void ActivateLayout();

        /// <summary>
        /// Adds a modal dialog window to the layout
        /// </summary>
        /// <returns>The dialog result of the modal dialog</returns>
        bool? AddModalDialog(UserControl uc, IControlProperties properties);


        /// <summary>
        /// Stores the current arrangement under the layout's existing properties.
        /// </summary>
        void SaveLayout();

        /// <summary>
        /// Saves the arrangement under a new name and returns the properties created for it.
        /// </summary>
        LayoutProperties SaveLayoutAs(string name); 
    }

}
