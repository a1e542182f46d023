using System.Windows.Controls;
using Tellevex.ActiveTrader.ATP.Commons.Utilities;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Controls;
using Tellevex.Kali.CommonUI.Services;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Utilities
{
    /// <summary>
    /// Extended Layout Service Containing all of the active trader objects loaded from a Layout file
    /// <see cref="ILayout"/>
    /// </summary>
    public interface ILayoutEx
    {
        /// <summary>
        /// Pass-through of AddToolChromeWindowToLayout in ILayout
        /// </summary>
        /// <param name="controlProperties">
        /// <see cref="ILayout.AddToolChromeWindowToLayout"/>
        /// </param>
        /// <param name="toolLayoutProperties">
        /// <see cref="ILayout.AddToolChromeWindowToLayout"/>
        /// </param>
        /// <returns>
        /// <see cref="ILayout.AddToolChromeWindowToLayout"/>
        /// </returns>
        ATWindow AddToolChromeWindowToLayout(IControlProperties controlProperties,
                    ToolProperties toolLayoutProperties);

        /// <summary>
        /// Pass-through of AddUIControlToWindow in ILayout
        /// </summary>
        /// <param name="window">
        /// <see cref="ILayout.AddUIControlToWindow"/>.
        /// </param>
        /// <param name="control">
        /// <see cref="ILayout.AddUIControlToWindow"/>.
        /// </param>
        /// <param name="controlProperties">
        /// <see cref="ILayout.AddUIControlToWindow"/>.
        /// </param>
        /// <param name="toolLayoutProperties">
        /// <see cref="ILayout.AddUIControlToWindow"/>.
        /// </param>
        void AddUIControlToWindow(ATWindow window, UserControl control,
                    IControlProperties controlProperties, ToolProperties toolLayoutProperties);
    }
}
