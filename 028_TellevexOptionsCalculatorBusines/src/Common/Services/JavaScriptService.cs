using System.ComponentModel.Composition;

namespace Tellevex.OptionsCalculator.Common.Services
{
    /// <summary>
    /// The host page side of the calculator in the desktop program, where no page around the
    /// calculator offers a symbol search: the calculator shows its own search box.
    /// </summary>
    [Export(typeof(IJavaScriptService))]
    public class JavaScriptService : IJavaScriptService
    {
        public bool SearchBoxVisibility()
        {
            return true;
        }
    }
}
