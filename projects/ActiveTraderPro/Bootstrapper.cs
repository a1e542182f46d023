using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using Tellevex.Kali.Common.Abstractions;
using Tellevex.Kali.Common.Util;
using Tellevex.Ralrivik.Commons.Composition;
using Tellevex.Ralrivik.Commons.Services.Preferences;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Composite.BootStrapper
{
    /// <summary>
    /// The program's bootstrapper. Init builds the container from the assemblies the AppModules
    /// settings of ActiveTraderPro.exe.config name and hands it to ClassFactory. The charts and the
    /// options calculator compose through Ralrivik's ServiceManager, which is given the same
    /// container, so both locators serve the same shared parts. The mock services (namespace
    /// ...MockServices, part 017) export the same contracts as the real services; through Kali's
    /// FilteredCatalogFactory they are left out of every catalog unless Mocks.enabled is true, and
    /// then the real parts whose contracts a mock exports are left out instead, so that each
    /// mocked service has one export. The charts save their preferences through the program's own
    /// IPreferenceService (part 010, over the platform's preferences), so Ralrivik's stand-alone
    /// EdbPreferenceService, which exports the same contract, is left out too.
    /// </summary>
    public class Bootstrapper : MefBootstrapper
    {
        private const string MockNamespace = "Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices";

        public Bootstrapper()
        {
            string enabled;
            bool mocks = new SimpleConfiguration().GetDictionary("Mocks").TryGetValue("enabled", out enabled)
                && "true".Equals(enabled, StringComparison.OrdinalIgnoreCase);
            FilteredCatalogFactory = CatalogFilter(mocks);
            Init();
            ServiceManager.Container = ClassFactory.Container;
        }

        /// <summary>
        /// The filter each module's catalog goes through. The contracts the mocks export are
        /// gathered as the catalogs arrive; the filter itself runs when the container asks for
        /// exports, once every catalog is in. The data services' start hook, which a mock exports
        /// beside its service, is a contract of many parts and replaces none.
        /// </summary>
        public static Func<ComposablePartCatalog, ComposablePartCatalog> CatalogFilter(bool mocks)
        {
            var mocked = new HashSet<string>();
            string manyParts = AttributedModelServices.GetContractName(typeof(IInitializeDataService));
            return catalog =>
            {
                if (mocks)
                {
                    mocked.UnionWith(catalog.Parts.Where(IsMock).SelectMany(part => part.ExportDefinitions)
                        .Select(export => export.ContractName).Where(contract => contract != manyParts));
                }
                return new FilteredCatalog(catalog, part => (IsMock(part)
                        ? mocks
                        : !part.ExportDefinitions.Any(export => mocked.Contains(export.ContractName)))
                    && ReflectionModelServices.GetPartType(part).Value != typeof(EdbPreferenceService));
            };
        }

        private static bool IsMock(ComposablePartDefinition part)
        {
            Type type = ReflectionModelServices.GetPartType(part).Value;
            return type.Namespace != null && type.Namespace.StartsWith(MockNamespace, StringComparison.Ordinal);
        }
    }
}
