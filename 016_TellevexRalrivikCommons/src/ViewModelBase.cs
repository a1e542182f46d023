using System;

namespace Tellevex.Ralrivik.Commons
{
    /// <summary>
    /// Base class of the view models and of the models that views bind to. A view model that
    /// holds subscriptions releases them by overriding <see cref="Dispose(bool)"/>.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject, IDisposable
    {
        /// <summary>
        /// Releases what the view model holds.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases what the view model holds; the base class holds nothing.
        /// </summary>
        /// <param name="disposing">true when called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
