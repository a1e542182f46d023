/*
 * Tests the shell's tools menu and the bootstrapper's module composition without showing a window.
 * The first test gathers every type in two module assemblies that exports IControlProperties and
 * composes those types into ClassFactory's container. It then checks that the menu built from that
 * container lists one entry for each distinct contract name. The second test runs the
 * bootstrapper's catalog filter over small catalogs. With mocks on, each mocked service contract
 * must keep only its mock while the other parts remain; with mocks off, the mock must be dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.ComponentModel.Composition.ReflectionModel;
using System.Linq;
using System.Reflection;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Composite.BootStrapper;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.DataServices;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services;
using Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Shell;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Sequence;
using Tellevex.ActiveTrader.WPF.ATP.Modules.Login.Services;
using Tellevex.Kali.Common.Util;
using Tellevex.Kali.CommonUI.Services;
using Xunit;

namespace ActiveTraderPro.Tests.Start
{
    /// <summary>
    /// The shell's menus as models, without a window: the tools menu and the composition the
    /// bootstrapper's catalog filter gives.
    /// </summary>
    [Collection("Kali class factory")]
    public class ShellMenuTests
    {
        /// <summary>
        /// When some types can't load, the exception holds nulls in their places, so the types that
        /// did load are still returned instead of the whole assembly failing.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(type => type != null); }
        }

        private static Type PartType(ComposablePartDefinition part)
        {
            // The reflection model gives the part's type lazily; Value loads it.
            return ReflectionModelServices.GetPartType(part).Value;
        }

        /// <summary>Attributes naming a WPF type can't be read under Mono; those types are no tools.</summary>
        private static bool ExportsControlProperties(Type type)
        {
            // Only attributes declared on the type itself count, since inherit is false, and only
            // exports whose ContractType is IControlProperties.
            try { return type.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>().Any(export => export.ContractType == typeof(IControlProperties)); }
            catch (TypeLoadException) { return false; }
        }

        [Fact]
        public void TheToolsMenuNamesEveryExportedToolOnce()
        {
            var toolTypes = new[] { typeof(LoginSequenceItem).Assembly, typeof(QuoteService).Assembly }.SelectMany(LoadableTypes)
                .Where(ExportsControlProperties).ToList();
            ClassFactory.Container = new CompositionContainer(new TypeCatalog(toolTypes), true);
            // Distinct names, so two tools exporting under one contract name count once, which is
            // what the menu must match.
            int contracts = ClassFactory.Container.GetExportedValues<IControlProperties>().Select(tool => tool.ContractName).Distinct().Count();

            var tools = new ToolsMenuItems().Items.Single(item => item.Text == "Tools").Items.Select(item => item.Text).ToList();

            // Without this bound, an empty type list would give zero contracts and an empty menu,
            // and the equality below would still pass.
            Assert.True(contracts > 15, "the module assemblies export their tools");
            Assert.Equal(contracts, tools.Count);
            Assert.Contains("Option Chain", tools);
            Assert.Contains("AccountBrowserView", tools);
        }

        [Fact]
        public void WithMocksOnEachMockedServiceHasOneExportAndTheOtherPartsStay()
        {
            // Each catalog is filtered on its own. The first holds only the real news and quote
            // services, with no mock beside them, yet the loop below expects those contracts to be
            // served by mocks alone. So with mocks on, the filter drops a mocked service's real
            // part even when the mock is in another catalog.
            var filter = Bootstrapper.CatalogFilter(true);
            var all = new AggregateCatalog(
                filter(new TypeCatalog(typeof(NewsService), typeof(QuoteService))),
                filter(new TypeCatalog(typeof(LoginService), typeof(LoginSequenceItem), typeof(PopupService),
                    typeof(MockLoginService), typeof(MockNewsService), typeof(MockQuoteService))));

            foreach (Type contract in new[] { typeof(ILoginService), typeof(INewsService), typeof(IQuoteService) })
            {
                string name = AttributedModelServices.GetContractName(contract);
                // Parts are matched on any export with the contract's name, so a part with several
                // exports still counts once.
                var exporters = all.Parts.Where(part => part.ExportDefinitions.Any(export => export.ContractName == name)).ToList();
                Assert.Single(exporters);
                Assert.Equal("Tellevex.ActiveTrader.PlatformIndependent.Microsoft.MockServices.Services", PartType(exporters[0]).Namespace);
            }
            // the login item, and a data service that shares only the start hook with a mock
            Assert.Contains(all.Parts, part => PartType(part) == typeof(LoginSequenceItem));
            Assert.Contains(all.Parts, part => PartType(part) == typeof(PopupService));

            // With mocks off, the same pair yields only the real login service.
            var real = Bootstrapper.CatalogFilter(false)(new TypeCatalog(typeof(LoginService), typeof(MockLoginService)));
            Assert.Equal(new[] { typeof(LoginService) }, real.Parts.Select(PartType));
        }
    }
}
