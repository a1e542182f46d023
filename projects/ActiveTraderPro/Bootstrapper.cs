using Tellevex.Kali.Common.Util;
using Tellevex.Ralrivik.Commons.Composition;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Composite.BootStrapper
{
    /// <summary>
    /// The program's bootstrapper. Init builds the container from the assemblies the AppModules
    /// settings of ActiveTraderPro.exe.config name and hands it to ClassFactory. The charts and the
    /// options calculator compose through Ralrivik's ServiceManager, which is given the same
    /// container, so both locators serve the same shared parts.
    /// </summary>
    public class Bootstrapper : MefBootstrapper
    {
        public Bootstrapper()
        {
            Init();
            ServiceManager.Container = ClassFactory.Container;
        }
    }
}
