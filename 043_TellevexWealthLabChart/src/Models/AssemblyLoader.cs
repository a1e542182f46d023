using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Tellevex.WealthLab.Chart.Models
{
    /// <summary>
    /// Finds the helper plug-ins of the chart: every public, concrete type of this assembly that
    /// derives from the base type with the given name and has a parameterless constructor. The
    /// managers create one instance of each (IndicatorHelper, DrawingObjectHelper); helpers of
    /// other assemblies are handed in by their owners (IndicatorManager.InjectHelper).
    /// </summary>
    public class AssemblyLoader
    {
        private readonly List<Type> _types;

        /// <summary>
        /// An empty namespacePrefix takes the types of every namespace.
        /// </summary>
        public AssemblyLoader(string baseTypeName, string namespacePrefix)
        {
            _types = typeof(AssemblyLoader).Assembly.GetTypes()
                .Where(type => type.IsPublic && type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters)
                .Where(type => DerivesFrom(type, baseTypeName))
                .Where(type => string.IsNullOrEmpty(namespacePrefix) || (type.Namespace ?? string.Empty).StartsWith(namespacePrefix, StringComparison.Ordinal))
                .Where(type => type.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(type => type.FullName, StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// The plug-in types found, in a stable (name) order.
        /// </summary>
        public IEnumerable<Type> Types
        {
            get { return _types; }
        }

        public object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }

        private static bool DerivesFrom(Type type, string baseTypeName)
        {
            for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (baseType.Name == baseTypeName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
