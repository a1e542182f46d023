using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Tellevex.Ralrivik.Commons.Composition
{
    /// <summary>
    /// Static access to the program's one MEF container for code that is not itself composed
    /// (view models made with new, actions created by XAML). The start hands the container in
    /// through <see cref="Container"/> once it has built it.
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// Gets or sets the container every call here composes from.
        /// </summary>
        public static CompositionContainer Container { get; set; }

        private static CompositionContainer Current
        {
            get
            {
                var container = Container;
                if (container == null)
                {
                    throw new InvalidOperationException("ServiceManager.Container has not been set by the start of the program.");
                }

                return container;
            }
        }

        /// <summary>
        /// Fills the imports of an object the container did not create, once; later changes in
        /// the container are not pushed to it.
        /// </summary>
        /// <param name="part">object with [Import] members</param>
        public static void SatisfyImportsOnce(object part)
        {
            Current.SatisfyImportsOnce(part);
        }

        /// <summary>
        /// Fills the imports of an object the container did not create (such as an action made by
        /// XAML). The object must not export anything itself.
        /// </summary>
        /// <param name="part">object with [Import] members</param>
        public static void SatisfyImports(object part)
        {
            Current.SatisfyImportsOnce(part);
        }

        /// <summary>
        /// Gets the one export of the contract of type T, created when its Value is first read.
        /// </summary>
        /// <typeparam name="T">contract type</typeparam>
        /// <returns>the lazy export</returns>
        public static Lazy<T> GetExport<T>()
        {
            return Current.GetExport<T>();
        }

        /// <summary>
        /// Gets the value of the one export of the contract of type T.
        /// </summary>
        /// <typeparam name="T">contract type</typeparam>
        /// <returns>the exported value</returns>
        public static T GetInstance<T>()
        {
            return Current.GetExportedValue<T>();
        }
    }
}
