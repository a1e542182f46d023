/*
 * Builds a MEF catalog from assembly paths listed in app settings and hands a container over that
 * catalog to ClassFactory. The AppModules section names the phases in its Key entry and lists each
 * phase's assemblies, comma separated, under that phase's name. Phase 0 loads the first time the
 * catalog is read. ReCompose adds a later phase's assemblies to the same aggregate catalog, which
 * the container built over it observes. A derived class must call Init, which also registers this
 * instance so that ClassFactory.ReCompose reaches it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Reflection;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Util
{
    public abstract class MefBootstrapper
    {
        private const char ModuleSplitter = ',';

        /// <summary>
        /// Indexed by phase number. An entry becomes true once ReCompose has added that phase's
        /// modules.
        /// </summary>
        private List<bool> _phases;
        private volatile AggregateCatalog _catalog;

        public CompositionContainer Container { get; private set; }

        /// <summary>
        /// Never reset, so the elapsed times printed by later loads add onto earlier ones.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        protected MefBootstrapper()
        {
            Console.WriteLine("Start Bootstrapper...");
            _phases = new List<bool>();
        }

        /// <summary>
        /// Reading MEFContainer builds the catalog on first use and then a new container over it.
        /// </summary>
        protected void Init()
        {
            ClassFactory.Container = MEFContainer;
            ClassFactory.BootstrapperInstance = this;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Disable warning that the catalog needs a dispose call as that won't work!")]
        internal void ReCompose(int phase)
        {
            // Grows the list so any phase number can be indexed. For example, a request for phase
            // 3 on an empty list adds four false entries.
            while (phase >= _phases.Count)
            {
                _phases.Add(false);
            }

            if (_phases[phase] == true)
            {
                // already composed for this phase, most likely a Container
                // dispose call will leave the assembly in the same state
                // as it was, in this case force the call to do nothing
                return;
            }

            sw.Start();
            AggregateCatalog phaseCatalog = new AggregateCatalog();
            try
            {
                // Null means the phase lies beyond the Key list. A missing Key entry gives an
                // empty list instead, which still marks the phase as done.
                string[] moduleList = GetModuleList(phase);
                if (moduleList != null)
                {
                    foreach (string modulePath in moduleList)
                    {
                        Console.WriteLine("*****  Adding module " + modulePath + " to MEF Catalog (" + sw.ElapsedMilliseconds + " elapsed ms).");
                        ComposablePartCatalog newCatalog = new AssemblyCatalog(Assembly.LoadFrom(modulePath));
                        if(FilteredCatalogFactory != null)
                        {
                            newCatalog = FilteredCatalogFactory(newCatalog);
                        }
                        Catalog.Catalogs.Add(newCatalog);
                    }
                    Catalog.Catalogs.Add(phaseCatalog);
                    _phases[phase] = true;
                }
                else
                {
                    _phases[phase] = false;
                }
            }
            finally
            {
                // Runs even when Assembly.LoadFrom throws, so the timing line is still printed and
                // the phase stays unmarked.
                sw.Stop();
                Console.WriteLine("Catalog populated in " + sw.ElapsedMilliseconds + " msecs.");
            }
        }

        // This method exists due to bug: http://mef.codeplex.com/workitem/57
        private CompositionContainer MEFContainer
        {
            get
            {
                // Each read replaces Container with a new one and registers that container as an
                // export of itself, so parts can import it.
                // Thread-safe: the data services ask the class factory for their filters and
                // template engine from several pool threads at once.
                Container = new CompositionContainer(Catalog, true);

                CompositionBatch batch = new CompositionBatch();
                batch.AddExportedValue(Container);
                Container.Compose(batch);
                return Container;
            }
        }

        /// <summary>
        /// Set before the first catalog read to wrap or filter each assembly catalog. ReCompose
        /// applies it as well.
        /// </summary>
        public Func<ComposablePartCatalog, ComposablePartCatalog> FilteredCatalogFactory { get; set; }

        private AggregateCatalog Catalog
        {
            get
            {
                // Double-checked so that only one thread loads phase 0. Because _catalog is
                // volatile, the second check sees a write made by another thread.
                if (_catalog == null)
                {
                    lock (this)
                    {
                        if (_catalog == null)
                        {
                            sw.Start();
                            _catalog = new AggregateCatalog();
                            string[] moduleList = GetModuleList(0);
                            foreach (string modulePath in moduleList)
                            {

                                // Paths starting with // are skipped only here. ReCompose loads
                                // every listed path.
                                if (modulePath.StartsWith("//"))
                                {
                                    Console.WriteLine("*****  Skipping module " + modulePath + " to MEF Catalog (" + sw.ElapsedMilliseconds + " elapsed ms).");
                                    continue;
                                }
                                Console.WriteLine("*****  Adding module " + modulePath + " to MEF Catalog (" + sw.ElapsedMilliseconds + " elapsed ms).");
                                ComposablePartCatalog newCatalog = new AssemblyCatalog(Assembly.LoadFrom(modulePath));
                                if(FilteredCatalogFactory != null)
                                {
                                    newCatalog = FilteredCatalogFactory(newCatalog);
                                }
                                // Reading Catalog again inside the lock returns _catalog, which is
                                // already assigned at this point.
                                Catalog.Catalogs.Add(newCatalog);
                            }
                            sw.Stop();
                            Console.WriteLine("Catalog populated in " + sw.ElapsedMilliseconds + " msecs.");
                        }
                    }
                }
                return _catalog;
            }
        }

        /// <summary>
        /// Reads a fresh SimpleConfiguration, whose GetDictionary strips the AppModules. prefix.
        /// For example, settings AppModules.Key=Core,Ui and AppModules.Ui=a.dll, b.dll give phase 1
        /// the paths a.dll and b.dll.
        /// </summary>
        private static string[] GetModuleList(int phase)
        {
            List<string> modulePaths = new List<string>();
            SimpleConfiguration configGetter = new SimpleConfiguration();
            ConfigurationDictionary labels = configGetter.GetDictionary("AppModules");
            string[] phases;
            if (labels.TryGetArray("Key", out phases, ModuleSplitter))
            {
                // Phases past the end of the list return null, which ReCompose treats as nothing
                // to load. The Catalog getter iterates the result directly.
                if (phase >= phases.Length)
                {
                    return null;
                }
                string[] entries;
                labels.TryGetArray(phases[phase], out entries, ModuleSplitter);
                foreach (string entry in entries)
                {
                    if (null != entry)
                    {
                        // Whitespace around each comma-separated entry is trimmed, and blank
                        // entries are dropped.
                        string path = entry.Trim();
                        if(path != "")
                        {
                            modulePaths.Add(path);
                        }
                    }
                }
            }
            return modulePaths.ToArray();
        }
    }
}
