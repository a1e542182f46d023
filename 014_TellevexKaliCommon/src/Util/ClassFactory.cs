/*
 * Static access point to the MEF container that MefBootstrapper.Init installs, so Container and
 * BootstrapperInstance must be set before any call. Lookups use either the type argument alone or
 * a contract name. Failures are logged through the container's ILog and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using Tellevex.Kali.Common.Abstractions;

namespace Tellevex.Kali.Common.Util
{
    public class ClassFactory
    {
        public static CompositionContainer Container { get; set; }
        internal static MefBootstrapper BootstrapperInstance { get; set; }

        
        public static T CreateInstance<T>(string typeName)
        {
            try
            {
                // GetExportedValue throws unless exactly one export matches this contract name.
                return Container.GetExportedValue<T>(typeName);
            }
            catch (Exception e)
            {
                Container.GetExportedValue<ILog>().Error(e);
                throw;
            }
        }

        public static T CreateInstance<T>()
        {
            try
            {
                return Container.GetExportedValue<T>();
            }
            catch (Exception e)
            {
                Container.GetExportedValue<ILog>().Error("ClassFactor.CreateInstance", e);
                throw;
            }
        }

        /// <summary>
        /// Builds one instance per name, in the order given. Each name also names the configuration
        /// section that holds that instance's properties.
        /// </summary>
        public static List<T> CreateCollection<T>(IConfiguration configuration, string[] instanceNames) 
            where T : IInitialize
        {
            List<T> instanceCollection = new List<T>(instanceNames.Length);
            ConfigurationDictionary properties;
            string typeName;
            foreach (string instanceName in instanceNames)
            {
                properties = configuration.GetDictionary(instanceName);
                // An optional typeName entry selects the contract, for example
                // typeName=Tellevex.Kali.Common.Util.SimpleCache. Without it, the default contract
                // for T is used. The result of Initialize is ignored.
                if (properties.TryGetValue("typeName", out typeName))
                {
                    T instance = CreateInstance<T>(typeName);
                    instance.Initialize(properties);
                    instanceCollection.Add(instance);
                }
                else
                {
                    T instance = CreateInstance<T>();
                    instance.Initialize(properties);
                    instanceCollection.Add(instance);
                }
            }
            return instanceCollection;
        }
        
        public static void Dispose()
        {
            BootstrapperInstance = null;
            Container.Dispose();
        }

        /// <summary>
        /// Needs Init to have run since the last Dispose, because Dispose sets BootstrapperInstance
        /// to null.
        /// </summary>
        public static void ReCompose(int phase)
        {
            BootstrapperInstance.ReCompose(phase);
        }
    }
}
