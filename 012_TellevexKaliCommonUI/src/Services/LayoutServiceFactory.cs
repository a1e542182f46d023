using System.ComponentModel.Composition;

namespace Tellevex.Kali.CommonUI.Services
{
    /// <summary>
    /// Hands the layout service to code that is not composed itself, such as attached properties.
    /// </summary>
    [Export]
    public class LayoutServiceFactory
    {
        [Import]
        public ILayoutService LayoutService { get; set; }
    }
}
